/*
 * Runs the client side of a wheel-and-word-panel game played in a SmartFox room, keeping local
 * models in step with room variables and driving the board, speaker and player boxes from them.
 * Room variable changes reach OnRoomChangedVariable, which hands them to handlers that create or
 * refresh the status, persistent status, step and mystery prize. HandleCurrentTurn then decodes
 * the status byte array into GameState, PrevGameState, LastAction and currentTurn, and PerformTurn
 * sends control to one handler per state. Turn handling waits on a flag until the local player,
 * the current player and the room variables are available, and OnUpdate retries it each frame. A
 * separate inventory path fetches four equipment items at start and tags each inventory request
 * with its own id, so each reply can be matched back to its item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using StringBuilder = System.Text.StringBuilder;
using System.Linq;
using TaldaRio;
using TaldaRio.Extensions;
using SmartFoxExt = TaldaRio.Extensions.SmartFoxExt;
using CoroutineExt = TaldaRio.Extensions.CoroutineExt;
using Sfs2X.Entities.Variables;
using Sfs2X.Entities.Data;

public class WOFGameScene : GameScene
{
    /// <summary>
    /// Values arrive in byte 5 of the status array as the enum value plus one. HandleCurrentTurn
    /// maps the byte 128 to None.
    /// </summary>
    public enum Action
    {
        NewPlayer = 0,
        RemovePlayer = 1,
        StartGame = 2,
        RestartGame = 3,
        Spin = 4,
        SelectVowel = 5,
        SelectConsonant = 6,
        SelectRandomYes = 7,
        SelectRandomNo = 8,
        SelectWildYes = 9,
        SelectWildNo = 10,
        Resolve = 11,
        NextTurn = 12,
        TryResolve = 13,
        None = 14
    }

    /// <summary>
    /// Values arrive in bytes 0 and 4 of the status array as the enum value plus one.
    /// HandleCurrentTurn maps the byte 128 in byte 4 to None.
    /// </summary>
    public enum State
    {
        New = 0,
        Choose = 1,
        ChooseConsonant = 2,
        ChooseRandom = 3,
        ChooseWild = 4,
        EndTurn = 5,
        Finish = 6,
        Resolve = 7,
        None = 8
    }

    public WOFBoard Board { get; private set; }
    /// <summary>
    /// GameState, PrevGameState and LastAction are written only by HandleCurrentTurn, so the Is/Was
    /// properties below reflect the latest decoded status.
    /// </summary>
    public State GameState { get; private set; }
    public State PrevGameState { get; private set; }
    public Action LastAction { get; private set; }
    /// <summary>
    /// Set from the "step" room variable and sent back with board, super wild and resolve requests.
    /// </summary>
    public int Step { get; private set; }
    public WOFPersistentStatus PersistentStatus { get; private set; }
    public WOFGameStatus GameStatus { get; private set; }
    public WOFMysteryPrize MysteryPrize { get; private set; }

    //-inventory-
    public Item ShowHintItem { get; private set; }
    /// <summary>
    /// False whenever the scene's client is not a WOFGameClient, because the cast in OnAwake then
    /// leaves wofGameClient null.
    /// </summary>
    public bool HasShowHintItem
    {
        get {
            return wofGameClient != null && wofGameClient.HasShowHint;
        }
    }
    public Item ShowUsedItem { get; private set; }
    public bool HasShowUsedItem
    {
        get {
            return wofGameClient != null && wofGameClient.HasShowUsed;
        }
    }
    public Item VowelItem { get; private set; }
    /// <summary>
    /// Set to true when an inventory reply or a store purchase matches VowelItem. Only ConsumeVowel
    /// clears it.
    /// </summary>
    public bool HasVowelItem { get; private set; }
    public Item SuperWildItem { get; private set; }
    public bool HasSuperWildItem { get; private set; }
    //----

    public Transform VPSpeakerLeft { get; private set; }
    public Transform VPSpeakerRight { get; private set; }
    public Transform VPSpeakerCenter { get; private set; }
    public Transform VPSpeakerLower { get; private set; }

    /// <summary>
    /// Read from the room on every access rather than cached.
    /// </summary>
    public bool IsFast { get { return gameClient.GetRoomFast(); } }

    public bool IsFinished { get { return GameState == State.Finish; } }
    public bool IsEndTurn { get { return GameState == State.EndTurn; } }
    /// <summary>
    /// True after any NextTurn action, whatever the current state.
    /// </summary>
    public bool IsLoseTurn { get { return LastAction == Action.NextTurn; } }
    public bool IsNew { get { return GameState == State.New; } }
    public bool IsChoose { get { return GameState == State.Choose; } }
    public bool IsChooseConsonant { get { return GameState == State.ChooseConsonant; } }
    public bool WasChooseConsonant { get { return PrevGameState == State.ChooseConsonant; } }
    public bool WasSelectVowel { get { return LastAction == Action.SelectVowel; } }
    public bool WasSelectCharacter { get { return LastAction == Action.SelectConsonant || LastAction == Action.SelectVowel; } }
    public bool WasSelectConsonant { get { return LastAction == Action.SelectConsonant; } }
    public bool IsSpin { get { return LastAction == Action.Spin; } }
    /// <summary>
    /// ChooseWild is split by the last action: reached straight from a Spin it is IsChooseWildSpin,
    /// otherwise it is IsChooseWild.
    /// </summary>
    public bool IsChooseWild { get { return GameState == State.ChooseWild && !IsSpin; } }
    public bool IsChooseWildSpin { get { return GameState == State.ChooseWild && IsSpin; } }
    public bool IsResolving { get { return GameState == State.Resolve; } }
    /// <summary>
    /// The outcome of a resolve attempt is told apart by the state that follows it: EndTurn means
    /// the attempt failed, Finish means the panel was solved.
    /// </summary>
    public bool IsBadResolve { get { return GameState == State.EndTurn && LastAction == Action.Resolve; } }
    public bool IsGoodResolve { get { return GameState == State.Finish && LastAction == Action.Resolve; } }
    public bool IsWildNo { get { return GameState == State.EndTurn && LastAction == Action.SelectWildNo; } }
    public bool IsWildYes { get { return GameState == State.EndTurn && LastAction == Action.SelectWildYes; } }
    public bool IsChooseRandom { get { return GameState == State.ChooseRandom; } }
    public bool IsRandomNo { get { return LastAction == Action.SelectRandomNo; } }
    public bool IsRandomYes { get { return LastAction == Action.SelectRandomYes; } }
    /// <summary>
    /// oldTurn is updated only at the very end of PerformTurn, so inside the state handlers this
    /// compares against the turn that was active before the current status arrived.
    /// </summary>
    public bool WasMyTurn { get { return playerPosition == oldTurn; } }
    public bool HasVowelsLeft
    {
        // False if either array is missing. Example: 2 vowels used out of 5 available gives 2 < 5,
        // so true.
        get { return GameStatus.UsedVowelsPanel != null && PersistentStatus.Vowels != null && GameStatus.UsedVowelsPanel.Length < PersistentStatus.Vowels.Length; }
    }
    public bool HasConsonantsLeft
    {
        get { return GameStatus.UsedConsonantsPanel != null && PersistentStatus.Consonants != null && GameStatus.UsedConsonantsPanel.Length < PersistentStatus.Consonants.Length; }
    }
    public bool GameHasTurns { get { return PersistentStatus.MaxSpinsPerTurn > 0; } }
    public bool IsWrongLetter
    {
        // In normal mode, any letter pick that ends the turn counts as wrong. In fast mode the
        // turn can end after a hit, so only a frequency of 0 counts. Example: fast mode with
        // Frequency 0 gives true, and Frequency 3 gives false.
        get { return IsEndTurn && WasSelectCharacter && (!IsFast || (GameStatus.LastCharResult != null && GameStatus.LastCharResult.Frequency == 0)); }
    }
    public bool IsCorrectLetter
    {
        // True either in normal mode when a consonant pick moved the game from ChooseConsonant
        // back to Choose, or in any mode when the last letter appeared at least once.
        get { return WasSelectCharacter && ((!IsFast && WasChooseConsonant && IsChoose) || (GameStatus.LastCharResult != null && GameStatus.LastCharResult.Frequency > 0)); }
    }
    public int LastFrequency { get { return GameStatus.LastCharResult == null ? 0 : GameStatus.LastCharResult.Frequency; } }
    /// <summary>
    /// Example: a VowelPrice of 250 with 300 points gives true. This reads GameStatus.PlayerStatus
    /// without a null check.
    /// </summary>
    public bool EnoughPointsForVowel { get { return PersistentStatus != null && GameStatus != null && PersistentStatus.VowelPrice <= GameStatus.PlayerStatus.Points; } }
    public UserVariables PreviousPlayer
    {
        get
        {
            // Returns null when oldTurn is -1, as it is after ClearGameState, or when the index is
            // beyond the current player list.
            return oldTurn < 0 || oldTurn >= PlayerList.Count ? null : PlayerList[oldTurn];
        }
    }
    public bool SuperWildConverted
    {
        get
        {
            // Detects a status produced by a super wild request from the request id carried in the
            // last parameters.
            return GameStatus.LastParameters != null && SmartFoxExt.GetString(GameStatus.LastParameters, "__[[REQUEST_ID]]__", string.Empty).Equals("superWild");
        }
    }
    public bool HasWild
    {
        get
        {
            return GameStatus.PlayerStatus.Wilds > 0;
        }
    }
    public bool HasSuperWild
    {
        get
        {
            return GameStatus.PlayerStatus.SuperWild;
        }
    }

    /// <summary>
    /// Made non-negative by taking the tick count modulo int.MaxValue. The four inventory requests
    /// use this base plus offsets 0 to 3, and OnReceivedInventory compares against the same sums.
    /// </summary>
    private readonly int inventoryBaseRequestId = (int) (DateTime.UtcNow.Ticks % int.MaxValue);

    private WOFGameClient wofGameClient;
    /// <summary>
    /// The turn index seen at the end of the last PerformTurn. It is -1 after ClearGameState, so
    /// the first status after that counts as a change of turn.
    /// </summary>
    private int oldTurn;
    /// <summary>
    /// Suppresses the start-of-turn announcement on the first Choose after a clear.
    /// </summary>
    private bool welcomeMessagePlayed;
    /// <summary>
    /// Set by CHEAT_SolvePanel while waiting for the admin solution reply. It is reset in OnChoose,
    /// or when the reply arrives outside the local player's turn.
    /// </summary>
    private bool cheatIsSolvingPanel;
    /// <summary>
    /// Held between a TryResolve request and the following Resolve state, when OnResolve sends it.
    /// </summary>
    private string cheatSolution;
    /// <summary>
    /// Set when a status arrived before CanHandleTurn was true. OnUpdate watches it.
    /// </summary>
    private bool deferTurn;
    /// <summary>
    /// The game's "items" configuration, looked up by equipment type in SetupTestAN.
    /// </summary>
    private Hashtable itemsPool;
    public bool processPlayerBoxesUpdate;
    private WOFRoulette roulette;
    private tk2dSprite backgroundSprite;

    /// <summary>
    /// playerPosition is set before base.OnAwake runs, so base-class code in that call sees -1. The
    /// two speaker anchors below pick their 4:3 variants on that aspect ratio.
    /// </summary>
    protected override void OnAwake()
    {
        playerPosition = -1;
        base.OnAwake();
        Board = GetChildWidget<WOFBoard>("WOFBoard");
        wofGameClient = gameClient as WOFGameClient;
        VPSpeakerLeft = GetChildTransform("VPSpeakerLeft");
        VPSpeakerRight = GetChildTransform("VPSpeakerRight");
        VPSpeakerCenter = GetChildTransform(AspectRatio == ScreenAspectRatio.Ratio4X3 ? "VPSpeakerCenter43" : "VPSpeakerCenter");
        VPSpeakerLower = GetChildTransform(AspectRatio == ScreenAspectRatio.Ratio4X3 ? "VPSpeakerLower43" : "VPSpeakerLower");
        CheckForBackgroundMusic();
        backgroundSprite = GetChildSprite("Background");
        FeaturesGameRanking = true;
        ShouldOverrideTheme = false;
    }

    /// <summary>
    /// Item requests go out before InitGame so that the inventory lookups in StartGame can find the
    /// items once their replies have arrived.
    /// </summary>
    protected override void OnStart()
    {
        base.OnStart();
        CacheCreateGameConfigItems();
        InitGame(4);
    }

    /// <summary>
    /// Each request is answered through OnReceivedItemsByEquipmentType, which stores the item and
    /// then asks for its inventory.
    /// </summary>
    private void CacheCreateGameConfigItems()
    {
        itemsPool = WOFGameClient.GetGameDict("items");
        wofGameClient.Map(c =>
        {
            c.RequestShowHintItem();
            c.RequestShowMarkedWords();
            c.RequestVowelItem();
            c.RequestSuperWildItem();
        });
    }

    /// <summary>
    /// Builds the item from the first entry of the "items" array only. Equipment types other than
    /// the four handled below are ignored after the base call.
    /// </summary>
    protected override void OnReceivedItemsByEquipmentType(ISFSObject obj)
    {
        base.OnReceivedItemsByEquipmentType(obj);

        string et = obj.GetUtfString("et");
        var item = new Item(obj.GetSFSArray("items").GetSFSObject(0), et);
        SetupTestAN(item);

        switch (item.EquipmentType)
        {
            case "wof.showHint":
            {
                ShowHintItem = item;
                RequestHint();
                OnHintItemReceived();
                break;
            }
            case "wof.showMarkedWords":
            {
                ShowUsedItem = item;
                RequestShowUsed();
                OnShowUsedItemReceived();
                break;
            }
            case "wof.vowel":
            {
                VowelItem = item;
                RequestVowel();
                OnVowelItemReceived();
                break;
            }
            case "wof.superWild":
            {
                SuperWildItem = item;
                RequestSuperWild();
                OnSuperWildItemReceived();
                break;
            }
        }
    }

    /// <summary>
    /// Replaces the item's currencies with the "currencies" list from the items pool entry for its
    /// equipment type. A missing entry or an empty list leaves the item's own currencies in place.
    /// </summary>
    private void SetupTestAN(Item item)
    {
        if (!string.IsNullOrEmpty(item.EquipmentType) && itemsPool != null)
        {
            var hash = itemsPool.GetHash(item.EquipmentType);
            if (hash != null)
            {
                var currencyValues = hash.GetList<int>("currencies", new List<int>());
                if (currencyValues != null && currencyValues.Count > 0)
                {
                    item.Currencies = currencyValues.ToEnumList<CurrencyType>();
                }
            }
        }
    }

    /// <summary>
    /// Each request is skipped when its item has not been received yet, so calling this early does
    /// nothing for those items.
    /// </summary>
    public void RequestInventory()
    {
        RequestHint();
        RequestShowUsed();
        RequestVowel();
        RequestSuperWild();
    }

    public void OnBenefitsUpdated()
    {
        Board.UpdateHintItem();
        Board.UpdateShowUsedItem();
    }

    public void OnHintItemReceived()
    {
        Board.UpdateHintItem();
    }

    public void OnShowUsedItemReceived()
    {
        Board.UpdateShowUsedItem();
    }

    public void OnVowelItemReceived()
    {
        Board.UpdateVowelItem();
    }

    public void OnSuperWildItemReceived()
    {
        
    }

    /// <summary>
    /// Offset 0 from the base id. The hint reply is recognized by this value in
    /// OnReceivedInventory.
    /// </summary>
    public void RequestHint()
    {
        if (ShowHintItem != null)
        {
            RequestInventory(ShowHintItem, inventoryBaseRequestId);
        }
    }

    /// <summary>
    /// Offset 1 from the base id.
    /// </summary>
    public void RequestShowUsed()
    {
        if (ShowUsedItem != null)
        {
            RequestInventory(ShowUsedItem, inventoryBaseRequestId + 1);
        }
    }

    /// <summary>
    /// Offset 2 from the base id.
    /// </summary>
    public void RequestVowel()
    {
        if (VowelItem != null)
        {
            RequestInventory(VowelItem, inventoryBaseRequestId + 2);
        }
    }

    /// <summary>
    /// Offset 3 from the base id.
    /// </summary>
    public void RequestSuperWild()
    {
        if (SuperWildItem != null)
        {
            RequestInventory(SuperWildItem, inventoryBaseRequestId + 3);
        }
    }

    /// <summary>
    /// Only items with a scope and exactly one equipment type can be requested. Anything else is
    /// logged and skipped.
    /// </summary>
    private void RequestInventory(Item sample, int requestId)
    {
        ItemScope? scope = sample.Scope;
        string[] eqTypes = sample.EquipmentTypes;
        if (scope.HasValue && eqTypes.Length == 1)
        {
            gameClient.RequestInventory(scope.Value, eqTypes[0], requestId);
        }
        else
        {
            Debug.Log("RequestInventory: Not the item you're looking for: " + sample.GetDump());
        }
    }

    /// <summary>
    /// The lifted comparison with a null RequestId is false, so replies without an id fall through
    /// every branch. Replies whose id matches none of the four offsets are also ignored.
    /// </summary>
    protected override void OnReceivedInventory(ISFSObject obj)
    {
        base.OnReceivedInventory(obj);

        var inventory = new Inventory(obj);
        int? requestId = inventory.RequestId;

        if (requestId == inventoryBaseRequestId && requestId != null)
        {
            UpdateInventory(ShowHintItem, inventory);
        }
        else if (requestId == inventoryBaseRequestId + 1 && requestId != null)
        {
            UpdateInventory(ShowUsedItem, inventory);
        }
        else if (requestId == inventoryBaseRequestId + 2 && requestId != null)
        {
            UpdateInventory(VowelItem, inventory);
        }
        else if (requestId == inventoryBaseRequestId + 3 && requestId != null)
        {
            UpdateInventory(SuperWildItem, inventory);
        }
    }

    /// <summary>
    /// Looks for the sample's id among the returned items. If the item is not owned, nothing
    /// changes: no flag is cleared here.
    /// </summary>
    private void UpdateInventory(Item sample, Inventory inventory)
    {
        InventoryItem bag = inventory.Items.Find(delegate(InventoryItem item)
        {
            return sample.Id == item.Item.Id;
        });

        if (bag != null)
        {
            // Equals is checked in the same order as the Request methods, so a sample matching two
            // stored items takes the first branch.
            if (sample.Equals(ShowHintItem))
            {
                OnAcquiredShowHint(false);
            }
            else if (sample.Equals(ShowUsedItem))
            {
                OnAcquiredShowUsed(false);
            }
            else if (sample.Equals(VowelItem))
            {
                HasVowelItem = true;
                OnAcquiredVowel(false);
            }
            else if (sample.Equals(SuperWildItem))
            {
                HasSuperWildItem = true;
                OnAcquiredSuperWild(false);
            }
        }
    }

    //--benefits--
    private void OnStoreBuy(ISFSObject obj)
    {
        int itemId = obj.GetInt("id");

        if (ShowHintItem != null && ShowHintItem.Id == itemId)
        {
            OnAcquiredShowHint(true);
            wofGameClient.RequestStoreUse(ShowHintItem.Id, 0);
        }
        else if (ShowUsedItem != null && ShowUsedItem.Id == itemId)
        {
            OnAcquiredShowUsed(true);
        }
        else if (VowelItem != null && VowelItem.Id == itemId)
        {
            HasVowelItem = true;
            OnAcquiredVowel(true);
        }
        else if (SuperWildItem != null && SuperWildItem.Id == itemId)
        {
            HasSuperWildItem = true;
            OnAcquiredSuperWild(true);
        }
    }

    private void OnAcquiredShowHint(bool purchase)
    {
        Board.UpdateHintItem();
    }

    private void OnAcquiredShowUsed(bool purchase)
    {
        Board.UpdateShowUsedItem();
    }

    /// <summary>
    /// The board is refreshed on every acquisition, but only a purchase triggers its purchase
    /// handling.
    /// </summary>
    private void OnAcquiredVowel(bool purchase)
    {
        Board.UpdateVowelItem();
        if (purchase)
        {
            Board.OnVowelPurchased();
        }
    }

    /// <summary>
    /// Only a purchase sends the SuperWild request. Inventory-based acquisition just sets the flag
    /// in the caller.
    /// </summary>
    private void OnAcquiredSuperWild(bool purchase)
    {
        if (purchase)
        {
            wofGameClient.SuperWild(Step);
        }
    }

    /// <summary>
    /// Clears the local flag and refreshes the board. No request is sent from here.
    /// </summary>
    public void ConsumeVowel()
    {
        HasVowelItem = false;
        Board.UpdateVowelItem();
    }
    //----

    protected override void InitGame(int maxPlayers)
    {
        base.InitGame(maxPlayers);

        ClearGameState();

        string path = string.Empty;
        if (IsFast && gameClient.GetRoomPairs())
        {
            path = "turnos";
        }
        else
        {
            if (IsFast) path = "turnos";
            if (gameClient.GetRoomPairs()) path = "parejas";
        }

        SetBackgroundAndPaloma(path);
		
		// Handles the room's current status at once, instead of waiting for the next variable
		// change.
		HandleStatus(wofGameClient.GetRoomWOFStatus());
    }

    /// <summary>
    /// With a path, the remote background is loaded, and the dim overlay fades only when the load
    /// callback runs, whatever its success value. The paloma sprite is loaded from the same folder,
    /// and the metal panel is hidden. With an empty path, the overlay fades immediately.
    /// </summary>
    private void SetBackgroundAndPaloma(string path = "")
    {
        var dim = GetChildSprite("BackgroundWoFDIM");
        var fadeOut = new NodeActionFadeOut(0.5f, new Interpolator.Fade());
        if (!path.Equals(string.Empty))
        {
            var remoteSprite = backgroundSprite.GetOrAddComponent<RemoteSprite>();
            remoteSprite.SetSprite("graphicsResources/mobile/wheeloffortune/background/" + path, success =>
            {
                dim.GetOrAddComponent<Node>().RunAction(fadeOut);
            });

            Board.Paloma.GetOrAddComponent<RemoteSprite>().SetSprite("graphicsResources/mobile/wheeloffortune/paloma/" + path);
            GetChildGameObject("MetalPanel").SetActive(false);
        }
        else
        {
            dim.GetOrAddComponent<Node>().RunAction(fadeOut);
        }
    }

    /// <summary>
    /// HandlePersistentStatus calls StartGame again when gameStarted is false or gameEnded is true,
    /// so those flags must already be updated by the base call here. Inventory is requested last,
    /// after the board has started.
    /// </summary>
    protected override void StartGame()
    {
        base.StartGame();
        HandleMysteryPrize(wofGameClient.GetRoomWOFMisteryPrize());
        HandlePersistentStatus(wofGameClient.GetRoomWOFPersistentStatus());
        HandleRoomStep(wofGameClient.GetRoomStep());
        Board.StartGame();

        RequestInventory();
    }
    
    /// <summary>
    /// The first value creates the model and later values refresh it in place. Each active box then
    /// gets its spin limit and resolve-on-last-spin setting, and the board is updated afterwards.
    /// </summary>
    private void HandlePersistentStatus(RoomVariable var)
    {
        ISFSObject value = var.GetSFSObjectValue();
                
        if (PersistentStatus == null)
        {
            PersistentStatus = new WOFPersistentStatus(value);
        }
        else
        {
            PersistentStatus.Refresh(value);
        }

        if (!gameStarted || gameEnded) StartGame();

        var boxes = playerBoxes.Select(t => t.GetComponent<WOFPlayerBox>()).Where(box => box.IsActive).ToList();
        for (int i = 0; i < boxes.Count; i++)
        {
            boxes[i].DecideMaxTurns(PersistentStatus.ResolveOnLastSpin, PersistentStatus.MaxSpinsPerTurn, PersistentStatus.ResolveOnLastSpin);
        }

        Board.UpdatePersistentStatus(PersistentStatus);
    }

    public bool IsAutoMove()
    {
        return wofGameClient.GetRoomWOFIsAutomoveTurn();
    }

    public bool IsLocalPlayerTurnNoAutoMove()
    {
        return !IsAutoMove() && IsLocalPlayerTurn();
    }

    /// <summary>
    /// Keeps a single loading popup under the key "PopupAutoMove". It is shown while the server
    /// plays the local player's turn automatically and closed otherwise.
    /// </summary>
    private void CheckAutomove()
    {
        if (IsLocalPlayerTurn() && IsAutoMove())
        {
            this.OpenPopupUnique<PopupLoading>(delegate(PopupLoading popup)
            {
                popup.SetText(Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("WOFGame.AutoMoveAdvice"));
            }, null, "PopupAutoMove");
        }
        else
        {
            this.ClosePopup<PopupLoading>("PopupAutoMove");
        }
    }

    protected override void InitialStartGame()
    {
        base.InitialStartGame();
        Board.InitialStartGame();
    }

    public override void OnDuelPopupFinished()
    {
        base.OnDuelPopupFinished();
        WOFSpeaker.SayWelcome(LocalPlayer, CurrentPlayer);
    }

    /// <summary>
    /// A null variable is ignored. The first value only creates the model. Later values that equal
    /// the stored status return early, so player boxes are not re-animated and the turn is not
    /// handled twice.
    /// </summary>
    private void HandleStatus(RoomVariable var)
    {
        if (var == null)
            return;

        var value = var.GetSFSObjectValue();

        if (GameStatus == null)
        {
            GameStatus = new WOFGameStatus(value);
        }
        else
        {
            if (GameStatus.Equals(value))
            {
                return;
            }

            GameStatus.Refresh(value);
            UpdateBoxesWithPlayerStatus(GameStatus.PlayerStatusList);
        }

        // When the players or room variables are not ready, the turn is left to OnUpdate through
        // deferTurn.
        if (CanHandleTurn())
        {
            HandleCurrentTurn();
        }
        else
        {
            deferTurn = true;
        }
    }

    /// <summary>
    /// Retries a deferred turn each frame. HandleCurrentTurn clears the flag, so it runs once per
    /// deferral.
    /// </summary>
    protected override void OnUpdate()
    {
        base.OnUpdate();
        if (deferTurn && CanHandleTurn())
        {
            HandleCurrentTurn();
        }
    }

    /// <summary>
    /// All three must be available, since PerformTurn and the speaker calls use both players and
    /// the room values.
    /// </summary>
    private bool CanHandleTurn()
    {
        return LocalPlayer != null && CurrentPlayer != null && wofGameClient.RoomVariablesOk();
    }

    /// <summary>
    /// Status layout: byte 0 is state plus one, byte 1 is the turn index, byte 4 is the previous
    /// state plus one or 128, and byte 5 is the last action plus one or 128. Bytes 2 and 3 are not
    /// read. Example: {2,1,x,x,6,5} gives Choose, turn 1, previous EndTurn and last action Spin. An
    /// array shorter than 6 keeps the previous decoded values.
    /// </summary>
    private void HandleCurrentTurn()
    {
        deferTurn = false;

        var sta = GameStatus.GetByteArray("st", new byte[0]);
        if (sta.Length >= 6)
        {
            byte st0 = sta[0];
            currentGameState = st0;
            GameState = (State) (st0 - 1);

            currentTurn = sta[1];

            if (!gameStarted || gameEnded) StartGame();

            byte st4 = sta[4];
            PrevGameState = st4 == 128 ? State.None : (State) (st4 - 1);

            byte st5 = sta[5];
            LastAction = st5 == 128 ? Action.None : (Action) (st5 - 1);
        }

        // Leaving Finish for any other state means a new panel has begun, so the per-round state
        // is reset before the board update.
        if (PrevGameState == State.Finish && GameState != State.Finish)
        {
            ClearGameState();
        }

        Board.UpdateStatus(GameStatus);
        PerformTurn();
    }

    /// <summary>
    /// Boxes and statuses are paired by position, and only when their counts match. A mismatch
    /// skips the whole update.
    /// </summary>
    private void UpdateBoxesWithPlayerStatus(List<WOFPlayerStatus> statuses)
    {
        List<WOFPlayerBox> boxes = playerBoxes.Select(t => t.GetComponent<WOFPlayerBox>()).Where(box => box.IsActive).ToList();

        if (boxes.Count == statuses.Count)
        {
            for (int i = 0; i < boxes.Count; i++)
            {
                WOFPlayerStatus playerStatus = statuses[i];
                WOFPlayerBox playerBox = boxes[i];

                if (playerBox != null)
                {
                    StartCoroutine(playerBox.OnPlayerStatus(playerStatus.Points, playerStatus.Wilds, playerStatus.PointsBeforeBankrupt, playerStatus.SuperWild, playerStatus.ConsecutiveSpins));
                }
            }
        }
    }

    private void HandleRoomStep(RoomVariable var)
    {
        if (var != null)
        {
            Step = var.GetIntValue();
        }
    }

    private void HandleMysteryPrize(ISFSObject obj)
    {
        MysteryPrize = new WOFMysteryPrize(obj);
    }

    /// <summary>
    /// Each named room variable goes to its own handler. Other names are left to the base class.
    /// </summary>
    protected override void OnRoomChangedVariable(RoomVariable var, string varName)
    {
        base.OnRoomChangedVariable(var, varName);

        if (varName.Equals("wheelOfFortuneStatus"))
        {
            HandleStatus(var);
        }
        else if (varName.Equals("wheelOfFortunePersistent"))
        {
            HandlePersistentStatus(var);
        }
        else if (varName.Equals("step"))
        {
            HandleRoomStep(var);
        }
        else if (varName.Equals("mysteryPrize"))
        {
            HandleMysteryPrize(var.GetSFSObjectValue());
        }
    }

    protected override void OnLobbyJoin()
    {
        base.OnLobbyJoin();
        TravelToScene("LobbyScene");
    }
	
	/// <summary>
	/// Resets oldTurn to -1 and welcomeMessagePlayed, so the next PerformTurn treats the turn as
	/// new and the first Choose skips the start-turn line.
	/// </summary>
	private void ClearGameState()
	{
		if (MysteryPrize != null)
		{
			MysteryPrize = null;
		}

		StopAllPlayerCounters(false);
		oldTurn = -1;
		welcomeMessagePlayed = false;

		Board.ClearGameState();
	}

    /// <summary>
    /// Routes "w" to round results, "message" to errors, store purchases to OnStoreBuy, and admin
    /// replies to OnReceivedAdmin.
    /// </summary>
    protected override void RegisterServerCommands()
    {
        base.RegisterServerCommands();

        SubscribeToServerEvent("w", OnReceivedW);
        SubscribeToServerEvent("message", OnReceivedMessage);
        SubscribeToServerExtension("store.buy", OnStoreBuy);

        // CONSOLE ADMIN COMMANDS
        SubscribeToServerEvent("wheel.admin", OnReceivedAdmin);
    }

    /// <summary>
    /// The solution arrives as string pieces that are joined in order. In solving mode, a Resolve
    /// state sends the answer at once. A Choose state stores it and asks to TryResolve, so that
    /// OnResolve sends it when the server moves to Resolve. Outside solving mode, the answer is
    /// shown on the board's solution label.
    /// </summary>
    private void OnReceivedAdmin(ServerCommand command)
    {
        var param = (SFSObject) command.SmartFoxEvent.Params["params"];
        if (param.ContainsKey("message") && 
            SmartFoxExt.GetString(param, "message", string.Empty).Equals("solution"))
        {
            string[] solution = SmartFoxExt.GetStringArray(param, "solution", new string[0]);
            if (solution != null && solution.Length > 0)
            {
                StringBuilder solutionBuilder = new StringBuilder();
                foreach (var s in solution)
                {
                    solutionBuilder.Append(s);
                }

                if (cheatIsSolvingPanel)
                {
                    if (IsLocalPlayerTurnNoAutoMove())
                    {
                        if (IsResolving)
                        {
                            wofGameClient.BoardResolve(solutionBuilder.ToString().ToCharArray(), Step);
                        }
                        else if (IsChoose)
                        {
                            cheatSolution = solutionBuilder.ToString();
                            wofGameClient.BoardTryResolve(Step);
                        }
                    }
                    else
                    {
                        cheatIsSolvingPanel = false;
                    }
                }
                else if (Board.LabelSolution)
                {
                    Board.LabelSolution.text = solutionBuilder.ToString();
                    Board.LabelSolution.SetActive(true);
                    ShowMessage(Board.LabelSolution.text, "Cheater!", null, null, true);
                }
            }
        }
    }

    private void OnReceivedMessage(ServerCommand command)
    {
        SFSObject param = (SFSObject) command.SmartFoxEvent.Params["params"];
        ShowErrorMessage(SmartFoxExt.GetInt(param, "id", 0));
    }

    /// <summary>
    /// Always logs the localized text. Admins also get a toast for positive ids, and only ids 4, 6,
    /// 7 and 8 are spoken.
    /// </summary>
    private void ShowErrorMessage(int idError)
    {
        Debug.LogError(string.Format(":WOF: OnReceivedMessage [{0}] => {1}", idError, Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("WOFGame.Error" + idError)));

        if (gameClient.IsPlayerAdmin() && idError > 0)
        {
            ToastManager.FireErrorToast(Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("ToastMessage.Ooops"), Singleton<Locales, SingletonNoFeatures>.GetInstance().Get("WOFGame.Error" + idError));
        }

        switch (idError)
        {
            case 4:
            case 6:
            case 7:
            case 8:
            {
                WOFSpeaker.SayError(idError);
                break;
            }
        }
    }

    /// <summary>
    /// Starts the game when the reply's status flag is false.
    /// </summary>
    private void OnGameStartCancel(ServerCommand command)
    {
        SFSObject param = (SFSObject) command.SmartFoxEvent.Params["params"];
        if (!param.GetBool("status"))
        {
            StartGame();
        }
    }

    /// <summary>
    /// Only a payload containing "ls" starts the game, when needed, and closes the loading popup.
    /// </summary>
    protected override void OnReceivedPlayerStatus(ServerCommand command)
    {
        base.OnReceivedPlayerStatus(command);
        SFSObject param = (SFSObject) command.SmartFoxEvent.Params["params"];

        if (!param.ContainsKey("ls")) return;

        if (!gameStarted || gameEnded) StartGame();

        CloseLoadingGameDataPopup();
    }

    /// <summary>
    /// A missing "finished" value counts as finished. In pairs rooms, entries 1 and 2 are swapped
    /// in both the user list and each round's player results, so [A,B,C,D] becomes [A,C,B,D]. This
    /// indexes four entries.
    /// </summary>
    private void OnReceivedW(ServerCommand command)
    {
        SFSObject args = (SFSObject) command.SmartFoxEvent.Params["params"];

        bool finished = SmartFoxExt.GetBool(args, "finished", true);
        var roundResults = SFSObjectWrapper<WOFRoundResult>.CreateFromArray(args.GetSFSArray("roundResults")).ToArray();
        var usersVars = GetUsableUserVariablesList().ToArray();

        if (gameClient.GetRoomPairs())
        {
            var newUserVars = new UserVariables[usersVars.Length];
            newUserVars[0] = usersVars[0];
            newUserVars[1] = usersVars[2];
            newUserVars[2] = usersVars[1];
            newUserVars[3] = usersVars[3];
            usersVars = newUserVars;

            foreach (var roundResult in roundResults)
            {
                var newResuls = new[] {roundResult.PlayerResults[0], roundResult.PlayerResults[2], roundResult.PlayerResults[1], roundResult.PlayerResults[3]}.ToList();
                roundResult.PlayerResults = newResuls;
            }
        }

        // A final result opens the end-game popup. Otherwise the end-of-round popup shows the
        // countdown to the next round, with the current round equal to the number of results
        // received. Both open after a 3 second delay, and the solution text is read now, before
        // that delay.
        if (finished)
        {
            var finalAnswer = new string(Board.GetSolution());
            var data = new PopupWOFEndgame.TrueEndData
            {
                userVars = usersVars,
                results = roundResults,
                w = args.GetIntArray("w"),
                pl = args.GetLong("pl"),
                cl = args.GetLong("cl"),
                finalAnswer = finalAnswer,
            };
            CoroutineExt.WaitForSecondAndExec(this, 3f, delegate(object[] _)
            {
                OpenPopup<PopupWOFEndgame>("WheelOfFortune/Prefabs/Popups", delegate(PopupWOFEndgame p)
                {
                    p.InitAsTrueEnd(data);
                });
            });
        }
        else
        {
            int timeTilNextRound = args.GetInt("time");

            var finalAnswer = new string(Board.GetSolution());
            var data = new PopupWOFEndgame.EndRoundData
            {
                userVars = usersVars,
                results = roundResults,
                timeTilNextRound = timeTilNextRound,
                currentRound = roundResults.Length,
                maxRounds = wofGameClient.GetRoomRounds(),
                finalAnswer = finalAnswer,
            };
            CoroutineExt.WaitForSecondAndExec(this, 3f, delegate(object[] _)
            {
                OpenPopup<PopupWOFEndgame>("WheelOfFortune/Prefabs/Popups", delegate(PopupWOFEndgame p)
                {
                    p.InitAsEndRound(data);
                });
            });
        }

        // Set right away, so later status or player-status messages go through StartGame again.
        gameEnded = true;
        StopAllPlayerCounters(false);
    }
	
	/// <summary>
	/// Returns false when there is no spin limit. Otherwise the loop returns the out-of-turns flag
	/// of the box at position currentTurn, or false if there are not that many boxes. Boxes here
	/// are filtered by activeInHierarchy, unlike the IsActive filter used elsewhere.
	/// </summary>
	public bool IsPLayerOutOfTurns()
	{
		if (PersistentStatus != null && 
            PersistentStatus.MaxSpinsPerTurn > 0)
		{
            var boxes = playerBoxes.Select(t => t.GetComponent<WOFPlayerBox>()).Where(box => box.gameObject.activeInHierarchy).ToList();
            for (int i = 0; i < boxes.Count; i++)
            {
                if (i == currentTurn)
                {
                    return boxes[i].IsOutOfTurns();
                }
            }
            return false;
		}
		else
		{
			return false;
		}
	}

    /// <summary>
    /// Same lookup as IsPLayerOutOfTurns, reading the box's resolveOnLastSpin flag for the current
    /// turn.
    /// </summary>
    public bool PlayerCanResolve()
    {
        if (PersistentStatus != null &&
            PersistentStatus.MaxSpinsPerTurn > 0)
        {
            var boxes = playerBoxes.Select(t => t.GetComponent<WOFPlayerBox>()).Where(box => box.IsActive).ToList();
            for (int i = 0; i < boxes.Count; i++)
            {
                if (i == currentTurn)
                {
                    return boxes[i].resolveOnLastSpin;
                }
            }
            return false;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Order matters: turn highlights are set first, and the admin dump, automove popup and state
    /// handler follow. oldTurn is updated only after the handler, so WasMyTurn and PreviousPlayer
    /// inside it still refer to the earlier turn.
    /// </summary>
    protected override void PerformTurn()
    {
		var boxes = playerBoxes.Select(t => t.GetComponent<WOFPlayerBox>()).Where(box => box.IsActive).ToList();
		for (int i = 0; i < boxes.Count; i++)
		{
			boxes[i].UpdateTurnFeedback(i == currentTurn, currentTurn);
		}
        
        base.PerformTurn();

        if (gameClient.IsPlayerAdmin())
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("\n\nDetailed State:");
            sb.AppendFormat("\n - {0}: {1}", "IsLocalPlayerTurn", IsLocalPlayerTurn());
            sb.AppendFormat("\n - {0}: {1}", "WasMyTurn", WasMyTurn);
            sb.AppendFormat("\n - {0}: {1}", "IsAutoMove", wofGameClient.GetRoomWOFIsAutomoveTurn());
            sb.AppendFormat("\n - {0}: {1}", "IsFast", IsFast);
            sb.AppendFormat("\n - {0}: {1}", "IsFinished", IsFinished);
            sb.AppendFormat("\n - {0}: {1}", "IsEndTurn", IsEndTurn);
            sb.AppendFormat("\n - {0}: {1}", "IsLoseTurn", IsLoseTurn);
            sb.AppendFormat("\n - {0}: {1}", "IsNew", IsNew);
            sb.AppendFormat("\n - {0}: {1}", "IsChoose", IsChoose);
            sb.AppendFormat("\n - {0}: {1}", "WasSelectCharacter", WasSelectCharacter);
            sb.AppendFormat("\n - {0}: {1}", "IsChooseConsonant", IsChooseConsonant);
            sb.AppendFormat("\n - {0}: {1}", "WasChooseConsonant", WasChooseConsonant);
            sb.AppendFormat("\n - {0}: {1}", "WasChooseVowel", WasSelectVowel);
            sb.AppendFormat("\n - {0}: {1}", "IsSpin", IsSpin);
            sb.AppendFormat("\n - {0}: {1}", "IsChooseWild", IsChooseWild);
            sb.AppendFormat("\n - {0}: {1}", "IsChooseWildSpin", IsChooseWildSpin);
            sb.AppendFormat("\n - {0}: {1}", "IsResolving", IsResolving);
            sb.AppendFormat("\n - {0}: {1}", "IsBadResolve", IsBadResolve);
            sb.AppendFormat("\n - {0}: {1}", "IsGoodResolve", IsGoodResolve);
            sb.AppendFormat("\n - {0}: {1}", "IsWildNo", IsWildNo);
            sb.AppendFormat("\n - {0}: {1}", "IsWildYes", IsWildYes);
            sb.AppendFormat("\n - {0}: {1}", "IsChooseRandom", IsChooseRandom);
            sb.AppendFormat("\n - {0}: {1}", "IsRandomNo", IsRandomNo);
            sb.AppendFormat("\n - {0}: {1}", "IsRandomYes", IsRandomYes);
            sb.AppendFormat("\n - {0}: {1}", "IsWrongLetter", IsWrongLetter);
            sb.AppendFormat("\n - {0}: {1}", "IsFoundLetter", IsCorrectLetter);
            sb.AppendFormat("\n - {0}: {1}", "HasVowelsLeft", HasVowelsLeft);
            sb.AppendFormat("\n   - {0}: {1}", "Used", (GameStatus == null || GameStatus.UsedVowelsPanel == null) ? 0 : GameStatus.UsedVowelsPanel.Length);
            sb.AppendFormat("\n   - {0}: {1}", "Total", (PersistentStatus == null || PersistentStatus.Vowels == null) ? 0 : PersistentStatus.Vowels.Length);
            sb.AppendFormat("\n - {0}: {1}", "HasConsonantsLeft", HasConsonantsLeft);
            sb.AppendFormat("\n   - {0}: {1}", "Used", (GameStatus == null || GameStatus.UsedConsonantsPanel == null) ? 0 : GameStatus.UsedConsonantsPanel.Length);
            sb.AppendFormat("\n   - {0}: {1}", "Total", (PersistentStatus == null || PersistentStatus.Consonants == null) ? 0 : PersistentStatus.Consonants.Length);
            sb.Append("\n\nPlayer Status:");
            sb.AppendFormat("\n - {0}: {1}", "HasWild", HasWild);
            sb.AppendFormat("\n - {0}: {1}", "HasSuperWild", HasSuperWild);
            sb.AppendFormat("\n - {0}: {1}", "HasSuperWildItem", HasSuperWildItem);
            sb.AppendFormat("\n - {0}: {1}", "Wilds", GameStatus.PlayerStatus == null ? "?" : GameStatus.PlayerStatus.Wilds.ToString());
            sb.AppendFormat("\n - {0}: {1}", "SuperWild", GameStatus.PlayerStatus == null ? "?" : GameStatus.PlayerStatus.SuperWild.ToString());
            sb.AppendFormat("\n - {0}: {1}", "Points", GameStatus.PlayerStatus == null ? "?" : GameStatus.PlayerStatus.Points.ToString());
            sb.AppendFormat("\n - {0}: {1}", "PointsBeforeBankrupt", GameStatus.PlayerStatus == null ? "?" : GameStatus.PlayerStatus.PointsBeforeBankrupt.ToString());

            sb.Append("\n\nPlayer List:");
            if (GameStatus.PlayerStatusList.Count > 0)
            {
                foreach (var status in GameStatus.PlayerStatusList)
                {
                    if (status.Id != PlayerPosition)
                    {
                        sb.AppendFormat("\nPlayer {0}:", status.Id);
                        sb.AppendFormat("\n - {0}: {1}", "Wilds", status == null ? "?" : status.Wilds.ToString());
                        sb.AppendFormat("\n - {0}: {1}", "SuperWild", status == null ? "?" : status.SuperWild.ToString());
                        sb.AppendFormat("\n - {0}: {1}", "Points", status == null ? "?" : status.Points.ToString());
                        sb.AppendFormat("\n - {0}: {1}", "PointsBeforeBankrupt", status == null ? "?" : status.PointsBeforeBankrupt.ToString());
                    }
                }
            }
            else
            {
                sb.Append("\n - No players found! That's not good mate!");
            }

            Debug.LogWarning(string.Format(":WOF: State [{0}] PerformTurn => Player: {1} (auto:{2}) | State: {3} => {4} | Action: {5} | Spin: {6} | Last Params: {7}\n{8}",
                Time.time, IsLocalPlayerTurn(), wofGameClient.GetRoomWOFIsAutomoveTurn(), PrevGameState, GameState, LastAction, GameStatus.LastSpin == null ? "?" : GameStatus.LastSpin.Type.ToString(), GameStatus.LastParameters == null ? " Empty" : GameStatus.LastParameters.GetDump(),
                sb));
        }

        CheckAutomove();

        // New has an empty handler, and None has no case.
        switch (GameState)
        {
            case State.New:
                OnNew();
                break;
            case State.Choose:
                OnChoose();
                break;
            case State.ChooseConsonant:
                OnChooseConsonant();
                break;
            case State.ChooseRandom:
                OnChooseRandom();
                break;
            case State.ChooseWild:
                OnChooseWild();
                break;
            case State.EndTurn:
                OnEndTurn();
                break;
            case State.Resolve:
                OnResolve();
                break;
            case State.Finish:
                OnFinish();
                break;
        }

        oldTurn = currentTurn;
    }

    private void OnNew()
    {
    }

    /// <summary>
    /// Restarts the turn counter and drops any pending admin solve. It announces a correct letter
    /// unless the status came from a super wild conversion.
    /// </summary>
    private void OnChoose()
    {
        this.RestartCounter<WOFPlayerBox>();
        cheatIsSolvingPanel = false;
        if (IsCorrectLetter && !SuperWildConverted)
        {
            WOFSpeaker.SayCorrectLetter(GameStatus.LastCharPanel, GameStatus.LastCharResult == null ? 0 : GameStatus.LastCharResult.Frequency);
        }

        if (GameStatus.LastSpin != null)
        {
            // Prize speech is only for a status caused by the local player and not after a vowel.
            // A random prize accepted with Yes is spoken as that prize. Otherwise a letter pick,
            // lose turn or bankrupt speaks the spun prize.
            if (WasMyTurn)
            {
                if (!WasSelectVowel)
                {
                    if (IsRandomYes && GameStatus.LastSpin.Type == WOFPrize.PrizeType.Random && GameStatus.LastSpin.RandomPrize != null)
                    {
                        WOFSpeaker.SayPrize(GameStatus.LastSpin.RandomPrize, true, true, this);
                    }
                    else if (WasSelectCharacter || GameStatus.LastSpin.IsLoseTurn || GameStatus.LastSpin.IsBankrupt)
                    {
                        WOFSpeaker.SayPrize(GameStatus.LastSpin, false, false, this);
                    }
                }
            }
            else
            {
                if (GameStatus.LastSpin.IsBankrupt)
                {
                    WOFSpeaker.SayBankruptOther(PreviousPlayer);
                }
            }
        }

        // When the local player has no spins left, resolving is either offered through the
        // end-turn panel with the play button hidden, or skipped by moving straight to the next
        // turn.
        if (GameHasTurns && IsLocalPlayerTurnNoAutoMove() && IsPLayerOutOfTurns())
		{
            if (PlayerCanResolve())
            {
                WOFSpeaker.SayEndTurn();
                Board.ShowPlayButton(false);
                Board.ShowEndTurnPanel(true);
            }
            else
            {
                Board.PlayNextTurn();
            }
		}

        // The turn start is announced only once the welcome flag is set and the turn index
        // changed. The flag is then set, so the first Choose after a clear stays silent.
        if (welcomeMessagePlayed && oldTurn != currentTurn)
        {
            WOFSpeaker.SayStartTurn(IsLocalPlayerTurnNoAutoMove(), CurrentPlayer);
        }
        welcomeMessagePlayed = true;

        Board.OnChoose(PrevGameState);
    }

    private void OnChooseConsonant()
    {
        Board.OnChooseConsonant(PrevGameState);
    }

    private void OnChooseRandom()
    {
        Board.OnChooseRandom(PrevGameState);
    }

    private void OnChooseWild()
    {
        Board.OnChooseWild(PrevGameState);
    }

    /// <summary>
    /// A random prize accepted with Yes that ends the turn is spoken only for the local player's
    /// own manual turn. A wrong letter is announced for any player.
    /// </summary>
    private void OnEndTurn()
    {
        if (GameStatus.LastSpin != null && IsLocalPlayerTurnNoAutoMove() && IsRandomYes && GameStatus.LastSpin.Type == WOFPrize.PrizeType.Random && GameStatus.LastSpin.RandomPrize != null)
        {
            WOFSpeaker.SayPrize(GameStatus.LastSpin.RandomPrize, true, true, this);
        }

        if (IsWrongLetter)
        {
            WOFSpeaker.SayWrongLetter(GameStatus.LastCharPanel);
        }

        Board.OnEndTurn(PrevGameState);
    }

    /// <summary>
    /// Sends the stored admin solution once the server enters Resolve after the TryResolve request
    /// made in OnReceivedAdmin.
    /// </summary>
    private void OnResolve()
    {
        Board.OnResolve(PrevGameState);
        if (cheatIsSolvingPanel && !string.IsNullOrEmpty(cheatSolution))
        {
            wofGameClient.BoardResolve(cheatSolution.ToCharArray(), Step);
        }
    }

    private void OnFinish()
    {
        Board.OnFinish(PrevGameState);
    }

    /// <summary>
    /// "wof.superStrength" is matched without regard to case, and only when the base class did not
    /// already handle the deletion. Handling it here reports the deletion as consumed.
    /// </summary>
    protected override bool OnReceivedDeleteCurrency(string reason, long amount)
    {
        bool receivedDelete = base.OnReceivedDeleteCurrency(reason, amount);

        if (!receivedDelete && reason.Equals("wof.superStrength", StringComparison.InvariantCultureIgnoreCase))
        {
            OnReceivedSuperForce(amount);
            receivedDelete = true;
        }

        return receivedDelete;
    }
    
    private void OnReceivedSuperForce(long amount)
    {
        Board.PowerBar.OnSuperPowerAquired(true);
    }

    /// <summary>
    /// Shows the tip at the left speaker anchor. An empty or null message shows nothing.
    /// </summary>
    protected override void OnReceivedPalomasTips(long amount)
    {
        string message = GetPalomasMessage();
        if (!string.IsNullOrEmpty(message))
        {
            Board.Paloma.Show(message, VPSpeakerLeft);
        }
    }

    //-----------
    public void CHEAT_SolvePanel()
    {
        // Only admins can use this, and only on their own manual turn. The flag makes the next
        // admin solution reply go to resolving instead of being displayed.
        if (gameClient.IsPlayerAdmin())
        {
            if (IsLocalPlayerTurnNoAutoMove())
            {
                cheatIsSolvingPanel = true;
                wofGameClient.AdminSolution();
            }
            else
            {
                ToastManager.FireErrorToast("Please...", "You can only solve in your turn!");
            }
        }
    }
}
