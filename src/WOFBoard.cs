/*
 * Runs the board screen of a letter-guessing game: a grid of tiles, a spinning roulette, a power
 * bar, a letter chooser and the action buttons. The code expects at least 52 tiles, split into
 * four rows of 12, 14, 14 and 12. Server status arrives through UpdateStatus(status), which
 * redraws the tiles. The game scene's state callbacks (OnChoose, OnEndTurn, OnResolve and the
 * rest) call HandlePlayerTurn, which places the roulette, slides the buttons panel and dims the
 * screen for the local player's End state. Player actions are sent through the game client, and
 * ShowWaitingAdvice then blocks letter and solve input until a new status arrives or a timer
 * clears it. While the player types a solution, solutionIndex is the shared cursor into Tiles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using String = System.String;
using System.Text;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using Math = System.Math;

/// <summary>
/// Uses inherited Node helpers for child lookup (GetChild...), animation (RunAction, StopAction),
/// popups and dialogs (OpenPopup, ShowMessage, ShowDialog) and the openWidgetContainers list.
/// </summary>
public class WOFBoard : Node
{
    /// <summary>
    /// Public fields are serialized by Unity, so each instance can override these tile colours in
    /// the inspector; the initializers are only defaults.
    /// </summary>
    public Color TileNormalColor = new Color32(212, 212, 212, 255);
    public Color TileHighlightedColor = new Color32(255, 115, 0, 255);
    public Color TileLabelColor = new Color32(64, 64, 64, 255);
    public Color TileSolidColor = new Color32(12, 146, 182, 255);

    /// <summary>
    /// The last state passed to HandlePlayerTurn; ViewPanel reads it to toggle between End and
    /// Start.
    /// </summary>
    WOFRoulette.State currentState = WOFRoulette.State.Offscreen;
    GameObject board;
    WOFGameScene gameScene;
    GameObject gameElements;
    GameObject buttonsPanel;
    /// <summary>
    /// Lets ShowButtonsPanel start a slide only when the requested visibility actually changes.
    /// </summary>
    bool buttonsPanelShown;
    /// <summary>
    /// Kept so a running slide can be stopped before the panel slides back the other way.
    /// </summary>
    NodeAction buttonsPanelAnim;
    BSpline buttonsPanelSpline;
    LetterChooser letterChooser;
    Node letterChooserPanel;
    bool letterChooserShown;
    tk2dTextMesh labelLastCharacter;
    public GameObject Dim { get; private set; }
    public List<WOFBoardTile> Tiles { get; private set; }
    /// <summary>
    /// The four tile rows, sliced from Tiles in OnAwake; UpdateStatus fills them row by row from
    /// the server panel.
    /// </summary>
    List<WOFBoardTile>[] lines = new List<WOFBoardTile>[4];
    WOFGameClient wofGameClient;
    /// <summary>
    /// Cursor into Tiles for the next typed solution letter. UpdateStatus resets it to 0, OnResolve
    /// sets it to the first empty tile, GetNextEmptyType moves it forward and EreaseLetter moves it
    /// back.
    /// </summary>
    int solutionIndex;
    public WOFRoulette Roulette { get; private set; }
    public WOFSlice LastSlice { get; private set; }
    /// <summary>
    /// Both coroutine handles are kept so StopAnimations can cancel a blink or a selection delay
    /// before the state changes.
    /// </summary>
    Coroutine blinkCoroutine;
    Coroutine selectCoroutine;
    public WOFPowerBar PowerBar { get; private set; }
    /// <summary>
    /// Latest server status. CanWinPanel, ConditionalSpin, ConditionalSelectSuperWild and other
    /// methods dereference it, so they assume UpdateStatus(status) has run at least once.
    /// </summary>
    WOFGameStatus lastStatus;
    Button buttonPlay;
    Button buttonViewPanel;
    Button buttonBuyVowel;
    Button buttonSolvePanel;
    Button buttonLetterChooser;
    /// <summary>
    /// Its position is the hidden spot for both the letter chooser panel and the play button; both
    /// slide between it and their initial positions.
    /// </summary>
    Transform LetterChooserOffscreen;
    public WOFPaloma Paloma { get; private set; }
    public WOFTips Tips { get; private set; }
    public WOFMysteryPrizeWidget MysteryPrizeWidget { get; private set; }
    Button buttonEreaseLetter;
    Button buttonUnlockHint;
    tk2dTextMesh labelHint;
    tk2dTextMesh labelTopic;
    tk2dTextMesh labelLang;
    /// <summary>
    /// True between ShowWaitingAdvice and HideWaitingAdvice; letter, erase, solve and buy-vowel
    /// input is ignored while it is set.
    /// </summary>
    public bool WaitingAdviceOpen { get; private set; }
    /// <summary>
    /// Created lazily on gameElements and kept in openWidgetContainers only while the state is End.
    /// </summary>
    WidgetContainer inputContainer;
    public tk2dTextMesh LabelSolution;
    /// <summary>
    /// Counts UnlockCheatMenu calls made by an admin; the cheat button appears once the count
    /// passes 6.
    /// </summary>
    int cheatMenuCounter;
    /// <summary>
    /// Makes the no-vowels-left warning play once, until ClearGameState resets it.
    /// </summary>
    bool showedNoVowelAdvice;
    Button buttonSolvePanelEnd;
    Button buttonBuyVowelEnd;
    Button buttonPassTurnEnd;
    BSpline buyVowelButtonSpline;
    BSpline viewPanelButtonSpline;
    BSpline solvePanelButtonSpline;
    BSpline passTurnButtonSpline;
    /// <summary>
    /// Parallel to endTurnButtons: spline i moves button i, so both lists must be built in the same
    /// order.
    /// </summary>
    List<BSpline> endTurnSplines;
    List<Button> endTurnButtons;
    /// <summary>
    /// Guards ShowEndTurnPanel so the buttons only animate when visibility changes.
    /// </summary>
    bool endTurnPanelShown;

    #region Node LifeCyle

    /// <summary>
    /// Finds children, slices the tile rows and wires every button. gameScene is not assigned until
    /// OnStart, so the touch handlers that use it assume no touch arrives before the board has
    /// started.
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();
        board = GetChildGameObject("Board");
        gameElements = GetChildGameObject("GameElements");
        // The order of the recursive child search sets each tile's index, and the row slices below
        // depend on that order.
        Tiles = GetAllChildrenWidgetRecursive<WOFBoardTile>(board);
        letterChooserPanel = GetTransform("LetterChooserPanel").GetOrAddComponent<Node>();
        letterChooser = GetChildWidget<LetterChooser>("LetterChooser", letterChooserPanel.gameObject);
        LetterChooserOffscreen = GetTransform("LetterChooserOffscreen");
        labelLastCharacter = GetChildLabel("LabelLastCharacter");
        Paloma = GetChildWidget<WOFPaloma>("Paloma");
        Tips = GetChildWidget<WOFTips>("ButtonTips");

        for(int i =0; i < Tiles.Count; i++)
        {
            // Hands each tile its board and its index in Tiles.
            Tiles[i].Init(this, i);
        }

        // Rows cover tiles 0–11, 12–25, 26–39 and 40–51; GetRange throws ArgumentException if
        // there are fewer than 52 tiles.
        lines[0] = new List<WOFBoardTile>(Tiles.GetRange(0, 12));
        lines[1] = new List<WOFBoardTile>(Tiles.GetRange(12, 14));
        lines[2] = new List<WOFBoardTile>(Tiles.GetRange(26, 14));
        lines[3] = new List<WOFBoardTile>(Tiles.GetRange(40, 12));

        MysteryPrizeWidget = GetChildWidget<WOFMysteryPrizeWidget>("MysteryPrize");

        // The as cast yields null when the shared client is not a WOFGameClient, and later calls
        // through wofGameClient would then throw.
        wofGameClient = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance as WOFGameClient;
        Roulette = GetChildWidget<WOFRoulette>("Roulette");
        // Stays subscribed for the board's lifetime, so every selected slice blinks.
        // OnSliceSelected, by contrast, is added only for local spins in EndSpin.
        Roulette.OnSliceSelected += OnSliceBlink;

        PowerBar = GetChildWidget<WOFPowerBar>("PowerBar");
        // After a power is chosen, buy vowel and solve are disabled but view panel stays enabled,
        // because enableViewPanel is true.
        PowerBar.OnPowerChoosen += (f) =>
        {
            EnableButtons(false, true);
        };

        buttonsPanel = GetChildGameObject("ButtonsPanel");
        buttonsPanelSpline = GetChildWidget<BSpline>("ButtonsPanelSpline");

        buttonPlay = GetChildButton("ButtonPlay");
            // The play button starts hidden at the offscreen spot. A touch moves to the End state
            // if it is still the local player's turn, then slides the button away in either case.
            buttonPlay.Map((b) => {
            b.OnTouched = (bb) =>
            {
                if(gameScene.IsLocalPlayerTurnNoAutoMove())
                    HandlePlayerTurn(WOFRoulette.State.End);

                ShowPlayButton(false);
            };

            b.transform.position = LetterChooserOffscreen.transform.position;
            b.SetActive(false);
        });

        LabelSolution = GetChildLabel("LabelSolution");
        if(LabelSolution)
            LabelSolution.SetActive(false);

        // The cheat button always starts hidden, and only an admin gets a touch handler;
        // UnlockCheatMenu shows it later.
        GetChildButton("ButtonCheats").Map((b) =>
        {
            if(gameClient.IsPlayerAdmin())
            {
                b.OnTouched = (bb) =>
                {
                    ClosePopup<WOFCheatManager>(null);
                    OpenPopup<WOFCheatManager>("WheelOfFortune/Prefabs/Popups", (p) =>
                    {
                        // The cheat popup is sized to the number of roulette slices.
                        p.Init(Roulette.SliceList.Count);
                    });
                };
            }

            b.SetActive(false);
        });

        buttonViewPanel = GetChildButton("ButtonViewPanel");
        buttonViewPanel.Map((b) => {
            b.OnTouched = (bb) =>
            {
                ViewPanel();
            };
        });

        buttonBuyVowel = GetChildButton("ButtonBuyVowel");
        buttonBuyVowel.Map((b) => 
        {
            b.OnTouched = (bb) => 
            {
                BuyVowel();
            };
        });

        buttonSolvePanel = GetChildButton("ButtonSolvePanel");
        buttonSolvePanel.Map((b) => 
        {
            b.OnTouched = (bb) => 
            {
                SolvePanelButton();
            };
        });

        // This button has two roles. In Combined mode it submits the typed solution and disables
        // itself, so a second touch cannot submit again. In the other modes it buys the show-used
        // item when that item is not yet owned.
        buttonLetterChooser = GetChildWidget<Button>("ButtonLetterChooser", letterChooserPanel.gameObject);
        buttonLetterChooser.Map((b) => 
        {
            b.OnTouched = (bb) => 
            {
                if(!WaitingAdviceOpen)
                { 
                    if(gameScene.IsLocalPlayerTurnNoAutoMove())
                    { 
                        if(letterChooser.ChooserMode == LetterChooser.Mode.Combined)
                        {
                            buttonLetterChooser.Enable(false);
                            DoSolvePanel();
                        }
                        else if(!gameScene.HasShowUsedItem && gameScene.ShowUsedItem != null)
                        {
                            Pair<CurrencyType, long> pricePair = gameScene.ShowUsedItem.GetBestCurrency(CurrencyType.Coins);
                            // GetBestCurrency is asked with Coins preferred; its First, the
                            // currency it picked, is the one the purchase is requested in.
                            gameClient.RequestStoreBuy(gameScene.ShowUsedItem, pricePair.First);
                        }
                    }
                }
            };

            b.SetActive(false);
        });

        // Erasing applies only to letters typed in Combined mode.
        buttonEreaseLetter = GetChildWidget<Button>("ButtonEreaseLetter", letterChooserPanel.gameObject);
        buttonEreaseLetter.Map((b) => 
        {
            b.OnTouched = (bb) => 
            {
                if(!WaitingAdviceOpen)
                { 
                    if(gameScene.IsLocalPlayerTurnNoAutoMove() && letterChooser.ChooserMode == LetterChooser.Mode.Combined)
                        EreaseLetter();
                }
            };

            b.SetActive(false);
        });

        // Buys the hint item when it is not owned; UpdateHintItem swaps this button for the hint
        // text once it is.
        buttonUnlockHint = GetChildButton("ButtonUnlockHint");
        buttonUnlockHint.Map((b) => 
        {
            b.OnTouched = (bb) => 
            {
                if(!gameScene.HasShowHintItem && gameScene.ShowHintItem != null)
                {
                    Pair<CurrencyType, long> pricePair = gameScene.ShowHintItem.GetBestCurrency(CurrencyType.Coins);
                    gameClient.RequestStoreBuy(gameScene.ShowHintItem, pricePair.First);
                }
            };
        });
        labelHint = GetChildLabel("LabelHint");
        labelTopic = GetChildLabel("LabelTopic");
        labelLang = GetChildLabel("LabelLang");

        // Kept inactive until ShowLetterChooser activates it.
        letterChooserPanel.SetActive(false);

        // gameScene is still null here, so UpdateHighlighted takes its else branch and hides the
        // chooser and erase buttons.
        UpdateHighlighted();

        buttonBuyVowelEnd = GetChildButton("ButtonBuyVowelEnd");
        buttonSolvePanelEnd = GetChildButton("ButtonSolvePanelEnd");
        buttonPassTurnEnd = GetChildButton("ButtonPassTurnEnd");

        // Order must match endTurnSplines, built below: buy vowel, solve, pass turn.
        endTurnButtons = new List<Button>();
        endTurnButtons.Add(buttonBuyVowelEnd);
        endTurnButtons.Add(buttonSolvePanelEnd);
        endTurnButtons.Add(buttonPassTurnEnd);

        buttonBuyVowelEnd.Map((b) =>
        {
            b.OnTouched = (bb) => 
            {
                // Each end-turn button first slides the end-turn panel away, then performs its
                // action.
                ShowEndTurnPanel(false);
                BuyVowel();
            };
        });

        buttonSolvePanelEnd.Map((b) =>
        {
            b.OnTouched = (bb) => 
            {
                ShowEndTurnPanel(false);
                // Calls SolvePanel directly, so the can-win warning in SolvePanelButton is not
                // shown from this button.
                SolvePanel();
            };
        });

        buttonPassTurnEnd.Map((b) => 
        {
            b.OnTouched = (bb) => 
            {
                ShowEndTurnPanel(false);
                PlayNextTurn();
            };
        });

        buyVowelButtonSpline = GetChildWidget<BSpline>("BuyVowelButtonSpline");
        solvePanelButtonSpline = GetChildWidget<BSpline>("SolvePanelButtonSpline");
        passTurnButtonSpline = GetChildWidget<BSpline>("PassTurnButtonSpline");
        endTurnSplines = new List<BSpline>();
        endTurnSplines.Add(buyVowelButtonSpline);
        endTurnSplines.Add(solvePanelButtonSpline);
        endTurnSplines.Add(passTurnButtonSpline);
    }

    /// <summary>
    /// Roulette and PowerBar get their board reference here, after every OnAwake has run. If no
    /// status has arrived yet, UpdateStatus returns without changes.
    /// </summary>
    protected override void OnStart()
    {
        base.OnStart();

        Roulette.Init(this);
        PowerBar.Init(this);

        // Raises the sorting order of everything under GameElements by 10.
        gameElements.IncSortingOrderRecursively(10);
        labelHint.text = String.Empty;
        labelTopic.text = String.Empty;
        labelLang.text = String.Empty;
        gameScene = Node.CurrentScene as WOFGameScene;
        UpdateStatus();
    }

    /// <summary>
    /// Stops the shouter's waiting loop so it does not keep running after the board is destroyed.
    /// </summary>
    protected override void OnDie()
    {
        base.OnDie();
        WOFShouter.StopWaitingLoopStatic();
    }

    #endregion

    #region Public API

    public void InitialStartGame()
    {
        PowerBar.EnableSuperForce(false);
    }

    public void StartGame()
    {
        if(LabelSolution)
            LabelSolution.SetActive(false);
    }

    public void ClearGameState()
    {
        Tips.ClearState();
        showedNoVowelAdvice = false;
    }

    /// <summary>
    /// Stops any running move and disables the button first, so a slide already in progress cannot
    /// finish by re-enabling it. Show activates the button, moves it to its initial position over
    /// 0.55 s and enables it on arrival; hide moves it offscreen and deactivates it on arrival.
    /// </summary>
    public void ShowPlayButton(bool show)
    {
        buttonPlay.StopAllActions();
        buttonPlay.Disable();

        if(show)
        {
            buttonPlay.SetActive(true);
            buttonPlay.RunAction(new NodeActionMoveTo(0.55f, buttonPlay.InitialPositionAbsolute, true).OnFinish((a) => 
            {
                buttonPlay.Enable();
            }));
        }
        else
        {
        
            buttonPlay.RunAction(new NodeActionMoveTo(0.55f, LetterChooserOffscreen.position, true).OnFinish((a) => 
            {
                buttonPlay.SetActive(false);
            }));
        }
    }

    /// <summary>
    /// Solves right away when the player can end up ahead or the game is played in rounds.
    /// Otherwise it warns with the panel price first. The dialog callback checks the turn again,
    /// because the turn may pass while the dialog is open.
    /// </summary>
    void SolvePanelButton()
    {
        if(!WaitingAdviceOpen)
        { 
            if(gameScene.IsLocalPlayerTurnNoAutoMove())
            { 
                if(CanWinPanel() || gameClient.IsRoundsGame())
                {
                    SolvePanel();
                }
                else
                { 
                    ShowDialog(Singleton<Locales>.Instance.Get("WOFGame.HoldOn"),
                               Singleton<Locales>.Instance.Get("WOFGame.SolveNoWinAdvice", gameScene.PersistentStatus.PanelPrice),
                               (r) => 
                    { 
                        if(gameScene.IsLocalPlayerTurnNoAutoMove())
                        { 
                            if(r == PopupGeneric.ResultCode.Ok)
                                SolvePanel();
                            else
                                CloseDialog("holdon");
                        }
                        else
                        { 
                            WOFSpeaker.SaySorryNotYourTurn();
                        }
                    }, true, false, "holdon", "WOFGame.Solve", "WOFGame.Back");
                }
            }
        }
    }

    /// <summary>
    /// Toggles between the End view (buttons panel and dim) and the Start view, only on the local
    /// player's turn.
    /// </summary>
    void ViewPanel()
    {
        if(gameScene.IsLocalPlayerTurnNoAutoMove())
        {
            HandlePlayerTurn(currentState == WOFRoulette.State.End ? WOFRoulette.State.Start : WOFRoulette.State.End);
        }
    }

    /// <summary>
    /// With enough points or an owned vowel item, it locks the action buttons and opens the vowel
    /// chooser. Otherwise it starts a store purchase of the vowel item, and OnVowelPurchased
    /// repeats the same check afterwards.
    /// </summary>
    void BuyVowel()
    {
        if(!WaitingAdviceOpen)
        { 
            if(gameScene.IsLocalPlayerTurnNoAutoMove())
            { 
                if(gameScene.EnoughPointsForVowel || gameScene.HasVowelItem)
                {
                    EnableButtons(false, false);
                    PlaySelectVowel();
                }
                else if(gameScene.VowelItem != null)
                {
                    Pair<CurrencyType, long> pricePair = gameScene.VowelItem.GetBestCurrency(CurrencyType.Coins);
                    gameClient.RequestStoreBuy(gameScene.VowelItem, pricePair.First);
                }
            }
        }
    }

    /// <summary>
    /// Central view switch, called by nearly every state handler. It hides the chooser, cancels
    /// blink and select coroutines and closes any gameplay message before the new state applies.
    /// Example: End on the local turn hides the play button, slides the buttons panel in, adds the
    /// dim and refreshes the vowel price.
    /// </summary>
    public void HandlePlayerTurn(WOFRoulette.State state)
    {
        if(gameScene != null)
        {
            // The play button shows only in the Choose state, at Start, on the local player's
            // turn, with turns still left.
            ShowPlayButton(gameScene.IsChoose && state == WOFRoulette.State.Start && gameScene.IsLocalPlayerTurnNoAutoMove() && !gameScene.IsPLayerOutOfTurns());

            HideLetterChooser();
            StopAnimations();
            CloseMesssage("GamePlayDialog");

            currentState = state;
            bool isEndTurn = currentState == WOFRoulette.State.End;

            if(gameElements)
            {
                if(isEndTurn)
                {
                    // In End, input goes through a container on gameElements, registered once, and
                    // it is removed from openWidgetContainers for other states.
                    if(inputContainer == null)
                        inputContainer = gameElements.AddComponent<WidgetContainer>();

                    if(!openWidgetContainers.Contains(inputContainer))
                        openWidgetContainers.Add(inputContainer);
                }
                else if(inputContainer != null)
                    openWidgetContainers.Remove(inputContainer);
            }

            // In a turn-limited game, a local player out of turns in Choose cannot spin, so the
            // roulette goes offscreen instead of to the requested state.
            if(gameScene.GameHasTurns && gameScene.IsLocalPlayerTurnNoAutoMove() && gameScene.GameState == WOFGameScene.State.Choose && gameScene.IsPLayerOutOfTurns())
                Roulette.ShowRouletteState(WOFRoulette.State.Offscreen);
            else
                Roulette.ShowRouletteState(state);

            PowerBar.ShowAsOwnTurn(isEndTurn);
            ShowButtonsPanel(isEndTurn);

            if(isEndTurn)
            {
                AddDim();
                UpdateVowelItem();

                // The no-consonants message plays on every End; the no-vowels message plays once
                // per game, controlled by showedNoVowelAdvice.
                if(!gameScene.HasConsonantsLeft)
                {
                    WOFSpeaker.SayError((int) WOFSpeaker.ERRORS.ERR_NO_CONSONNANTS_LEFT);
                }
                else if(!gameScene.HasVowelsLeft && !showedNoVowelAdvice)
                {
                    showedNoVowelAdvice = true;
                    WOFSpeaker.SayError((int) WOFSpeaker.ERRORS.ERR_NO_VOWELS_LEFT);
                }
            }
            else
            { 
                RemoveDim();
            }
        }
    }

    /// <summary>
    /// Acts only on a change of visibility. It stops the previous slide, then follows the same
    /// spline forward to show or reversed to hide over 0.55 s. Buttons are enabled only when shown
    /// during Choose.
    /// </summary>
    void ShowButtonsPanel(bool show)
    {
        if(buttonsPanelShown != show)
        { 
            buttonsPanelShown = show;

            if(buttonsPanelAnim != null)
            {
                this.StopAction(buttonsPanelAnim);
                buttonsPanelAnim = null;
            }

            buttonsPanelAnim = new NodeActionFollowSpline(0.55f, buttonsPanelSpline).SetReverse(!show);
            RunAction(buttonsPanelAnim, buttonsPanel);

            EnableButtons(show && gameScene.IsChoose, false);
        }
    }

    public bool HasVowelsLeft { get { return gameScene.HasVowelsLeft; } }

    public bool HasConsonantsLeft { get { return gameScene.HasConsonantsLeft; } }

    /// <summary>
    /// Animates all three end-turn buttons along their splines when visibility changes. The
    /// buy-vowel end button's enabled flag is refreshed on every call, changed or not.
    /// </summary>
    public void ShowEndTurnPanel(bool show)
    { 
        if(endTurnPanelShown != show)
        { 
            endTurnPanelShown = show;
            for(int i = 0; i < endTurnSplines.Count; i++)
            {
                NodeAction anim = new NodeActionFollowSpline(0.55f, endTurnSplines[i]).SetReverse(!show);
                RunAction(anim, endTurnButtons[i]);
            }
        }

        buttonBuyVowelEnd.Enable(gameScene.HasVowelsLeft);
    }

    /// <summary>
    /// View panel is enabled when either flag is true, and buy vowel also needs vowels left.
    /// Example: (false, true) enables view panel only, and (true) with no vowels left enables view
    /// and solve.
    /// </summary>
    void EnableButtons(bool enable, bool enableViewPanel = false)
    {
        buttonViewPanel.Enable(enableViewPanel ? true : enable);
        buttonBuyVowel.Enable(enable && gameScene.HasVowelsLeft);
        buttonSolvePanel.Enable(enable);
    }

    /// <summary>
    /// A new status counts as the server's answer, so the waiting popup is closed before the board
    /// is redrawn.
    /// </summary>
    public void UpdateStatus(WOFGameStatus status)
    {
        lastStatus = status;
        HideWaitingAdvice();
        UpdateStatus();
    }

    /// <summary>
    /// Fills the four tile lines from the server's complex panel, whose rows are string arrays, and
    /// its flat basic panel. The mystery prize widget is refreshed first, and the hint, topic and
    /// cursor after.
    /// </summary>
    void UpdateStatus()
    {
        if(gameScene != null && lastStatus != null)
        { 
            ISFSArray complexPanel = lastStatus.ComplexPanel;
            string[] hiddenPanel = lastStatus.BasicPanel;

            WOFMysteryPrize prize = gameScene.MysteryPrize;
            if(prize == null || !prize.IsValid)
            {
                MysteryPrizeWidget.ResetPrize();
            }
            else
            {
                MysteryPrizeWidget.SetPrize(prize);
            }

            if(complexPanel != null && hiddenPanel != null)
            {
                int row = 0;
                int index = 0;
                for(int i = 0; i < 4; i++)
                {
                    List<WOFBoardTile> tileLine = lines[i];
                    if(row < complexPanel.Count)
                    {
                        string[] element = complexPanel.GetStringArray(row, null);
                        if(element.Length <= tileLine.Count)
                        {
                            for(int j = 0; j < tileLine.Count; j++)
                            {
                                WOFBoardTile tile = tileLine[j];
                                // Cells beyond the row's length are padded with the "¬" marker,
                                // which is treated as a solid cell with no letter.
                                string character = j < element.Length ? element[j] : "¬";
                                tile.UpdatePosition(j, row);
                                tile.SetPrize(MysteryPrizeWidget);
                                tile.SetFake(false);
                                string sol = character;
                                // hiddenPanel holds one entry per non-padding cell in reading
                                // order, and index walks it across all lines. It must therefore
                                // have at least as many entries as there are letter cells.
                                if(!character.Equals("¬"))
                                { 
                                    sol = hiddenPanel[index];
                                    index++;
                                }
                                tile.SetCharacter(character, sol);
                                // Padding cells and cells whose solution is a space become solid,
                                // so the empty-tile searches skip them.
                                if(character.Equals("¬") || sol.Equals(" "))
                                    tile.SetSolid(true);
                                else
                                    tile.SetSolid(false);
                            }

                            row++;
                        }
                        else
                        { 
                            foreach(WOFBoardTile tile in tileLine)
                            {
                                tile.ResetTile();
                            }
                        }
                    }
                    else
                    {
                        foreach(WOFBoardTile tile in tileLine)
                        {
                            tile.ResetTile();
                        }
                    }
                }
            }

            UpdateHintItem();
            // The typing cursor restarts at tile 0 whenever the board is redrawn.
            solutionIndex = 0;
        }
    }

    /// <summary>
    /// Returns the index of the first tile that is not solid and has no character. It returns 0
    /// when none is empty, which looks the same as tile 0 being empty.
    /// </summary>
    public int GetFirstEmptyIndex()
    {
        for(int i = 0; i < Tiles.Count; i++)
        {
            WOFBoardTile tile = Tiles[i];
            if(!tile.IsSolid && String.IsNullOrEmpty(tile.Character))
                return i;
        }
        return 0;
    }

    /// <summary>
    /// Returns the first empty tile at or after solutionIndex and moves the cursor on to the next
    /// empty tile. Example: with empties at 5 and 7 and a cursor of 5, it returns tile 5 and sets
    /// the cursor to 7. If no later empty exists the cursor stays, and the next call, after that
    /// tile is filled, returns null.
    /// </summary>
    public WOFBoardTile GetNextEmptyType()
    {
        WOFBoardTile tileResult = null;
        for(int i = solutionIndex; i < Tiles.Count; i++)
        {
            WOFBoardTile tile = Tiles[i];
            if(!tile.IsSolid && String.IsNullOrEmpty(tile.Character))
            {
                if(tileResult != null)
                {
                     solutionIndex = i;
                     break;
                }

                tileResult = tile;
            }
        }
        return tileResult;
    }

    /// <summary>
    /// Highlights only the tile under the cursor, and only while it is still empty; every other
    /// tile is unhighlighted. Once the last tile is filled, nothing stays highlighted.
    /// </summary>
    public void HighlightSlection()
    {
        if(solutionIndex >= 0)
        {
            for(int i=0; i < Tiles.Count; i++)
            { 
                WOFBoardTile tile = Tiles[i];
                if(tile)
                    tile.Highlight(i == solutionIndex && !tile.IsSolid && string.IsNullOrEmpty(tile.Character));
            }
        }
    }

    /// <summary>
    /// Walks back from the cursor to the nearest tile holding a typed (fake) letter, clears it and
    /// moves the cursor there. Example: letters typed at 5 and 7 with the cursor at 7 are erased as
    /// 7, then 5. Without any typed letter, nothing changes.
    /// </summary>
    void EreaseLetter()
    {
        for(int i = solutionIndex; i >= 0 && i < Tiles.Count; i--)
        {
            WOFBoardTile tile = Tiles[i];
            if(tile.IsFake)
            {
                solutionIndex = i;
                tile.SetCharacter(string.Empty, string.Empty);
                tile.SetFake(false);
                HighlightSlection();
                break;
            }
        }
    }

    /// <summary>
    /// Loads the available letters, then assigns the chooser's letter handler; assigning rather
    /// than adding replaces any earlier handler. It ends by returning the view to Start.
    /// </summary>
    public void UpdatePersistentStatus(WOFPersistentStatus status)
    {
        if(status != null)
        {
            if(letterChooser != null)
            {
                letterChooserPanel.SetActive(false);
                letterChooser.InitLetters(status.Vowels, status.Consonants);
                letterChooser.OnChoosedLetter = (tile) => 
                {
                    if(!WaitingAdviceOpen)
                    { 
                        // In Combined mode the letter is only written locally into the next empty
                        // tile and marked fake, so EreaseLetter can remove it; nothing is sent
                        // until the solve button submits GetSolution.
                        if(letterChooser.ChooserMode == LetterChooser.Mode.Combined)
                        {
                            WOFBoardTile tileLetter = GetNextEmptyType();
                            if(tileLetter != null)
                                { 
                                tileLetter.SetCharacter(tile.Character.ToString(), tile.Character.ToString());
                                tileLetter.SetFake(true);
                                HighlightSlection();
                            }
                        }
                        else
                        {
                            // Other modes send the pick with the current step. An owned vowel item
                            // is consumed locally once it is reported as used, and input is then
                            // blocked until the server answers.
                            if(letterChooser.ChooserMode == LetterChooser.Mode.Consonants)
                                wofGameClient.SelectConsonant(tile.Character, gameScene.Step);
                            else
                            {
                                wofGameClient.SelectVowel(tile.Character, gameScene.HasVowelItem, gameScene.Step);
                                if(gameScene.HasVowelItem)
                                    gameScene.ConsumeVowel();
                            }
                            ShowWaitingAdvice();
                        }
                    }
                };
            }

            if(PowerBar != null)
                PowerBar.SerSuperForcePrice(status.SuperStrengthCoins);

            if(Roulette != null)
                Roulette.UpdatePersistentStatus(status);

            HandlePlayerTurn(WOFRoulette.State.Start);
        }
    }

    #endregion

    #region Dimmer

    /// <summary>
    /// Builds the dim once: a 1×1 texture with 1 pixel per unit, scaled to the camera's screen
    /// extents, so it covers the screen. It sorts just below defaultZ, starts at renderer alpha 0
    /// and fades in over 0.4 s. It needs an object named "GameCamera" carrying a tk2dCamera.
    /// </summary>
    protected virtual void AddDim()
    {
        if(Dim == null)
        {
            Color theColor = new Color(8.0f / 255, 8.0f / 255, 8.0f / 255, 0.72f);
            Texture2D image = new Texture2D(1, 1);
            image.SetPixel(0, 0, theColor);
            image.Apply();
            Dim = new GameObject("DimFade");
            Dim.transform.parent = transform;
            SpriteRenderer spriteRenderer = Dim.AddComponent<SpriteRenderer>();
            Rect rect = new Rect(0,0,image.width,image.height);
            Sprite sprite = Sprite.Create(image, rect, new Vector2(0.5f, 0.5f), 1);
            spriteRenderer.sortingLayerName = "UI";
            spriteRenderer.sortingOrder = defaultZ - 1;
            spriteRenderer.material.mainTexture = image;
            spriteRenderer.sprite = sprite;

            Color color = spriteRenderer.color;
            color.a = 0.0f;
            spriteRenderer.color = color;
            var camera = GameObject.Find("GameCamera").GetComponent<tk2dCamera>();
            Dim.transform.position = new Vector3(0, 0, -1);
            Dim.transform.localScale = new Vector3(camera.ScreenExtents.width, camera.ScreenExtents.height, 1.0f);

            {
                Node node = Dim.AddComponent<Node>();
                {
                    NodeActionFadeIn action = new NodeActionFadeIn(0.4f);
                    node.RunAction(action);
                }
            }
        }
    }

    /// <summary>
    /// Fades the dim out over 0.4 s and destroys it when the fade ends. Dim stays non-null until
    /// then, so AddDim during the fade creates no new dim.
    /// </summary>
    void RemoveDim()
    {
        if(Dim == null)
            return;

        Node node = Dim.GetComponent<Node>();
        NodeAction action = new NodeActionFadeOut(0.4f).OnFinish((_) => 
        {
            Destroy(Dim);
            Dim = null;
        });

        node.RunAction(action);
    }

    #endregion

    #region States Handling

    /// <summary>
    /// Entering Choose: the waiting loop stops, the view returns to Start, and on the local turn a
    /// sound plays and a super wild offer may open.
    /// </summary>
    public void OnChoose(WOFGameScene.State prevState)
    {
        WOFShouter.StopWaitingLoopStatic();
        HandlePlayerTurn(WOFRoulette.State.Start);
        if(gameScene.IsLocalPlayerTurnNoAutoMove())
        {
            PersistentSingleton<AudioManager, ReuseGameObject>.Instance.PlaySound("myTurn");
            ConditionalSelectSuperWild();
        }
        HideLetterChooser();
    }

    public void OnChooseConsonant(WOFGameScene.State prevState)
    {
        ConditionalSpin();
    }

    /// <summary>
    /// Shows Start first; if no spin is pending, it offers the random choice to the local player.
    /// </summary>
    public void OnChooseRandom(WOFGameScene.State prevState)
    {
        HandlePlayerTurn(WOFRoulette.State.Start);

        if(!ConditionalSpin())
            ConditionalChooseRandom();
    }

    /// <summary>
    /// If no spin is pending, the local player gets the wild prompt and everyone else sees the
    /// Start view.
    /// </summary>
    public void OnChooseWild(WOFGameScene.State prevState)
    {
        if(!ConditionalSpin())
        { 
            if(gameScene.IsLocalPlayerTurnNoAutoMove())
            {
                PlaySelectChooseWild();
            }
            else
            {
                HandlePlayerTurn(WOFRoulette.State.Start);
            }
        }
    }

    /// <summary>
    /// Announces a bad or good solve unless the move is automatic. On the local turn, a wild
    /// declined, a wrong letter, a bad solve, a random accepted or the fast flag passes the turn
    /// right away and returns. PlayNextTurn's HandlePlayerTurn call also hides the chooser.
    /// </summary>
    public void OnEndTurn(WOFGameScene.State prevState)
    {
        WOFShouter.StopWaitingLoopStatic();
        if(!gameScene.IsAutoMove())
        {
            if(gameScene.IsBadResolve)
            {
                WOFSpeaker.SayBadResolve(gameScene.IsLocalPlayerTurn(), gameScene.CurrentPlayer);
            }
            else if(gameScene.IsGoodResolve)
            {
                WOFSpeaker.SayGoodResolve(gameScene.IsLocalPlayerTurn(), gameScene.CurrentPlayer);
            }
        }

        if(gameScene.IsLocalPlayerTurnNoAutoMove() && (gameScene.IsWildNo || gameScene.IsWrongLetter || gameScene.IsBadResolve || gameScene.IsRandomYes || gameScene.IsFast))
        {
            PlayNextTurn();
            return;
        }
        else if(!ConditionalSpin())
        {
            HandlePlayerTurn(WOFRoulette.State.Start);
        }

        HideLetterChooser();
    }

    /// <summary>
    /// Local and not automatic: the cursor goes to the first empty tile, which is highlighted, and
    /// the combined chooser opens for typing the solution. A rival's solve is announced, and the
    /// local view returns to Start.
    /// </summary>
    public void OnResolve(WOFGameScene.State prevState)
    {
        WOFShouter.WaitingLoopStatic();
        if(gameScene.IsLocalPlayerTurn())
        { 
            if(!gameScene.IsAutoMove())
            { 
                solutionIndex = GetFirstEmptyIndex();
                HighlightSlection();
                ShowLetterChooser(LetterChooser.Mode.Combined);
            }
            else
            { 
                WOFSpeaker.SayLoseTurnIdle();
            }
        }
        else
        { 
            WOFSpeaker.SayRivalResolve(gameScene.CurrentPlayer);
            HandlePlayerTurn(WOFRoulette.State.Start);
            HideLetterChooser();
        }
    }

    /// <summary>
    /// At game end the view is reset and the solution label is hidden and cleared.
    /// </summary>
    public void OnFinish(WOFGameScene.State prevState)
    {
        WOFShouter.StopWaitingLoopStatic();
        HandlePlayerTurn(WOFRoulette.State.Start);
        HideLetterChooser();
        if(LabelSolution)
        { 
            LabelSolution.SetActive(false);
            LabelSolution.text = String.Empty;
        }

    }

    /// <summary>
    /// Offers a super wild only on the local turn when the last action was a consonant pick, the
    /// last spin was a wild, the item exists, the player has no super wild active and holds at
    /// least one wild. The message shows a credit price unless the item is owned. It returns
    /// whether the offer was shown.
    /// </summary>
    bool ConditionalSelectSuperWild()
    {
        if(gameScene.IsLocalPlayerTurnNoAutoMove() && gameScene.WasSelectConsonant && lastStatus.LastSpin != null 
            && lastStatus.LastSpin.Type == WOFPrize.PrizeType.Wild && gameScene.SuperWildItem != null 
            && !lastStatus.PlayerStatus.SuperWild && lastStatus.PlayerStatus.Wilds > 0)
        {
            Pair<CurrencyType, long> pricePair = gameScene.SuperWildItem.GetBestCurrency(CurrencyType.Credits);
            // ToStringLocale receives whether the amount is exactly 1.
            ShowMessage(gameScene.HasSuperWild ? Singleton<Locales>.Instance.Get("WOFGame.SuperWild.Message") : Singleton<Locales>.Instance.Get("WOFGame.SuperWild.MessagePrice", pricePair.Second, pricePair.First.ToStringLocale(pricePair.Second == 1)),
                  Singleton<Locales>.Instance.Get("WOFGame.SuperWild.Title"),
                  (accept) => 
                  {
                      // The shouter cue plays whatever the answer. Accepting uses an owned super
                      // wild or buys one; the turn is checked again because it may have passed
                      // while the message was open.
                      WOFShouter.SuperWildStatic();
                      if(gameScene.IsLocalPlayerTurnNoAutoMove())
                      { 
                          if(accept)
                          {
                              if(gameScene.HasSuperWild)
                              {
                                  wofGameClient.SuperWild(gameScene.Step);
                              }
                              else
                              {
                                  gameClient.RequestStoreBuy(gameScene.SuperWildItem, pricePair.First);
                              }
                          }
                      }
                      else
                      {
                          WOFSpeaker.SaySorryNotYourTurn();
                      }
                  },
                  "GamePlayDialog", true);

            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns true when the scene is in a spin, after starting the local spin (EndSpin) or showing
    /// a rival's spin (DoOtherSpin). If no spin is due but the roulette is still turning, it stops
    /// it at the last prize and returns false.
    /// </summary>
    bool ConditionalSpin()
    {
        if(gameScene.IsSpin)
        { 
            if(gameScene.IsLocalPlayerTurnNoAutoMove())
            {
                EndSpin();
            }
            else
            {
                DoOtherSpin();
            }

            return true;
        }
        else if(Roulette.Playing)
        {
            StopAtPrize(lastStatus.LastSpin);
        }
        return false;
    }

    /// <summary>
    /// Subscribes the one-shot OnSliceSelected, which unsubscribes itself. If the wheel already
    /// turns, it stops at the server's prize. Otherwise it spins with the server's "powerSpin", or
    /// a random 1–10 (Range's int maximum is exclusive), and stops at the prize once OnSpinMax
    /// fires.
    /// </summary>
    void EndSpin()
    {
        StopAnimations();
        Roulette.OnSliceSelected += OnSliceSelected;

        if(Roulette.Playing)
        {
            Roulette.OnSpinMax -= OnSpinMax;
            StopAtPrize(lastStatus.LastSpin);
        }
        else
        { 
            Roulette.OnSpinMax += OnSpinMax;
            int extraPower = (lastStatus.LastParameters == null) ? UnityEngine.Random.Range(1, 11) : lastStatus.LastParameters.GetInt("powerSpin", UnityEngine.Random.Range(1, 11));
            WOFShouter.SpinStatic();
            Roulette.Spin(extraPower, 2.0f);
        }
    }

    /// <summary>
    /// Plays a rival's spin with the same power rules. OnSliceSelected is unsubscribed so the local
    /// selection flow does not run for it.
    /// </summary>
    void DoOtherSpin()
    {
        StopAnimations();
        HandlePlayerTurn(WOFRoulette.State.Start);

        Roulette.OnSliceSelected -= OnSliceSelected;

        Roulette.OnSpinMax += OnSpinMax;
        int extraPower = (lastStatus.LastParameters == null) ? UnityEngine.Random.Range(1, 11) : lastStatus.LastParameters.GetInt("powerSpin", UnityEngine.Random.Range(1, 11));
        WOFShouter.SpinStatic();
        Roulette.Spin(extraPower, 2.0f);
    }

    void StopAtPrize(WOFPrize prize)
    {
        Roulette.StopAtPrize(prize);
    }

    /// <summary>
    /// The as cast yields null for other slice types, and PlayBlink then does nothing.
    /// </summary>
    private void OnSliceBlink(RouletteSlice slice)
    {
        LastSlice = slice as WOFSlice;

        blinkCoroutine = StartCoroutine(PlayBlink());
    }

    /// <summary>
    /// Removes itself after the first selection, so each EndSpin produces one PlaySelect.
    /// </summary>
    private void OnSliceSelected(RouletteSlice slice)
    {
        LastSlice = slice as WOFSlice;

        selectCoroutine = StartCoroutine(PlaySelect());

        Roulette.OnSliceSelected -= OnSliceSelected;
    }

    /// <summary>
    /// Reads a configurable duration with a floor. Example: a configured 0.1 with the default
    /// minimum gives 0.2, and a missing key gives defaultTime.
    /// </summary>
    float GetAnimTime(string animKey, float defaultTime, float minTime = .2f)
    {
        return Mathf.Max(minTime, WOFGameClient.GetGameFloat(animKey, defaultTime));
    }

    void StopAnimations()
    {
        if(selectCoroutine != null)
            StopCoroutine(selectCoroutine);
        if(blinkCoroutine != null)
            StopCoroutine(blinkCoroutine);
    }

    /// <summary>
    /// Blinks the selected slice for the configured blink time, then stops it.
    /// </summary>
    IEnumerator PlayBlink()
    {
        if(LastSlice != null)
        {
            LastSlice.PlayBlink();
            yield return new WaitForSeconds(GetAnimTime("game.blinktime", 2.0f));
            LastSlice.StopBlink();
        }
    }

    /// <summary>
    /// For a rival's turn or no slice it ends at once. Otherwise it waits the blink time, checks
    /// the turn again, since it may have passed during the wait, and continues according to the
    /// scene state.
    /// </summary>
    IEnumerator PlaySelect()
    {
        if(LastSlice == null || !gameScene.IsLocalPlayerTurnNoAutoMove())
        {
            PlaySelectEnd();
        }
        else
        {
            yield return new WaitForSeconds(GetAnimTime("game.blinktime", 2.0f));

            if(gameScene.IsLocalPlayerTurnNoAutoMove())
            {
                switch(gameScene.GameState)
                {
                    case WOFGameScene.State.ChooseConsonant: 
                        PlaySelectConsonant();
                        break;
                    case WOFGameScene.State.ChooseWild:
                        PlaySelectChooseWild();
                        break;
                    case WOFGameScene.State.ChooseRandom:
                        PlaySelectEnd();
                        ConditionalChooseRandom();
                        break;
                    case WOFGameScene.State.EndTurn:
                        PlayNextTurn();
                        break;
                    default:
                        PlaySelectEnd();
                        break;
                }
            }
            else
            {
                PlaySelectEnd();
            }
        }
    }

    #endregion

    #region LetterChooser

    /// <summary>
    /// Switching to Offscreen first moves the roulette away and resets buttons and dim. The panel
    /// is activated and the mode set before UpdateHighlighted, which reads both. The chooser then
    /// slides from the offscreen point to its initial position over 0.4 s.
    /// </summary>
    void ShowLetterChooser(LetterChooser.Mode mode)
    {
        HandlePlayerTurn(WOFRoulette.State.Offscreen);
        if(!letterChooserShown)
        {
            letterChooserShown = true;
            letterChooserPanel.SetActive(true);
            letterChooser.ChooserMode = mode;

            if(mode == LetterChooser.Mode.Combined)
                WOFSpeaker.SayTryResolve();
            else if(mode == LetterChooser.Mode.Consonants)
                WOFSpeaker.SayChooseConsonant();
            else if(mode == LetterChooser.Mode.Vowels)
                WOFSpeaker.SayChooseVowel();

            UpdateHighlighted();

            letterChooserPanel.transform.position = LetterChooserOffscreen.position;
            letterChooserPanel.RunAction(new NodeActionMoveTo(0.4f, letterChooser.InitialPositionAbsolute, true));
        }
    }

    /// <summary>
    /// Marks used letters only when the show-used item is owned; otherwise an empty list is passed.
    /// The last-character label appears only in consonant mode. The action button serves as the
    /// solve button in Combined mode, or as a purchase button while the show-used item can still be
    /// bought.
    /// </summary>
    public void UpdateHighlighted()
    {
        if(letterChooser != null && letterChooser.IsActive && gameScene != null && gameScene.GameStatus != null)
        { 
            List<string> usedPanel = new List<string>();
            if(gameScene.HasShowUsedItem)
            {
                // This branch dereferences lastStatus, so a status must already have arrived when
                // the item is owned.
                usedPanel.AddRange(lastStatus.UsedConsonantsPanel);
                usedPanel.AddRange(lastStatus.UsedVowelsPanel);
            }
            letterChooser.HighlightTiles(usedPanel);

            labelLastCharacter.SetActive(letterChooser.ChooserMode == LetterChooser.Mode.Consonants && !String.IsNullOrEmpty(gameScene.GameStatus.LastCharPanel));
            if(labelLastCharacter.IsActive())
                labelLastCharacter.text = Singleton<Locales>.Instance.Get("WOFGame.LastCharacter", gameScene.GameStatus.LastCharPanel);

            if(letterChooser.ChooserMode == LetterChooser.Mode.Combined || (!gameScene.HasShowUsedItem && gameScene.ShowUsedItem != null))
            {
                buttonLetterChooser.SetActive(true);
                buttonLetterChooser.Enable(true);
                buttonEreaseLetter.SetActive(letterChooser.ChooserMode == LetterChooser.Mode.Combined);
                // A price is shown only when buying: no price once the item is owned or in
                // Combined mode.
                buttonLetterChooser.SetPrice(CurrencyType.Coins, (gameScene.HasShowUsedItem || letterChooser.ChooserMode == LetterChooser.Mode.Combined) ? null : gameScene.ShowUsedItem);
                buttonLetterChooser.SetLabel(letterChooser.ChooserMode != LetterChooser.Mode.Combined ? Singleton<Locales>.Instance.Get("WOFGame.ShowUsedButton") :  Singleton<Locales>.Instance.Get("WOFGame.SolvePanelButton"));
            }
            else
            { 
                buttonLetterChooser.SetActive(false);
                buttonEreaseLetter.SetActive(false);
            }
        }
        else
        {
            buttonLetterChooser.SetActive(false);
            buttonEreaseLetter.SetActive(false);
        }
    }

    /// <summary>
    /// With enough points, both vowel buttons show the point price. Otherwise they show the vowel
    /// item's coin price, or no price when the item is owned or no item exists. The label is "use"
    /// when the main button has no price, and "buy" otherwise.
    /// </summary>
    public void UpdateVowelItem()
    {
        if(gameScene.EnoughPointsForVowel)
        {
            buttonBuyVowel.SetPrice(CurrencyType.Points, gameScene.PersistentStatus.VowelPrice);
            buttonBuyVowelEnd.SetPrice(CurrencyType.Points, gameScene.PersistentStatus.VowelPrice);
        }
        else
        {
            buttonBuyVowel.SetPrice(gameScene.HasVowelItem ? null : gameScene.VowelItem?.GetBestCurrency(CurrencyType.Coins));
            buttonBuyVowelEnd.SetPrice(gameScene.HasVowelItem ? null : gameScene.VowelItem?.GetBestCurrency(CurrencyType.Coins));
        }

        buttonBuyVowel.SetLabel(!buttonBuyVowel.HasPrice ?  Singleton<Locales>.Instance.Get("WOFGame.UseVowelButton") : Singleton<Locales>.Instance.Get("WOFGame.BuyVowelButton"));
        buttonBuyVowelEnd.SetLabel(!buttonBuyVowel.HasPrice ?  Singleton<Locales>.Instance.Get("WOFGame.UseVowelButton") : Singleton<Locales>.Instance.Get("WOFGame.BuyVowelButton"));
    }

    public void OnVowelPurchased()
    {
        if(gameScene.EnoughPointsForVowel || gameScene.HasVowelItem)
        {
            EnableButtons(false, false);
            PlaySelectVowel();
        }
    }

    /// <summary>
    /// While the hint item is not owned, the priced unlock button shows and the hint text is
    /// hidden; once it is owned, only the hint text shows. Topic and language labels are filled
    /// from localized keys.
    /// </summary>
    public void UpdateHintItem()
    {
        if(labelHint != null)
        {
            if(gameScene != null && gameScene.ShowHintItem != null && gameScene.GameStatus != null)
            {
                buttonUnlockHint.SetPrice(gameScene.HasShowHintItem ? null : gameScene.ShowHintItem.GetBestCurrency(CurrencyType.Coins));
                buttonUnlockHint.SetActive(buttonUnlockHint.HasPrice);
                labelHint.text = gameScene.GameStatus.Hint;
                labelHint.SetActive(!buttonUnlockHint.HasPrice);
            }
            else
            {
                buttonUnlockHint.SetActive(false);
                labelHint.SetActive(false);
            }
        }

        if(labelTopic && gameScene != null && gameScene.GameStatus != null)
        { 
            labelTopic.SetActive(true);
            labelTopic.text = Singleton<Locales>.Instance.Get(String.Format("WOFGame.Topics.{0}", gameScene.GameStatus.Topic));
        }

        if(labelLang && gameScene != null && gameScene.PersistentStatus != null)
        { 
            labelLang.SetActive(true);
            labelLang.text = Singleton<Locales>.Instance.Get("WOFGame.PanelLang", Locales.LocalizedLang(gameScene.PersistentStatus.Lang));
        }
    }

    public void UpdateShowUsedItem()
    {
        UpdateHighlighted();
    }

    /// <summary>
    /// Snaps the panel to its shown position, slides it offscreen over 0.4 s, then runs the
    /// optional callback and deactivates the panel.
    /// </summary>
    void HideLetterChooser(Action onClose = null)
    {
        if(letterChooserShown)
        { 
            letterChooserShown = false;
            letterChooserPanel.transform.position = letterChooser.InitialPositionAbsolute;
            letterChooserPanel.RunAction(new NodeActionMoveTo(0.4f, LetterChooserOffscreen.position, true).OnFinish((_) => 
            {
                if(onClose != null)
                    onClose();

                letterChooserPanel.SetActive(false);
            }));
        }
    }

    void PlaySelectConsonant()
    {
        ShowLetterChooser(LetterChooser.Mode.Consonants);
    }

    void PlaySelectVowel()
    {
        ShowLetterChooser(LetterChooser.Mode.Vowels);
    }

    /// <summary>
    /// True when the local player leads, or would lead strictly after earning the panel price.
    /// Example: 300 points, price 500, leader at 900 gives 800 &gt; 900, false, so the warning
    /// dialog opens; with 500 points, 1000 &gt; 900 is true.
    /// </summary>
    bool CanWinPanel()
    {
        WOFPlayerStatus best = lastStatus.BestPlayer;
        return best.Id == lastStatus.PlayerStatus.Id || (lastStatus.PlayerStatus.Points + gameScene.PersistentStatus.PanelPrice) >  best.Points;
    }

    /// <summary>
    /// Asks to start a solve attempt for the current step and blocks input while waiting.
    /// </summary>
    void SolvePanel()
    {
        wofGameClient.BoardTryResolve(gameScene.Step);
        ShowWaitingAdvice();
    }

    /// <summary>
    /// Concatenates BasicCharacter of every tile flagged as part of the solution, in Tiles order,
    /// which is the order the rows were filled.
    /// </summary>
    public char[] GetSolution()
    {
        StringBuilder sbSolution = new StringBuilder();
        foreach(WOFBoardTile tile in Tiles)
        {
            if(tile.IsSolution)
                sbSolution.Append(tile.BasicCharacter);
        }

        string solution = sbSolution.ToString();
        return solution.ToCharArray();
    }

    /// <summary>
    /// Sends the typed solution with the current step and blocks input until the answer arrives.
    /// </summary>
    void DoSolvePanel()
    {
        WOFShouter.StopWaitingLoopStatic();
        wofGameClient.BoardResolve(GetSolution(), gameScene.Step);
        ShowWaitingAdvice();
    }

    #endregion

    #region Conditional Animations 

    /// <summary>
    /// Picks one of three messages. Out of turns with resolve-on-last-spin and no super wild gets
    /// the turns message. Out of turns without resolve-on-last-spin but with a super wild gets the
    /// super-wild-turns message and passes the turn after answering. Otherwise the plain wild or
    /// super wild message is used.
    /// </summary>
    void PlaySelectChooseWild()
    {
        HandlePlayerTurn(WOFRoulette.State.Start);
        string message = string.Empty;
        bool nextTurn = false;
        if(gameScene.GameHasTurns && gameScene.PersistentStatus.ResolveOnLastSpin && !lastStatus.PlayerStatus.SuperWild && gameScene.IsPLayerOutOfTurns())
            message = Singleton<Locales>.Instance.Get("WOFGame.ChooseWildTurns.Message");
        else if(gameScene.GameHasTurns && !gameScene.PersistentStatus.ResolveOnLastSpin && gameScene.IsPLayerOutOfTurns() && lastStatus.PlayerStatus.SuperWild)
        {
            nextTurn = true;
            message = Singleton<Locales>.Instance.Get("WOFGame.ChooseSuperWildTurns.Message");
        }
        else
            message = !lastStatus.PlayerStatus.SuperWild ? Singleton<Locales>.Instance.Get("WOFGame.ChooseWild.Message") : Singleton<Locales>.Instance.Get("WOFGame.ChooseSuperWild.Message");
        
        ShowMessage(message,
                    !lastStatus.PlayerStatus.SuperWild ? Singleton<Locales>.Instance.Get("WOFGame.ChooseWild.Title") : Singleton<Locales>.Instance.Get("WOFGame.ChooseSuperWild.Title"),
                    (accept) => 
                    {
                        // Sends the answer only if it is still the local turn, then clears
                        // animations and returns to Start.
                        if(gameScene.IsLocalPlayerTurnNoAutoMove())
                        { 
                            wofGameClient.SelectWild(accept, gameScene.Step);
                            StopAnimations();
                            PlaySelectEnd();

                            if(nextTurn)
                            {
                                PlayNextTurn();
                            }
                        }
                        else
                        { 
                            WOFSpeaker.SaySorryNotYourTurn();
                        }
                    },
                    "GamePlayDialog", true);
    }

    /// <summary>
    /// Offers the random choice only on the local turn in the choose-random state; the answer is
    /// sent with the current step.
    /// </summary>
    void ConditionalChooseRandom()
    {
        if(gameScene.IsLocalPlayerTurnNoAutoMove() && gameScene.IsChooseRandom)
        {
             ShowMessage(Singleton<Locales>.Instance.Get("WOFGame.ChooseRandom.Message"),
                    Singleton<Locales>.Instance.Get("WOFGame.ChooseRandom.Title"),
                    (accept) => 
                    {
                        if(gameScene.IsLocalPlayerTurnNoAutoMove())
                        {
                            wofGameClient.SelectRandom(accept, gameScene.Step);
                            StopAnimations();
                            PlaySelectEnd();
                        }
                        else
                        { 
                            WOFSpeaker.SaySorryNotYourTurn();
                        }
                    },
                    "GamePlayDialog", true);
        }
    }

    /// <summary>
    /// Returns to Start, then passes the turn after the configured end-turn delay (default 2 s).
    /// The step is captured at call time and handed to the callback, so a later step change does
    /// not alter what is sent.
    /// </summary>
    public void PlayNextTurn()
    {
        HandlePlayerTurn(WOFRoulette.State.Start);
        this.WaitForSecondAndExec(WOFGameClient.GetGameFloat("game.endturndelay", 2.0f), (p) => 
        { 
            wofGameClient.PassTurn((int) p[0]);
        },
        gameScene.Step);
    }

    /// <summary>
    /// Ends a selection: Start view, and the selected slice stops blinking.
    /// </summary>
    void PlaySelectEnd()
    {
        HandlePlayerTurn(WOFRoulette.State.Start);
        if(LastSlice != null)
            LastSlice.StopBlink();
    }

    /// <summary>
    /// One-shot: once the spin reaches full speed, the wheel is told to stop at the server's prize,
    /// and this handler unsubscribes itself.
    /// </summary>
    private void OnSpinMax()
    {
        StopAtPrize(lastStatus.LastSpin);
        Roulette.OnSpinMax -= OnSpinMax;
    }

    #endregion

    #region Wait 

    /// <summary>
    /// Only admin calls count. Example: the seventh call makes ++cheatMenuCounter equal 7, which is
    /// greater than 6, so the button shows; every later call shows it again.
    /// </summary>
    public void UnlockCheatMenu()
    {
        if(gameClient.IsPlayerAdmin())
        {
            if(++cheatMenuCounter > 6)
            { 
                GetChildButton("ButtonCheats").Map((b) => 
                {
                    b.SetActive(true);
                });
            }
        }
    }

    /// <summary>
    /// Closes any earlier waiting popup, sets the flag and opens a loading popup. It also schedules
    /// HideWaitingAdvice by name after the end-turn delay, so input unblocks even when no status
    /// arrives; the string must match that method's name.
    /// </summary>
    public void ShowWaitingAdvice()
    {
        HideWaitingAdvice();
        WaitingAdviceOpen = true;
        OpenPopup<PopupLoading>((p) => 
        {
            p.SetText(Singleton<Locales>.GetInstance().Get("PopupLoading.waiting"));
        }, null, "PopupLoadingWaiting");
        Invoke("HideWaitingAdvice", WOFGameClient.GetGameFloat("game.endturndelay", 2.0f));
    }

    /// <summary>
    /// Cancels a pending timed hide, so an earlier timer cannot close a later popup, then closes
    /// the popup and clears the flag.
    /// </summary>
    public void HideWaitingAdvice()
    {
        CancelInvoke("HideWaitingAdvice");
        ClosePopup<PopupLoading>("PopupLoadingWaiting");
        WaitingAdviceOpen = false;
    }

    #endregion
}
