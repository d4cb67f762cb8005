/*
 * Shows one seat of a waiting room: either a waiting placeholder, or a player's level, nickname,
 * win rate, achievements and avatar. OnAwake caches the child objects, hides the select checkbox
 * and fills the seat with an empty user. SetPlayerData updates the labels only after OnAwake, so
 * data set earlier is stored but not drawn until set again. Touching the checkbox asks the game
 * client to make that player the game partner.
 */
using UnityEngine;
using TaldaRio;

public class WaitingUsersPlayerBoxWidget : Node {

    private UserVariables user;
    /// <summary>
    /// SetPlayerData only touches the labels once this is set, because the child objects are looked
    /// up in OnAwake.
    /// </summary>
    private bool hasAwoken;
    
    private CheckBox checkBoxSelect;
    
    private GameObject playerInfo;
    private GameObject waitingPlayer;
    
    protected override void OnAwake()
    {
        base.OnAwake();
        
        playerInfo = GetChildGameObject("PlayerInfo");
        waitingPlayer = GetChildGameObject("WaitingPlayer");
        checkBoxSelect = GetChildCheckBox("CheckboxSelect");
        
        ShowSelect(false);
        
        hasAwoken = true;
        
        user = new UserVariables();
        SetEmptyUser();
    }
    
    protected override void OnStart()
    {
        base.OnStart();
        
        SetHost(false);
        
        checkBoxSelect.OnTouched = delegate(Button _) {
            RequestPartner();
        };
    }
    
    public void Init(int defaultZ)
    {
        this.defaultZ = defaultZ;
    }

    public void SetEmptyUser()
    {
		user.EmptyUser();
		SetPlayerData(user);
    }
    
    public void SetPlayerData(UserVariables user)
    {
    	this.user = user;
    	
    	if (hasAwoken)
    	{	
	        GetChildLabel("LabelLevel").text = user.Level.ToString();
	        GetChildLabel("LabelNickname").text = GameController.GetInstance().Client.GetNickname(user.PlayerId);
	        // The win rate is an integer percentage. For example, 7 wins out of 9 games gives 700
	        // / 9 = 77, shown as "77%"; with no games played it shows "0%".
	        GetChildLabel("LabelWinValue").text = ((user.GamesPlayed != 0) ? (user.GamesWon * 100 / user.GamesPlayed).ToString () : "0") + "%";
	        GetChildLabel("LabelAchievementsValue").text = user.AchievementsWon.ToString() + "/" + user.AchievementsTotal.ToString();
	
	        SetAvatar(user.TalsavikId);
	        
			// A TalsavikId of 0 marks an empty seat, which shows the waiting panel instead of the
			// player info.
			ShowWaitingUser(user.TalsavikId == 0);
		}
    }
    
    public void SetHost(bool isHost)
    {
    	GetChildSprite("SpriteHost").gameObject.SetActive(isHost);
    }
    
    public void ShowSelect(bool canSelect)
    {
    	// The checkbox shows only when the room owner's TalsavikId equals the local user id; for
    	// everyone else it stays hidden whatever canSelect is.
    	checkBoxSelect.gameObject.SetActive((GameClient.Instance.GetTalsavikId(gameClient.GetRoomOwner()) != gameClient.IdUser) ? false : canSelect);
    }
    
    public void SelectPartner(bool select)
    {
    	checkBoxSelect.SetChecked(select, true);
    }
    
    public int GetPlayerId()
    {
    	return user.PlayerId;
    }
    
    /// <summary>
    /// A PlayerId of zero or more counts as a user.
    /// </summary>
    public bool IsUser()
    {
    	return (user.PlayerId >= 0);
    }
    
    public void SetAvatar(long talsavikId)
    {
    	// An id of 0 leaves the current avatar sprite unchanged.
    	if (talsavikId != 0)
		{
			AvatarRemoteSprite avatar = GetChildSprite("RemoteAvatar").GetComponent<AvatarRemoteSprite>();
		    avatar.SetAvatarSprite(talsavikId, AvatarRemoteSprite.AvatarType.Auto);
		}
    }
    
    private void RequestPartner()
    {
    	// The request is sent only while the checkbox is visible and not checked at this point;
    	// the checkbox is then unchecked in every case.
    	if (checkBoxSelect.gameObject.activeSelf && !checkBoxSelect.Checked)
        {
        	gameClient.RequestGamePartner(user.TalsavikId);
        }
        
        checkBoxSelect.Uncheck();
    }
    
    public long GetTalsavikId()
    {
    	return user.TalsavikId;
    }
    
    private void ShowWaitingUser(bool show)
    {
    	waitingPlayer.SetActive(show);
    	playerInfo.SetActive(!show);
    }
}
