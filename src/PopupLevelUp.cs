/*
 * The popup shown when the player reaches a new level. OnAwake looks up its child objects and
 * hides the reward and neighbour elements, so InitPopup only has to switch on those that apply and
 * must run after it. InitPopup shows the level from the "l" field of the server parameters. It
 * places, on each side of that level, the first friend exactly one level below or above, or a
 * plain level number when no such friend exists. It shows a reward icon for each known entry in
 * the "ben" array. The share button posts a feed entry once the Facebook login check passes.
 */
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.FacebookSDK;
using Sfs2X.Entities.Data;
using UnityEngine;

public class PopupLevelUp : Popup
{
    private tk2dSprite coinsSprite;
    private tk2dSprite creditsSprite;
    private tk2dSprite itemSprite;
    private Avatar avatarBefore;
    private Avatar avatarAfter;
    private tk2dTextMesh friendBeforeText;
    private tk2dTextMesh friendAfterText;
    private GameObject friendBeforeObj;
    private GameObject friendAfterObj;
    private GameObject levelBeforeObj;
    private GameObject levelAfterObj;

    protected override void OnAwake()
    {
        base.OnAwake();
        
        var buttonClose = GetChildButton("ButtonClose");
        // The close button is optional, unlike the accept and share buttons, which are used
        // without a check.
        if (buttonClose)
        {
            buttonClose.OnTouched += delegate(Button button)
            {
                Close();
            };
        }
        
        Button buttonAccept = GetChildButton("ButtonAccept");
        buttonAccept.OnTouched += delegate(Button button)
        {
            Close();
        };
            
        Button buttonShare = GetChildButton("ButtonShare");
        buttonShare.OnTouched += delegate(Button button)
        {
            if (Node.CurrentScene.CheckFacebookLoginOrError("PopupSystem.FacebookShareReminder"))
            {
                var game = Locales.GetInstance().Get("game.presentationName");
                // The game's presentation name is passed twice as format arguments to the share
                // title text.
                var title = Locales.GetInstance().Get("PopupLevelUp.ShareTitle", game, game);
                var message = Locales.GetInstance().Get("PopupLevelUp.ShareDescription");
                FacebookController.PostFeed(title, message);
            }
        };
        
        coinsSprite = GetChildSprite("SpriteRewardCoins");
        coinsSprite.gameObject.SetActive(false);

        creditsSprite = GetChildSprite("SpriteRewardCredits");
        creditsSprite.gameObject.SetActive(false);
        
        itemSprite = GetChildSprite("SpriteRewardItemBg");
        itemSprite.gameObject.SetActive(false);
        
        friendBeforeObj = GameObject.Find("SpriteUserBefore");
        friendAfterObj = GameObject.Find("SpriteUserAfter");
        
        levelBeforeObj = GameObject.Find("SpriteLevelBefore");
        levelAfterObj = GameObject.Find("SpriteLevelAfter");
        
        avatarBefore = friendBeforeObj.GetComponent<Avatar>();
        avatarAfter = friendAfterObj.GetComponent<Avatar>();
        
        friendBeforeText = GameObject.Find("LabelUserBeforeNick").GetComponent<tk2dTextMesh>();
        friendAfterText = GameObject.Find("LabelUserAfterNick").GetComponent<tk2dTextMesh>();
        
        // Both the friend and the plain-level elements start hidden; InitPopup turns on one
        // element for each side.
        friendBeforeObj.SetActive(false);
        friendAfterObj.SetActive(false);
        levelBeforeObj.SetActive(false);
        levelAfterObj.SetActive(false);
        
    }
    
    /// <summary>
    /// Only the first friend at level - 1 and the first at level + 1 are used, and the loop stops
    /// once both are found. For example, at level 7 with friends at levels 6 and 9, the left side
    /// shows the friend at 6, and the right side shows the number 8 because no friend is at level
    /// 8.
    /// </summary>
    public void InitPopup(SFSObject parameters, List<Friend> listFriends)
    {   
        int level = parameters.GetInt("l");
        this.GetChildLabel("LabelLevel").text = level.ToString();
        
        bool found_level_before = false;
        bool found_level_after = false;
        
        foreach (Friend friend in listFriends) {
            
            // Check if friend level before was found
            if ((!found_level_before) && ((level - 1) == friend.Level)) {
                found_level_before = true;
                
                friendBeforeObj.SetActive(true);
                friendBeforeText.text = friend.Nickname;
                this.GetChildLabel("LabelUserBeforeLevel").text = friend.Level.ToString();
                // The avatar is drawn one sorting order below its own sprite, at 1.3 scale on the
                // popup layer.
                avatarBefore.InitImage(friend.TalsavikId, 1.3f, 1.3f, 0f, Vector2.zero, "Game popups", avatarBefore.GetComponent<tk2dSprite>().SortingOrder - 1);
            }
            
            // Check if friend level after was found
            if ((!found_level_after) && ((level + 1) == friend.Level)) {
                found_level_after = true;
                
                friendAfterObj.SetActive(true);
                this.friendAfterText.text = friend.Nickname;
                this.GetChildLabel("LabelUserAfterLevel").text = friend.Level.ToString();
                avatarAfter.InitImage(friend.TalsavikId, 1.3f, 1.3f, 0f, Vector2.zero, "Game popups", avatarAfter.GetComponent<tk2dSprite>().SortingOrder - 1);
            }
            
            if ((found_level_before) && (found_level_after)) {
                break;
            }
        }
        
        // With no friend one level below, the plain number level - 1 is shown instead.
        if (!found_level_before) {
            levelBeforeObj.SetActive(true);
            int before = level - 1;
            var labelBefore = GameObject.Find("LabelLevelBefore").GetComponent<tk2dTextMesh>();
            labelBefore.text = string.Empty + before;
        }
        
        if (!found_level_after) {
            levelAfterObj.SetActive(true);
            int after = level + 1;
            var labelAfter = GameObject.Find("LabelLevelAfter").GetComponent<tk2dTextMesh>();
            labelAfter.text = string.Empty + after;
        }
        
        // Each benefit names its reward in "de" and its amount in "int". Coins and credits show
        // "+amount" next to their icon, an item shows only its icon, and entries with no name or
        // an unknown name are ignored.
        var benefits = parameters.GetSFSArray("ben");
        if (benefits != null && benefits.Size() > 0) {
            for (int i = 0; i < benefits.Size(); i++) {
                var benefit = benefits.GetSFSObject(i);
                var reward = benefit.GetUtfString("de");
                var points = benefit.GetInt("int");
                
                if (reward != null) {
                    if (reward.Equals("lobby.coins")) {
                        GetChildLabel("LabelRewardCoins").text = "+" + points.ToString();
                        coinsSprite.gameObject.SetActive(true);
                    }
                    else if (reward.Equals("lobby.credits")) {
                        GetChildLabel("LabelRewardCredits").text = "+" + points.ToString();
                        creditsSprite.gameObject.SetActive(true);
                    }
                    else if (reward.Equals("lobby.item")) {
                        itemSprite.gameObject.SetActive(true);
                    }
                }
            }
        }
    }
}
