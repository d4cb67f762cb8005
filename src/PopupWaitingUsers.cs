/*
 * Shows the pre-game waiting room for a table: a widget with player slots picked by player count
 * and pairs mode, a summary of the game settings, and Exit and Start buttons. Init must be called
 * first, since it creates the widget that UpdatePlayers and UpdateNumPlayers use. Player-list
 * changes from the current GameScene come in through UpdatePlayers, which refreshes the widget and
 * shows or hides Start. Two server events, game.start and game.startcancel, open or dismiss the
 * confirmation and loading popups. While the loading title is visible, OnUpdate counts the seconds
 * down into labelCountDown.
 */
using UnityEngine;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;

public class PopupWaitingUsers : Popup
{
    public GameObject WidgetWaitingUsersVs2;
    public GameObject WidgetWaitingUsersVs3;
    public GameObject WidgetWaitingUsersVs4;
    public GameObject WidgetWaitingUsersPairs;

    private tk2dTextMesh labelWaitingUsersTitle;
    private tk2dTextMesh labelLoadingGameTitle;
    private tk2dTextMesh labelCountDown;
    private WaitingUsersPlayerWidget widget;

    private Button buttonExit;
    private Button buttonStart;

    private int currentSeconds;
    private float counterTime;
    private float maxPlayers;
    private bool pairsGame;

    public bool HasStartNow = false;

    /// <summary>
    /// Length of the loading countdown in seconds; also the upper bound that UpdateLoadingCounter
    /// will display.
    /// </summary>
    private readonly int LOADING_TIME = 10;

    protected override void OnAwake()
    {
        base.OnAwake();
        Closable = false;

        Button buttonClose = GetChildButton("ButtonClose");
        buttonClose.OnTouched += delegate(Button Button) { Exit(); };

        buttonExit = GetChildButton("ButtonExit");
        buttonExit.OnTouched += delegate(Button Button) { Exit(); };

        buttonStart = GetChildButton("ButtonStart");
        buttonStart.OnTouched += delegate(Button Button) { StartGame(); };
            
        labelLoadingGameTitle = GetChildLabel("LabelLoadingGameTitle");
        labelWaitingUsersTitle = GetChildLabel("LabelWaitingUsersTitle");
        labelCountDown = GetChildLabel("LabelCountDown");
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
        // The countdown only runs while the loading title is shown, so the waiting state leaves
        // currentSeconds untouched.
        if (labelLoadingGameTitle.gameObject.activeSelf)
        {
            counterTime += Time.deltaTime;
            if (counterTime >= 1)
            {
                // Subtracting one second instead of zeroing keeps the leftover time, so after an
                // accumulated 1.02 s the next tick starts from 0.02 s and the count does not
                // drift.
                counterTime--;
                currentSeconds--;
                UpdateLoadingCounter();
            }
        }
    }

    protected override void RegisterServerCommands()
    {
        base.RegisterServerCommands();

        SubscribeToServerEvent("game.start", OnReceivedGameStartRequest);
        SubscribeToServerEvent("game.startcancel", OnReceivedGameStartCancelRequest);
    }

