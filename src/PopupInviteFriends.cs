/*
 * A popup that lists the player's invitable Facebook friends one page at a time, lets them be
 * selected, and sends invitations in batches. Init stores the result callbacks and wires the
 * invite button, then checks the Facebook login. Once logged in, either at once or through the
 * OnFacebookLoginComplete server event, RefreshSocialUI loads the friends into
 * listFacebookFriends. A fixed set of PlayerPerPage widgets is reused for every page, with
 * posFriendList as the offset of the first friend shown. Inviting splits the selected ids into
 * groups of at most 50 and sends the groups one after another in a coroutine, then reports
 * success, failure or cancel and closes the popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using TaldaRio;
using TaldaRio.Extensions;
using TaldaRio.FacebookSDK;
using UnityEngine;

public class PopupInviteFriends : Popup
{
    /// <summary>
    /// Largest number of friend ids sent in one invitation request; InviteFriends splits the
    /// selection into groups of this size.
    /// </summary>
    private const int MaxInvitesPerRequest = 50;

    public GameObject InviteFriendsFriendWidget;
    /// <summary>
    /// Page size: the number of widgets created and the step used by the left and right buttons.
    /// </summary>
    public int PlayerPerPage = 10;
    
    private List<InviteFriendsFriendWidget> listFriendsWidget = new List<InviteFriendsFriendWidget>(0);
    private List<FacebookFriend> listFacebookFriends = new List<FacebookFriend>(0);
    private CheckBox checkBoxSelectAll;
    /// <summary>
    /// Index into listFacebookFriends of the friend shown in the first widget; always a multiple of
    /// PlayerPerPage.
    /// </summary>
    private int posFriendList;
    private Button buttonLeft;
    private Button buttonRight;
    
    private Action<string, List<string>> onInviteSuccess;
    private Action onInviteCancel;
    private Action<Exception> onInviteFailure;
    private bool isLoggedIn;
    private GridLayout virtualListFriends;
    /// <summary>
    /// Groups of selected ids built by InviteFriends and read in order by ProcessInviteQueue.
    /// </summary>
    private List<List<string>> friendsToInvite;
    
    protected override void OnAwake()
    {
        base.OnAwake();
        
        this.virtualListFriends = GetChildWidget<GridLayout>("VirtualListFriends");
        // Closing through this button counts as a cancel, so the cancel callback runs before the
        // popup closes.
        this.GetChildButton("ButtonClose").OnTouched += delegate(Button button) {
            this.OnInviteCancel();
            this.Close();
        };
        
        this.checkBoxSelectAll = this.GetChildCheckBox("CheckBoxSelectAll");
        this.checkBoxSelectAll.OnTouched += delegate(Button checkBox) {
            this.CheckAll();
        };
        
        this.buttonRight = this.GetChildButton("ButtonRight");
        this.buttonRight.OnTouched += delegate(Button button) {
            this.ButtonRightPressed();
        };
        
        this.buttonLeft = this.GetChildButton("ButtonLeft");
        this.buttonLeft.OnTouched += delegate(Button button) {
            this.ButtonLeftPressed();
        };
    }
    
    protected override void RegisterServerCommands()
    {
        base.RegisterServerCommands();
        this.SubscribeToServerEvent("OnFacebookLoginComplete", this.OnFacebookLoginComplete); 
    }

    /// <summary>
    /// Only the first change to a logged-in state triggers a refresh, so the list is not loaded
    /// twice if Init already found the player logged in.
    /// </summary>
    protected virtual void OnFacebookLoginComplete(ServerCommand command)
    {
        if (!isLoggedIn && FacebookController.IsLoggedIn) {
            isLoggedIn = true;
            RefreshSocialUI();
        }
    }
    
    /// <summary>
    /// Every callback may be null. A null callback is either skipped or, for the per-request
    /// callback, replaced by a no-op, so the invite flow does not need null checks.
    /// </summary>
    public void Init(Action<string, List<string>> onSuccess = null, Action onCancel = null, Action<Exception> onFailure = null, Action<bool> callback = null)
    {
        this.GetChildButton("ButtonInvite").OnTouched += delegate(Button button) {
            if (callback != null)
            {
                this.InviteFriends(callback);
            }
            else
            {
                this.InviteFriends((res) => { });
            }
        };
        
        listFriendsWidget = new List<InviteFriendsFriendWidget>(PlayerPerPage);
        
        posFriendList = 0;
        
        onInviteSuccess = onSuccess;
        
        onInviteCancel = onCancel;
        
        onInviteFailure = onFailure;
        
        // The friends panel stays hidden and a loading text is shown until RefreshSocialUI has a
        // non-empty friend list.
        GetChildTransform("PanelFriends").gameObject.SetActive(false);
        
        GetChildLabel("LabelFacebook").text = Locales.GetInstance().Get("PopupInviteFriends.LoadingFriends");
        
        if (Node.CurrentScene.CheckFacebookLoginOrError(
                "PopupSystem.FacebookLoginReminder",
                delegate(bool accept)
            {
                // Runs when the login check asks the player to log in. A refusal leaves a failure
                // text in place of the list, and in every case the popup becomes closable again.
                if (!accept)
                {
                    GetChildLabel("LabelFacebook").text = Locales.GetInstance().Get("PopupInviteFriends.FailedToLoadFriends");
                }
                
                Closable = true;
               
                return;
            }
            )
        )
        {
            isLoggedIn = true;
            RefreshSocialUI();
        }
        else
        {
            // While the login prompt is pending the popup cannot be closed.
            Closable = false;
        }

        // Any login type other than anonymous hides the friends box.
        if(PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.Connection.CurrentLoginType != TalsavikConnection.LoginType.Anonymous) {
            GameObject friendsBox = GetChildGameObject("FriendsBox");
            if(friendsBox) {
                friendsBox.SetActive(false);
            }
        }        
    }
    
    /// <summary>
    /// A centred title sits at the fixed local position (0, 221). Otherwise it copies the local
    /// position of the VirtualTitlePosition object, which is used once the friend list is visible.
    /// </summary>
    private void AdjustTitleLable(bool center)
    {
        tk2dTextMesh label = GetChildLabel("LabelTitle");
        if (center) {
            label.transform.localPosition = new Vector2(0, 221);
        } else {
            GameObject go = GameObject.Find("VirtualTitlePosition");
            label.transform.localPosition = go.transform.localPosition;
        }
    }
    
    private void RefreshSocialUI()
    {
        // The popup may already be closing, for example after a login completes late; nothing is
        // drawn then.
        if (IsClosing) {
            return;
        }

        AdjustTitleLable(true); // Paramater: center Yes/No

        if(isLoggedIn) {
            GetChildLabel("LabelFacebook").text = Locales.GetInstance().Get("PopupInviteFriends.LoadingFriends");
            
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().FBController.ListInvitableFriends(result => {
                try {
                    // jsonResult is null when the result has an error, an empty raw result, or
                    // JSON that is not an object. All three end in the loading-error text below.
                    var jsonResult = string.IsNullOrEmpty(result.Error) ? (string.IsNullOrEmpty(result.RawResult) ? null : TaldaRio.FacebookSDK.MiniJSON.Json.Deserialize(result.RawResult) as Dictionary<string, object>) : null;
                    var friends = jsonResult != null ? jsonResult["data"] as List<object> : null;
                    if (friends == null) {
                        this.GetChildLabel("LabelFacebook").Map(
                            (Label) => {
                                Label.text = Locales.GetInstance().Get("PopupInviteFriends.LoadingFriendsError");
                            }
                        );
                        this.AdjustTitleLable(true);
                        return;
                    }
                    // The widgets are created before the friends are parsed and drawn. All friends
                    // then start selected: the select-all box is checked and CheckAll copies that
                    // state to every friend and widget.
                    if (friends.Count > 0) {
                        this.GetChildGameObject("PanelFacebook").Map(go => { go.SetActive(false); });
                        this.GetChildGameObject("PanelFriends").Map(go => { go.SetActive(true); });

                        this.InitFriendsList();

                        this.ParseFriends(friends);
                        this.DrawFriends();
                        this.checkBoxSelectAll.Check(true);
                        this.CheckAll();
                        this.AdjustTitleLable(false);
                    }
                    else {
                        this.GetChildLabel("LabelFacebook").Map(
                            (Label) => { Label.text = Locales.GetInstance().Get("PopupInviteFriends.NoInvitableFriends"); }
                        );
                    }
                } catch (Exception e) {
                    // Any exception while handling the result, such as a malformed friend entry,
                    // is logged and swallowed, and the label keeps its current text.
                    DebugUtils.LogException(e);
                }
            }, () => GetChildLabel("LabelFacebook").text = Locales.GetInstance().Get("PopupInviteFriends.FailedToLoadFriends"));
            // The friend count falls back to "0" when the player has no friends list.
            GetChildLabel("FriendsNum").text = gameClient.Player.Friends != null ? gameClient.Player.Friends.Count.ToString() : "0";
        }
        else {
            GameObject friendsBox = GetChildGameObject("FriendsBox");
            if(friendsBox) {
                friendsBox.SetActive(false);
            }
        }
    }
    private void ParseFriends(List<object> friends)
    {
        this.listFacebookFriends = new List<FacebookFriend>(friends.Count);
        // Each JSON element is cast to a dictionary. An element of another type throws, and the
        // exception is caught in RefreshSocialUI.
        foreach (Dictionary<string, object> jsonFriend in friends)
        {
            FacebookFriend friend = new FacebookFriend(jsonFriend);
            this.listFacebookFriends.Add(friend);
        }
        
    }
    
    /// <summary>
    /// Creates PlayerPerPage inactive widgets under the grid. DrawFriends later binds them to
    /// friends and shows them; LayoutLater defers arranging them in the grid.
    /// </summary>
    private void InitFriendsList()
    {
        for (int i = 0; i < PlayerPerPage; i++) {
            var playerGo = InstantiateObject(InviteFriendsFriendWidget, this.virtualListFriends.transform);
            playerGo.transform.localScale = Vector3.one;

            InviteFriendsFriendWidget widget = playerGo.GetComponent<InviteFriendsFriendWidget>();
            widget.gameObject.SetActive(false);
            this.listFriendsWidget.Add(widget);
        }
        
        this.virtualListFriends.LayoutLater();
    }
    
    /// <summary>
    /// Binds widget k to friend posFriendList + k and hides widgets past the end. For example, with
    /// 25 friends and 10 per page, the page at offset 20 shows friends 20 to 24 and hides the other
    /// five widgets.
    /// </summary>
    private void DrawFriends()
    {
        this.UpdateButtonsState();
        
        int posFriend = posFriendList;
        foreach (InviteFriendsFriendWidget friendWidget in listFriendsWidget) {
            if (listFacebookFriends.Count > posFriend) {
                friendWidget.gameObject.SetActive(true);
                // The absolute index of the friend is passed along with the friend, not the
                // widget's slot on the page.
                friendWidget.Init(
                    listFacebookFriends[posFriend],
                    defaultZ,
                    posFriend
                );
                posFriend ++;
            }
            else {
                friendWidget.gameObject.SetActive(false);
                posFriend++;
            }
        }
   }
   
    private void UpdateButtonsState()
    {
        // Left is shown past the first page; right is shown only while friends remain beyond this
        // page. For example, 25 friends at offset 10 gives 25 > 20, so right is shown, while at
        // offset 20 it is hidden because 25 > 30 is false.
        buttonLeft.gameObject.SetActive(posFriendList > 0);
        buttonRight.gameObject.SetActive(listFacebookFriends.Count > (posFriendList  + PlayerPerPage));
    }
    
    /// <summary>
    /// Copies the select-all box state both to every friend model, including friends on other
    /// pages, and to the visible widgets.
    /// </summary>
    private void CheckAll()
    {
        if (listFacebookFriends != null) {
            bool check = checkBoxSelectAll.IsChecked();
            foreach (FacebookFriend friend in listFacebookFriends) {
                friend.Select(check);
            }
                
            foreach (InviteFriendsFriendWidget friendWidget in listFriendsWidget) {
                friendWidget.Select(check);
            }
        }
    }
    
    /// <summary>
    /// Groups the selected ids in list order. For example, 120 selected friends give groups of 50,
    /// 50 and 20. Every selected id also goes into totalFriendsInvited, which the queue trims when
    /// a group fails.
    /// </summary>
    private void InviteFriends(Action<bool> callback)
    {
        this.friendsToInvite = new List<List<string>>();      
        
        List<string> friendsForRequest = new List<string>();
        List<string> totalFriendsInvited = new List<string>();         
        
        int numFriendsSent = 0;
        
        foreach (FacebookFriend friend in listFacebookFriends) {
            
            if (friend.selected) {
                friendsForRequest.Add(friend.id);
                totalFriendsInvited.Add(friend.id); 
                numFriendsSent++;
            }  
            
            // The count is reset right after it reaches the limit, so this test cannot pass twice
            // for the same group.
            if (numFriendsSent == MaxInvitesPerRequest) {
                this.friendsToInvite.Add(friendsForRequest);
                friendsForRequest = new List<string>();
                numFriendsSent = 0;
                
            }
        }
        
        // The last, partial group is added only if it holds ids; with nothing selected the queue
        // is empty.
        if (numFriendsSent != 0) {
            this.friendsToInvite.Add(friendsForRequest);
        }

        StartCoroutine(ProcessInviteQueue(callback, totalFriendsInvited));
        
    }
    
    /// <summary>
    /// Sends one group at a time, each after the controller's isSendingInvitation flag clears, then
    /// waits until every group has answered. Failed groups are removed from the total. Any ids left
    /// mean success with an empty request id; all groups failing means failure; an empty queue
    /// means cancel. The popup closes in all three cases.
    /// </summary>
    private IEnumerator ProcessInviteQueue(Action<bool> callback, List<string> totalFriendsInvited) {
        int timesToSendInvitation = this.friendsToInvite.Count;
        
        List<string> auxiliaryList = new List<string>();
        int timesAnswered = 0;

        for (int i = 0; i < timesToSendInvitation; i++) {

            // The flag is polled every half second so that the next request starts only after the
            // previous one has finished.
            while (PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().FBController.isSendingInvitation) {
                
                yield return new WaitForSeconds(0.5f);
            }
            
            auxiliaryList = this.friendsToInvite[i];
            string[] friendsOfRequest = auxiliaryList.ToArray();
            
            
            PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.GetInstance().FBController.SendInvitation(
                Locales.GetInstance().Get("Facebook.Invitation"),
                friendsOfRequest,
                (sent) => {
                    if (!sent) {
                        // Ids of a failed group are removed from the total, so only friends whose
                        // request went through are reported as invited.
                        totalFriendsInvited.RemoveAll(friend => Array.IndexOf(friendsOfRequest, friend) >= 0);
                    }
                    timesAnswered++;
                    // The per-request callback fires once for each group, not once for the whole
                    // invite.
                    callback(sent);
                }
            );
            
			// The ids have already been copied into friendsOfRequest, which the response delegate
			// uses, so clearing the group list does not change what is sent or removed.
			auxiliaryList.Clear();
            
        }
        
        // Checks once per frame until every request has answered.
        while (timesAnswered < timesToSendInvitation) {
            yield return null;
        }
        
        if (totalFriendsInvited.Count > 0) {
            this.OnInviteSuccess(string.Empty, totalFriendsInvited);
        } else if (timesToSendInvitation > 0) {
            this.OnInviteFailure(new Exception("The invitation was not sent"));
        } else {
            this.OnInviteCancel();
        }

        Close();

        yield return null; 
    }

    /// <summary>
    /// Counts the selected friends across all pages.
    /// </summary>
    private int GetNumFriendsChecked()
    {
        int numChecked = 0;
        
        foreach (FacebookFriend friend in listFacebookFriends) {
            if (friend.selected) {
                numChecked ++;
            }
        }
        return numChecked;
    }
    
    private void ButtonLeftPressed()
    {
        posFriendList -= PlayerPerPage;
        DrawFriends();
    }
    
    private void ButtonRightPressed()
    {
        posFriendList += PlayerPerPage;
        DrawFriends();
    }
    
    private void OnInviteSuccess(string requestId, List<string> to)
    {
        // Notifies the game client with the number invited before the optional success callback
        // runs.
        PSLog.L(CommonLogCategories.Friends).Invoke(PSLog.Format("????? OnInviteSuccess id {0}, send to {1}", requestId, to.Count));
        if (gameClient.OnFriendsInvited != null)
            gameClient.OnFriendsInvited(to.Count);
        if (this.onInviteSuccess != null)
            this.onInviteSuccess(requestId, to);
    }
    
    private void OnInviteCancel()
    {
        PSLog.L(CommonLogCategories.Friends).Invoke(PSLog.Format("????? OnInviteCancel"));
        if (this.onInviteCancel != null)
            this.onInviteCancel();
    }
    
    private void OnInviteFailure(Exception exception)
    {
        PSLog.L(CommonLogCategories.Friends).Invoke(PSLog.Format("????? OnInviteFailure"));
        if (this.onInviteFailure != null)
            this.onInviteFailure(exception);
    }
}
