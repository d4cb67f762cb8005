/*
 * Shows one friend's row, either in a ranking list or in a friends list. Init stores the friend,
 * the draw depth, the mode and the position, then UpdateWidget fills in the avatar, name, weekly
 * XP, total XP and level, and picks which buttons, labels and sprites are visible. OnAwake wires
 * the three buttons and subscribes to the player's friends-updated event; on each update the
 * matching fresh Friend record is swapped in and the row is redrawn. OnDie drops that
 * subscription. Init has to come after OnAwake, because UpdateWidget uses the avatar and height
 * captured there.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

public class RankingPlayerWidget : Node
{
	Friend friend;
	bool ranking;
	int pos;
	float heightAvatar;
	
	Avatar avatar;
	
	protected override void OnAwake()
	{
		base.OnAwake();
		
		// Removing before adding leaves exactly one subscription even if OnAwake runs twice on the
		// same instance.
		gameClient.Player.OnFriendsUpdated -= OnFriendsUpdated;
		gameClient.Player.OnFriendsUpdated += OnFriendsUpdated;
		
		// UpdateWidget lifts the avatar by 26% of this rendered height.
		heightAvatar = GetComponent<Renderer>().bounds.size.y;
		
		GetChildButton("ButtonChallenge").OnTouched += delegate(Button button)
		{
			RequestChallenge();
		};
		
		GetChildButton("ButtonInvite").OnTouched += delegate(Button button)
		{
			RequestInvite();
		};
		
		// The move to the friend's server host happens only when the friend is online, the host is
		// found and it is not the current one. If it is the current one, a neutral message is
		// shown instead; every other case shows an error.
		GetChildButton("ButtonChangeRoom").OnTouched += delegate(Button b)
		{
			if (friend != null && friend.Online)
			{
				var host = gameClient.FindHostWithId(friend.Server);
				
				if (host != null)
				{
					if (!host.IsCurrentHost())
						GameController.Instance.Connection.MigrateHost(host);
					else
						ShowErrorMessage("RankingPlayerWidget.AlreadyInSameRoom", PopupError.FeedbackType.Neutral);
				}
				else
					ShowErrorMessage("RankingPlayerWidget.RoomNotAvailable", PopupError.FeedbackType.Error);
			}
			else
				ShowErrorMessage("RankingPlayerWidget.RoomNotAvailable", PopupError.FeedbackType.Error);
		};
		
		GetChildButton("ButtonChangeRoom").BlockInput = true;
		
		avatar = GetComponent<Avatar>();
	}

	protected override void OnDie ()
	{
		base.OnDie ();
		
		gameClient.Player.OnFriendsUpdated -= OnFriendsUpdated;
	}
	
	public void Init(Friend friend, int defaultZ, bool ranking, int pos)
	{
		this.friend = friend;
		// The avatar is drawn at this depth plus one, so it sits above the row.
		this.defaultZ = defaultZ;
		this.ranking = ranking;
		this.pos = pos;
		
		UpdateWidget();
	}
	
	void UpdateWidget()
	{
		avatar.InitImage(friend.TalsavikId, 0.77f, 0.77f, 0f, new Vector2(0, heightAvatar * 0.26f), "Game popups", defaultZ + 1);
		
		// A null real name is shown as a single space.
		GetChildLabel("LabelName").text = (friend.Realname != null) ? friend.Realname : " ";
		GetChildLabel("LabelWeekExp").text = friend.WeekPoints.ToStringLocale() + " XP";
		GetChildLabel("LabelTotalExp").text = friend.TotalPoints.ToStringLocale() + " XP";
		GetChildLabel("LabelLevel").text = friend.Level.ToString();

		// Ranking mode hides every social control and the online sprite, and shows the rank
		// instead.
		if (ranking)
		{
			GetChildButton("ButtonChallenge").gameObject.SetActive(false);
			GetChildButton("ButtonChangeRoom").gameObject.SetActive(false);
			GetChildButton("ButtonInvite").gameObject.SetActive(false);
			GetChildLabel("LabelInGame").gameObject.SetActive(false);
			GetChildSprite("SpriteOnline").gameObject.SetActive(false);
			
			// Positions are zero-based. For example, pos 0 to 2 use sprites number1 to number3;
			// pos 7 uses number4 and the numeric label shows "8".
			GetChildSprite("SpritePosition").SetSprite("number" + ((pos < 3) ? (pos + 1).ToString() : "4"));
			
			var positionLabel = GetChildLabel("LabelPosition");
			positionLabel.gameObject.SetActive(pos >= 3);
			positionLabel.text = (pos + 1).ToString();
		}
		else
		{
			GetChildSprite("SpritePosition").gameObject.SetActive(false);
			GetChildLabel("LabelTitleTotal").gameObject.SetActive(false);

			GetChildButton("ButtonChallenge").gameObject.SetActive(true);
			GetChildButton("ButtonChangeRoom").gameObject.SetActive(true);
			GetChildButton("ButtonInvite").gameObject.SetActive(true);
			GetChildLabel("LabelInGame").gameObject.SetActive(true);
			
			// Of the three buttons and the in-game label, exactly one stays visible. In a room
			// with the "g" flag it is the in-game label, in a room without it the challenge
			// button, with no room the change-room button, and when offline the invite button.
			if (friend.Online)
			{
				GetChildSprite("SpriteOnline").SetSprite("conectado_on");
				
				if (friend.Room != null)
				{
					if (friend.Room.GetBool("g"))
					{
						GetChildButton("ButtonChallenge").gameObject.SetActive(false);
						GetChildButton("ButtonChangeRoom").gameObject.SetActive(false);
						GetChildButton("ButtonInvite").gameObject.SetActive(false);
					}
					else
					{
						GetChildLabel("LabelInGame").gameObject.SetActive(false);
						GetChildButton("ButtonChangeRoom").gameObject.SetActive(false);
						GetChildButton("ButtonInvite").gameObject.SetActive(false);
					}
				}
				else
				{
					GetChildLabel("LabelInGame").gameObject.SetActive(false);
					GetChildButton("ButtonChallenge").gameObject.SetActive(false);
					GetChildButton("ButtonInvite").gameObject.SetActive(false);
				}
			}
			else
			{
				GetChildSprite("SpriteOnline").SetSprite("conectado_off");
				GetChildButton("ButtonChallenge").gameObject.SetActive(false);
				GetChildButton("ButtonChangeRoom").gameObject.SetActive(false);
				GetChildLabel("LabelInGame").gameObject.SetActive(false);
			}
		}
	}
	
	void OnFriendsUpdated()
	{
		// Friends are matched by TalsavikId. If no match is found, the old record is kept and
		// redrawn anyway.
		for (int i = 0; i < gameClient.Player.Friends.Count; i++)
		{
			Friend f = gameClient.Player.Friends[i];
			
			if (f.TalsavikId == friend.TalsavikId)
			{
				friend = f;
				break;
			}
		}
		
		UpdateWidget();
	}
	
	void RequestChallenge()
	{
		// A challenge is sent as an invite request addressed by the friend's nickname.
		GameController.GetInstance().Client.RequestInvite(friend.Nickname);
	}
	
	void RequestInvite()
	{
		// Sends the localized invitation text to the friend's platform id; the result passed to
		// the callback is ignored.
		GameController.GetInstance().FBController.SendInvitation(Locales.GetInstance().Get("Facebook.Invitation"), new string[]{friend.PlatformId.ToString()}, delegate(bool res) { });
	}
}