    public void Init(int maxNumPlayers, bool pairs, bool fast, int numRounds, int maxPoints, long bet)
    {
        // SetLoadingGame(false) at the end of Init resets currentSeconds to LOADING_TIME again.
        currentSeconds = LOADING_TIME - 3;
        counterTime = 0.0f;

        maxPlayers = maxNumPlayers;
        pairsGame = pairs;

        GameObject objWidget;
        // Two and three players get their own layouts; any other count uses the pairs layout when
        // pairs is set, and otherwise Vs4. For example, maxNumPlayers 4 with pairs true gives
        // WidgetWaitingUsersPairs.
        if (maxNumPlayers == 2)
            objWidget = InstantiateObject(WidgetWaitingUsersVs2);
        else if (maxNumPlayers == 3)
            objWidget = InstantiateObject(WidgetWaitingUsersVs3);
        else if (pairsGame)
            objWidget = InstantiateObject(WidgetWaitingUsersPairs);
        else
            objWidget = InstantiateObject(WidgetWaitingUsersVs4);

        // HasStartNow has to be set before Init, because it is read here and the Start button is
        // never offered in pairs games.
        buttonStart.gameObject.SetActive(!pairsGame && HasStartNow);

        widget = objWidget.GetComponent<WaitingUsersPlayerWidget>();
        widget.InitWidget(maxNumPlayers, defaultZ);

        tk2dTextMesh labelType = GetChildLabel("LabelTypeValue");
        // Builds the mode summary from localized pieces joined by spaces. A round count of 1 and a
        // point limit of 0 are left out, so pairs, fast, 3 rounds and 0 points gives the pairs,
        // fast and rounds texts only.
        labelType.text = (!pairs? Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("PopupWaitingUsers.individual"): Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("PopupWaitingUsers.pairs"))
            + (fast ? " " + Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("PopupWaitingUsers.fast"): string.Empty)
            + (numRounds > 1 ? " " + Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("PopupWaitingUsers.rounds", numRounds): string.Empty)
            + (maxPoints > 0 ? " " + Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("PopupWaitingUsers.points", maxPoints): string.Empty);

        labelType.text = gameClient.InitGameModeText(labelType.text);

        tk2dTextMesh labelPlayers = GetChildLabel("LabelPlayersValue");
        labelPlayers.text = maxNumPlayers.ToString();

        tk2dTextMesh labelBet = GetChildLabel("LabelBetValue");
        labelBet.text = bet.ToStringLocale();

        SetLoadingGame(false);
    }

    protected override void OnStart()
    {
        base.OnStart();

        if (!HasStartNow)
        {
            buttonExit.transform.localPosition = new Vector3(0, buttonExit.transform.localPosition.y, buttonExit.transform.localPosition.z);
        }
    }

    protected override void RegisterDelegates()
    {
        base.RegisterDelegates();

        GameScene gameScene = GameController.GetCurrentScene() as GameScene;
        // The popup only follows player-list changes when the current scene is a GameScene.
        if (gameScene)
        {
            // Fills the widget at once with the players already present instead of waiting for the
            // next change.
            UpdatePlayers(gameScene.PlayerList);
            // Removing the handler before adding it keeps a repeated RegisterDelegates from
            // subscribing UpdatePlayers twice.
            gameScene.OnPlayerListUpdated -= UpdatePlayers;
            gameScene.OnPlayerListUpdated += UpdatePlayers;
        }

    }

    protected override void UnregisterDelegates()
    {
        base.UnregisterDelegates();

        GameScene gameScene = GameController.GetCurrentScene() as GameScene;
        if (gameScene)
        {
            gameScene.OnPlayerListUpdated -= UpdatePlayers;
        }
    }

    public void UpdatePlayers(List<UserVariables> playerList)
    {
        widget.UpdatePlayers(playerList);
        widget.UpdateHost(gameClient.GetRoomOwner());

        if (pairsGame)
            widget.UpdatePartner();

        // Any change to the player list dismisses an open start request or confirmation, since it
        // was made for the previous set of players.
        CloseGameStartPopups();
        if (HasStartNow)
        {
            UpdateNumPlayers();
        }
    }

    private void UpdateNumPlayers()
    {
        int numPlayer = widget.GetNumPlayers();
        // Start is offered only to the room owner, with at least two players, in a table that is
        // not yet full and not pairs. With maxPlayers 4, three joined players show it and four
        // hide it.
        if (gameClient.IsPlayerRoomOwner() && numPlayer > 1 && numPlayer < maxPlayers && !pairsGame)
        {
            buttonStart.gameObject.SetActive(true);

            // While Start is visible, Exit moves to the x of the VirtualButtonExitPosition object;
            // otherwise it goes back to the centre at x 0.
            GameObject vButton = GameObject.Find("VirtualButtonExitPosition");
            buttonExit.gameObject.transform.localPosition = new Vector3(vButton.transform.localPosition.x, buttonExit.gameObject.transform.localPosition.y, buttonExit.gameObject.transform.localPosition.z);
        }
        else
        {
            buttonStart.gameObject.SetActive(false);

            buttonExit.gameObject.transform.localPosition = new Vector3(0, buttonExit.gameObject.transform.localPosition.y, buttonExit.gameObject.transform.localPosition.z);

        }
    }



    //////// BUTTONS

    private void Exit()
    {
        gameClient.RequestExitRoom(true);
        // Unregistering right away stops player-list updates from reaching this popup while the
        // exit request is handled.
        UnregisterDelegates();
        PersistentSingleton<CampaignManager, TaldaRio.ShowInHierarchy>.Instance.LastGameResult = CampaignManager.DecisionPoint.GAME_EXIT_NOT_STARTED;
    }

    private void StartGame()
    {
        gameClient.RequestGameStart();
        ShowBeginGameRequestPopup();
    }

    public void SetLoadingGame(bool load)
    {
        // The countdown resets when loading is switched off or switched on from the waiting state.
        // Calling with true while already loading leaves it running, so a repeated call at 6
        // seconds keeps it at 6.
        if(!load || !labelLoadingGameTitle.gameObject.activeSelf)
        {
            currentSeconds = LOADING_TIME;
            counterTime = 0.0f;
        }

        labelWaitingUsersTitle.gameObject.SetActive(!load);
        labelLoadingGameTitle.gameObject.SetActive(load);
    }

    private void UpdateLoadingCounter()
    {
        // The label shows only values from 0 to LOADING_TIME. currentSeconds keeps decreasing
        // below zero, but the label stays at the last value shown.
        if (currentSeconds >= 0 && currentSeconds <= LOADING_TIME)
        {
            labelCountDown.text = currentSeconds.ToString();
        }
    }


    ///// server

    public void OnReceivedGameStartRequest(ServerCommand command)
    {
        ShowBeginGameResponsePopup();
    }

    private void ShowBeginGameRequestPopup()
    {
        ShowLoading("PopupGeneric.BeginGameRequest", "BeginGameRequest");
    }

    public void ShowBeginGameResponsePopup()
    {
        OpenPopup<PopupGeneric>(p =>
        {
            // If this popup has started closing by the time the confirmation opens, the
            // confirmation is closed at once so that it does not outlive the waiting room.
            if (IsClosing)
            {
                p.Close();
                return;
            }

            p.Init(Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("PopupGeneric.BeginGameResponseTitle"), Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("PopupGeneric.BeginGameResponseDesc"), 2);

            p.buttonAccept.OnTouched = a =>
            {
                // Accepting shows the same BeginGameRequest loading popup that the owner sees, and
                // it stays up until CloseGameStartPopups runs.
                ShowBeginGameRequestPopup();
                gameClient.RequestGameConfirm(true);
                p.Close();
            };

            p.buttonCancel.OnTouched = a =>
            {
                gameClient.RequestGameConfirm(false);
                p.Close();
            };

            p.buttonClose.OnTouched = a =>
            {
                // Closing the dialog counts as declining, the same as Cancel.
                gameClient.RequestGameConfirm(false);
                p.Close();
            };
        });
    }

    private void CloseGameStartPopups()
    {
        CloseLoading("BeginGameRequest");
        ClosePopup<PopupGeneric>();
    }

    public void OnReceivedGameStartCancelRequest(ServerCommand command)
    {
        CloseGameStartPopups();
    }

    public override void Close()
    {
        base.Close();
        // The child popups and the scene subscription are cleaned up after the base close, so they
        // are released however the popup is closed.
        CloseGameStartPopups();
        UnregisterDelegates();
    }
}
