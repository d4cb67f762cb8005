/*
 * Drives a popup where the player sets up a new game room: player count, optional modes (private,
 * rounds, pairs, fast), a bet chosen on a stepped slider, and friends to invite. The popup can
 * also fetch a share link for the match. OnAwake caches child widgets and wires buttons. The
 * caller's Init then sets which options are offered and the coin minimum, builds the bet slider
 * and friend list, and applies the last used game mode. OnStart shows the offered option panels,
 * asks the server which paid option items the player owns, and restores saved choices. Inventory
 * replies are matched by request id. CreateGame buys any missing items one at a time through
 * store.buy replies before requesting the room.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Sfs2X.Entities.Data;
using TaldaRio;
using TaldaRio.Extensions;
using VelteVio = TaldaRio.PersistentSingleton<PriroVio.VelteVioController, TaldaRio.ShowInHierarchy>;
using Locales = TaldaRio.Singleton<TaldaRio.Locales, TaldaRio.SingletonNoFeatures>;

public class PopupCreateGame : Popup
{
    /// <summary>
    /// Base id stamped on this popup's inventory requests so OnReceivedInventory can tell its own
    /// replies apart. Private uses the base, pairs base + 1 and fast base + 2.
    /// </summary>
    private readonly int inventoryBaseRequestId = (int) (DateTime.UtcNow.Ticks % Int32.MaxValue);
    private Item privateGameItem;
    private Item pairsGameItem;
    private Item fastGameItem;
    /// <summary>
    /// True once the option's item is owned, bought, or free on the server. CreateGame then skips
    /// buying it and GetTotalCost leaves out its price.
    /// </summary>
    private bool hasPrivateGameItem;
    private bool hasPairsGameItem;
    private bool hasFastGameItem;
    /// <summary>
    /// Display order for option panels, matched against node names in SortGameConfigs.
    /// </summary>
    private static readonly string[] gameConfigOrdering = new[] { "ImagePrivateGame", "ImagePairsGame", "ImageRoundsGame", "ImageFastGame" };
    private readonly List<Node> displayedGameOptions = new List<Node>();
    /// <summary>
    /// Availability flags, overwritten by Init. LoadGameConfigs reads them to decide which option
    /// panels to show.
    /// </summary>
    private bool hasPrivate = true;
    private bool hasFast = true;
    private bool hasPairs = true;
    private int currentGameModeIndex;
    private bool hasRounds = false;

    /// <summary>
    /// Upper cap applied to betCoins in DrawBet and in the slider handler.
    /// </summary>
    private const int max = 500000000; // 500M

    /// <summary>
    /// Smallest bet and the unit each slider step is built from. Init replaces this default.
    /// </summary>
    private long minCoins = 6000;
    private int betIncrement = 60;
    private long betCoins;

    /// <summary>
    /// The initial bet aims at this percentage of the player's coins, rounded up to a slider step.
    /// </summary>
    private int defaultSliderPercent = 30;

    private tk2dTextMesh labelBetPrice;

    public GameObject CreateGameFriendWidget;
    readonly List<CreateGameFriendWidget> listFriends = new List<CreateGameFriendWidget>();

    private CheckBox checkBoxPlayers2;
    private CheckBox checkBoxPlayers3;
    private CheckBox checkBoxPlayers4;

    private Node privateGameConfig;
    private Node roundsGameConfig;
    private Node pairsGameConfig;
    private Node fastGameConfig;

    private CheckBox checkBoxPrivateGame;
    private CheckBox checkBoxRoundsGame;
    private CheckBox checkBoxPairsGame;
    private CheckBox checkBoxFastGame;

    private DiscreteSlider sliderBar;
    private Button buttonInviteFriendsFacebook;
    private Button buttonInviteFriendsNative;
    private long roundsGameMinimumBet;
    /// <summary>
    /// Coin value of each slider step, built in DrawBet and searched by the slice helpers.
    /// </summary>
    private float[] sliderSlicesCoins;

    /// <summary>
    /// PlayerPrefs keys written by SaveConfig and read by LoadPrefsConfig. OnStart restores if any
    /// one of them exists.
    /// </summary>
    private const string NUM_PLAYERS_KEY = "creategame.players";
    private const string ROUNDS_KEY = "creategame.rounds";
    private const string PAIRS_KEY = "creategame.pairs";
    private const string FAST_KEY = "creategame.fast";

    /// <summary>
    /// Set once saved prefs are restored, so that inventory replies stop auto-checking the pairs
    /// and fast options.
    /// </summary>
    private bool usingPrefs = false;

    /// <summary>
    /// Index into the client's mode list. The prev/next buttons keep it in range through Utils.Mod.
    /// </summary>
    private GameMode currentGameMode {
        get { return GameClient.Instance.GameModes[currentGameModeIndex]; }
    }

    /// <summary>
    /// PreloadChildren must run before HideGameConfigs, which uses the cached option nodes. All
    /// option panels start hidden until LoadGameConfigs shows the offered ones.
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();

        Button closeButton = GetChildButton("ButtonClose");
        closeButton.OnTouched = (_) => Close();

        Button createGameButton = GetChildButton("ButtonCreate");
        createGameButton.OnTouched = (_) => CreateGame();

        buttonInviteFriendsFacebook = GetChildButton("ButtonInviteFriendsFacebook");
        buttonInviteFriendsFacebook.OnTouched = (_) => OpenPopup<PopupInviteFriends>((p) => p.Init());

        buttonInviteFriendsNative = GetChildButton("ButtonInviteFriendsNative");
        buttonInviteFriendsNative.OnTouched = (_) => GetLinkAndShareIt();

        PreloadChildren();

        HideGameConfigs();

        // Get minimum bet for the rounds game.
        roundsGameMinimumBet = GameController.GetGlobalInt("rounds_game_minimum_bet");

        // Check minimum bet for the rounds game if it's active.
        OnIntroFinished += (self) => {

            // Restored prefs can leave rounds checked without a coin check, so the rounds minimum
            // is enforced again once the intro ends.
            if (checkBoxRoundsGame.IsChecked())
            {
                CheckMinimumBetForRoundsGame();
            }
        };
    }

    /// <summary>
    /// An empty link means the request failed or the reply had no url. The error popup is opened on
    /// the current scene cast to Scene. Otherwise the link goes to the share controller.
    /// </summary>
    void GetLinkAndShareIt()
    {
        GetShareLink((link) => {
            if(String.IsNullOrEmpty(link))
            {
                string message = Locales.Instance.Get("PSLoginError.error5");

                (GameController.GetCurrentScene() as Scene).Map((currentScene) =>
                {
                    currentScene.OpenPopup<PopupError>((popup) => popup.SetText(message));
                });
            }
            else
            {
                VelteVio.Instance.ShareController.ShareUrl(link, "Iniciar partida");
            }
        });
    }

    /// <summary>
    /// Builds host/api/user/match/{game}/{platform}/link with token, bet and player count as the
    /// query. For example, a 12000 bet with pairs checked sends coins=12000 and players=4. Callback
    /// receives an empty string on an HTTP error or when the JSON has no "url" key; otherwise it
    /// receives that value.
    /// </summary>
    void GetShareLink(Action<string> Callback)
    {
        // Get all URL components.
        var url = String.Format("{0}/api/user/match/{1}/{2}/link",
            ProjectSettings.GetGameHost(),
            ProjectSettings.GetGameName(),
            ProjectSettings.GetPlatformLabel()
        );
            
        var queryString = new Dictionary<string, string>();
        queryString.Add("talsavikToken", GameClient.Instance.TalsavikToken);
        queryString.Add("coins", this.betCoins.ToString());
        queryString.Add("players", GetNumPlayers().ToString());

        url = url.BuildURL(queryString);

        HTTPClient.Instance.Get(url, (HTTPClient.ResponseData response) => {

            if (response.HasError) 
            {
                Callback(String.Empty);
                return;
            }

            Hashtable responseData = response.Data.FromJSONString();

            if(!responseData.ContainsKey("url")) {
                Callback(String.Empty);
                return;
            }

            Callback(responseData.GetString("url", String.Empty));
            
        }, 30);
    }

    /// <summary>
    /// Order matters. Option panels and inventory requests come first, then the checkbox handlers
    /// and a first conflict pass. Saved prefs load last, so they override the defaults InitGameMode
    /// chose.
    /// </summary>
    protected override void OnStart()
    {
        base.OnStart();

        LoadGameConfigs();
        InitPlayerButtonsDelegates();

        CurrentScene.CheckFacebookLoginOrError("PopupSystem.FacebookLoginReminder");

        if(PlayerPrefs.HasKey(NUM_PLAYERS_KEY) || 
           PlayerPrefs.HasKey(ROUNDS_KEY) || 
           PlayerPrefs.HasKey(PAIRS_KEY) || 
           PlayerPrefs.HasKey(FAST_KEY))
        {
            LoadPrefsConfig();
        }
    }

    private void PreloadChildren()
    {
        checkBoxPlayers2 = GetChildCheckBox("CheckBoxPlayers2");
        checkBoxPlayers3 = GetChildCheckBox("CheckBoxPlayers3");
        checkBoxPlayers4 = GetChildCheckBox("CheckBoxPlayers4");

        privateGameConfig = GetChildNode("ImagePrivateGame");
        roundsGameConfig = GetChildNode("ImageRoundsGame");
        pairsGameConfig = GetChildNode("ImagePairsGame");
        fastGameConfig = GetChildNode("ImageFastGame");

        checkBoxPrivateGame = privateGameConfig.GetChildCheckBox("CheckBox");
        checkBoxRoundsGame = roundsGameConfig.GetChildCheckBox("CheckBox");
        checkBoxPairsGame = pairsGameConfig.GetChildCheckBox("CheckBox");
        checkBoxFastGame = fastGameConfig.GetChildCheckBox("CheckBox");
    }

    /// <summary>
    /// The three player-count boxes act as a radio group through SetCheckBoxPlayersDelegate.
    /// </summary>
    private void InitPlayerButtonsDelegates()
    {
        SetCheckBoxPlayersDelegate(checkBoxPlayers2);
        SetCheckBoxPlayersDelegate(checkBoxPlayers3);
        SetCheckBoxPlayersDelegate(checkBoxPlayers4);

        checkBoxPairsGame.OnTouched += _ => {

            // Check if 4 players checkbox is unchecked. If so, check it.
            if (!checkBoxPlayers4.IsChecked()) {
                // Calling the delegate directly runs the same handlers as a real touch, so
                // SetNumPlayers selects 4 players and resolves conflicts.
                checkBoxPlayers4.OnTouched(checkBoxPlayers4);
            }

            if (currentGameMode.ForcePairs) {
                // In a mode with ForcePairs, touching the pairs box cannot leave it unchecked.
                checkBoxPairsGame.Check(true);
            }

            CheckAndResolveNumPlayersGameModeConflicts();
        };

        checkBoxPrivateGame.OnTouched += _ => {

            CheckAndResolveNumPlayersGameModeConflicts();
        };

        checkBoxRoundsGame.OnTouched += _ => {

            CheckMinimumBetForRoundsGame();
        };

        // Brings pairs and private in line with the player count InitGameMode has just selected.
        CheckAndResolveNumPlayersGameModeConflicts();
    }

    /// <summary>
    /// Acts only when a positive minimum is configured and rounds is checked. A player holding
    /// fewer coins than the minimum gets rounds unchecked and a popup whose accept button closes it
    /// and requests coin packs. A player with enough coins but a lower bet has the bet raised
    /// instead.
    /// </summary>
    void CheckMinimumBetForRoundsGame()
    {
        if (roundsGameMinimumBet > 0 && checkBoxRoundsGame.IsChecked())
        {
            // Check rounds game minimum bet reference.
            if (GameClient.Instance.Player.UserVariables.Coins < roundsGameMinimumBet)
            {
                // Local user doesn't have enough coins.
                checkBoxRoundsGame.SetChecked(false, true);

                CurrentScene.OpenPopup<PopupGeneric>((popup) => {

                    popup.Init(
                        Locales.Instance.Get("PopupGeneric.RoundsGameNotEnoughCoinsTitle"),
                        Locales.Instance.Get("PopupGeneric.RoundsGameNotEnoughCoinsDesc", Convert.ToString((roundsGameMinimumBet))),
                        1
                    );

                    // Update the popup close action.
                    popup.buttonAccept.OnTouched = (Button button) => {
                        popup.Close();
                        GameClient.Instance.RequestCurrencyPacks(CurrencyType.Coins);
                    };
                });
            }

            else if (betCoins < roundsGameMinimumBet)
            {
                // Set bet value to the minimum to the rounds game.
                SetBetToBeGreaterThan(roundsGameMinimumBet);
            }
        }
    }

    /// <summary>
    /// Moves the slider to the first step worth at least floorValue, and keeps betCoins no lower
    /// than floorValue. With steps 6000/12000/18000 and floor 10000, both slider and bet become
    /// 12000. With floor 20000, the last step (18000) is shown but betCoins is 20000.
    /// </summary>
    private void SetBetToBeGreaterThan(long floorValue) {

        int slice = GetFirstSliceWithMoreCoinsThan(floorValue);

        sliderBar.SetValue(sliderSlicesCoins[slice]);
        betCoins = Math.Max(floorValue, Mathf.FloorToInt(sliderSlicesCoins[slice]));
        labelBetPrice.text = betCoins.ToStringLocale();
    }

    /// <summary>
    /// Linear search for the first step at or above coins. Falls back to the last index when every
    /// step is lower.
    /// </summary>
    private int GetFirstSliceWithMoreCoinsThan(long coins) {

        for (int i = 0; i < sliderSlicesCoins.Length; i++) {

            if (sliderSlicesCoins[i] >= coins) {
                return i;
            }
        }

        return sliderSlicesCoins.Length - 1;
    }

    /// <summary>
    /// Same search, but returns the step's coin value rounded down. Falls back to minCoins rather
    /// than the top step.
    /// </summary>
    private long GetFirstBetWithMoreCoinsThan(long bet) {

        for (int i = 0; i < sliderSlicesCoins.Length; i++) {

            if (sliderSlicesCoins[i] >= bet) {
                return Mathf.FloorToInt(sliderSlicesCoins[i]);
            }
        }

        return minCoins;
    }

    /// <summary>
    /// Clears all three boxes, checks the touched one, then re-resolves the pairs and private
    /// rules.
    /// </summary>
    private void SetNumPlayers(CheckBox checkBox)
    {
        checkBoxPlayers2.Uncheck(true);
        checkBoxPlayers3.Uncheck(true);
        checkBoxPlayers4.Uncheck(true);
        checkBox.Check(true);

        CheckAndResolveNumPlayersGameModeConflicts();
    }

    /// <summary>
    /// Used when restoring prefs. Any stored value other than 3 or 4 selects 2 players. Unlike the
    /// CheckBox overload, this one does not resolve mode conflicts.
    /// </summary>
    private void SetNumPlayers(int amount)
    {
        checkBoxPlayers2.Uncheck(true);
        checkBoxPlayers3.Uncheck(true);
        checkBoxPlayers4.Uncheck(true);

        switch (amount)
        {
            case 2:
                checkBoxPlayers2.Check(true);
                break;

            case 3:
                checkBoxPlayers3.Check(true);
                break;

            case 4:
                checkBoxPlayers4.Check(true);
                break;

            default:
                checkBoxPlayers2.Check(true);
                break;
        }
    }

    private void SetCheckBoxPlayersDelegate(CheckBox checkBoxPlayer)
    {
        checkBoxPlayer.OnTouched += (_) => {
            SetNumPlayers(checkBoxPlayer);
        };
    }

    /// <summary>
    /// labelBetPrice must be fetched before DrawBet writes to it. The bet first defaults to
    /// minCoins and DrawBet then replaces it with a slider step. The mode index comes from the one
    /// saved by the previous CreateGame.
    /// </summary>
    public void Init(bool hasRounds, bool hasPairs, bool hasFast, bool hasPrivate, int minCoins, int defaultGameModeIndex = 0)
    {
        this.hasRounds = hasRounds;
        this.hasPairs = hasPairs;
        this.hasFast = hasFast;
        this.hasPrivate = hasPrivate;

        this.minCoins = minCoins;

        betCoins = this.minCoins;

        labelBetPrice = GetChildLabel("LabelBetPrice");

        DrawBet();
        RefreshSocialUI();

        currentGameModeIndex = GameClient.Instance.LastGameModeId;

        ApplyGameMode();
        InitGameModeConfig();
    }

    /// <summary>
    /// Prev and next cycle through the client's game modes and re-apply each one. With a single
    /// mode, the arrows and mode label are hidden and the create label is moved to the button's
    /// centre.
    /// </summary>
    private void InitGameModeConfig() {

        Button buttonGameModePrev = GetChildButton("ButtonGameModePrev");
        Button buttonGameModeNext = GetChildButton("ButtonGameModeNext");

        buttonGameModePrev.OnTouched = (Button _) => {
            currentGameModeIndex = Utils.Mod(currentGameModeIndex - 1, GameClient.Instance.GameModes.Count);
            ApplyGameMode();
        };

        buttonGameModeNext.OnTouched = (Button _) => {
            currentGameModeIndex = Utils.Mod(currentGameModeIndex + 1, GameClient.Instance.GameModes.Count);
            ApplyGameMode();
        };

        if (GameClient.Instance.GameModes.Count == 1)
        {
            buttonGameModePrev.SetActive(false);
            buttonGameModeNext.SetActive(false);

            tk2dTextMesh buttonLabel = GetChildLabel("ButtonCreate/LabelMode");
            if (buttonLabel)
            {
                buttonLabel.SetActive(false);
            }

            tk2dTextMesh buttonCreateLabel = GetChildLabel("ButtonCreate/LabelCreate");
            if (buttonCreateLabel)
            {
                // Move to the center.
                buttonCreateLabel.transform.localPosition = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Resets the player-count boxes for the new mode, resolves pairs and private against them, and
    /// shows the mode's localised name on the create button. A mode with no locale key hides that
    /// label.
    /// </summary>
    private void ApplyGameMode() {

        InitGameMode();
        CheckAndResolveNumPlayersGameModeConflicts();

        GameMode gameMode = currentGameMode;

        if (gameMode.ForcePairs) {

            // Properly set checkbox values.
            if (checkBoxPlayers4.IsChecked())
            {
                checkBoxPairsGame.Check(true);
            }
        }

        tk2dTextMesh buttonLabel = GetChildLabel("ButtonCreate/LabelMode");

        string localeKey = gameMode.LocaleKey;

        if (localeKey == null)
        {
            buttonLabel.SetActive(false);
        }
        else
        {
            buttonLabel.SetActive(true);
            buttonLabel.text = Locales.Instance.Get(localeKey);
        }
    }

    /// <summary>
    /// Reports whether numPlayers is valid for the current mode and boxes. The count must be in
    /// AllowedNumPlayers. Pairs rules out 2 and 3 players. With ThreePlayersOnlyInPrivate, 3
    /// players also needs private checked.
    /// </summary>
    private bool CheckNumPlayersGameModeConflicts(int numPlayers) {

        GameMode gameMode = currentGameMode;

        bool isPairsGameChecked = checkBoxPairsGame.IsChecked();
        bool isPrivateGameChecked = checkBoxPrivateGame.IsChecked();

        if (!gameMode.AllowedNumPlayers.Contains(numPlayers)) {
            return false;
        }

        switch (numPlayers) {
            case 2:
                if (isPairsGameChecked)
                {
                    return false;
                }
                break;

            case 3:
                if (isPairsGameChecked)
                {
                    return false;
                }

                if (gameMode.ThreePlayersOnlyInPrivate && !isPrivateGameChecked) {
                    return false;
                }

                break;

            case 4:
                break;
        }

        return true;
    }

    /// <summary>
    /// Hides all three count boxes and shows only the mode's allowed counts. The first allowed
    /// count in list order is checked and the rest are unchecked. For example, allowed [4, 2]
    /// checks 4, shows 2 unchecked and hides 3.
    /// </summary>
    private void InitGameMode() {
        
        checkBoxPlayers2.SetActive(false);
        checkBoxPlayers3.SetActive(false);
        checkBoxPlayers4.SetActive(false);

        bool setAnyChecked = false;

        foreach (int numPlayers in currentGameMode.AllowedNumPlayers) {

            switch (numPlayers)
            {
                case 2:
                    checkBoxPlayers2.SetChecked(!setAnyChecked);
                    checkBoxPlayers2.SetActive(true);

                    setAnyChecked = true;
                    break;

                case 4:
                    checkBoxPlayers4.SetChecked(!setAnyChecked);
                    checkBoxPlayers4.SetActive(true);

                    setAnyChecked = true;
                    break;

                case 3:
                    checkBoxPlayers3.SetChecked(!setAnyChecked);
                    checkBoxPlayers3.SetActive(true);

                    setAnyChecked = true;
                    break;
            }
        }
    }

    /// <summary>
    /// FindNumPlayers counts only visible boxes and returns 0 when none is checked, in which case
    /// only the pairs uncheck can apply. With 4 players under ForcePairs, pairs is checked. Any
    /// other count clears pairs. 3 players in a mode with ThreePlayersOnlyInPrivate forces private
    /// on.
    /// </summary>
    private void CheckAndResolveNumPlayersGameModeConflicts()
    {
        int numPlayers = FindNumPlayers();
        if (numPlayers == 4 && currentGameMode.ForcePairs)
        {
            checkBoxPairsGame.Check(true);
        }
        if (numPlayers != 4 && checkBoxPairsGame.IsChecked())
        {
            checkBoxPairsGame.Uncheck(true);
        }

        if (numPlayers == 3 && currentGameMode.ThreePlayersOnlyInPrivate)
        {
            checkBoxPrivateGame.Check(true);
        }
    }

    private void UpdatePanelPlayers()
    {
    }

    /// <summary>
    /// Rounds has no purchasable item here, so its price label and currency sprite are always
    /// hidden.
    /// </summary>
    private void HideGameConfigs()
    {
        // Panel items.
        privateGameConfig.gameObject.SetActive(false);
        roundsGameConfig.gameObject.SetActive(false);
        pairsGameConfig.gameObject.SetActive(false);
        fastGameConfig.gameObject.SetActive(false);

        // Item prices.
        roundsGameConfig.GetChildLabel("LabelPrice").gameObject.SetActive(false);
        roundsGameConfig.GetChildSprite("SpriteCurrency").gameObject.SetActive(false);
    }

    /// <summary>
    /// Each option item is the first one listed under its equipment type, or null. An offered
    /// option's panel is shown. A free option is marked owned and its price hidden. A paid one
    /// triggers an inventory request with its own id offset. Rounds needs neither an item nor a
    /// request.
    /// </summary>
    private void LoadGameConfigs()
    {
        // Get game items references.
        var equipmentTypeToItems = gameClient.ItemsByEquipmentType;
        
        privateGameItem = equipmentTypeToItems.GetOrDefault("lobby.private.game").NullToEmpty().FirstOrDefault();
        pairsGameItem = equipmentTypeToItems.GetOrDefault("lobby.pair.game").NullToEmpty().FirstOrDefault();
        fastGameItem = equipmentTypeToItems.GetOrDefault("lobby.fast.game").NullToEmpty().FirstOrDefault();

        if (hasRounds) {
            AddGameConfig(roundsGameConfig);
        }

        if (hasPrivate) {
            AddGameConfig(privateGameConfig);

            if (gameClient.FreePrivateGame) {

                hasPrivateGameItem = true;

                // Don't show item cost.
                privateGameConfig.GetChildLabel("LabelPrice").gameObject.SetActive(false);
                privateGameConfig.GetChildSprite("SpriteCurrency").gameObject.SetActive(false);
            }
            else {
                RequestInventory(privateGameItem, inventoryBaseRequestId);
            }
        }

        if (hasPairs) {
            AddGameConfig(pairsGameConfig);

            if (gameClient.FreePairsGame) {

                hasPairsGameItem = true;

                // Don't show item cost.
                pairsGameConfig.GetChildLabel("LabelPrice").gameObject.SetActive(false);
                pairsGameConfig.GetChildSprite("SpriteCurrency").gameObject.SetActive(false);
            }
            else {
                RequestInventory(pairsGameItem, inventoryBaseRequestId + 1);
            }
        }

        if (hasFast) {
            AddGameConfig(fastGameConfig);

            if (gameClient.FreeFastGame) {

                hasFastGameItem = true;

                // Don't show item cost.
                fastGameConfig.GetChildLabel("LabelPrice").gameObject.SetActive(false);
                fastGameConfig.GetChildSprite("SpriteCurrency").gameObject.SetActive(false);
            }
            else {
                RequestInventory(fastGameItem, inventoryBaseRequestId + 2);
            }
        }

        SortGameConfigs();
    }

    /// <summary>
    /// Inventory replies arrive through this subscription into OnReceivedInventory.
    /// </summary>
    protected override void RegisterServerCommands()
    {
        base.RegisterServerCommands();

        SubscribeToServerExtension("store.inventory", OnReceivedInventory);
    }

    /// <summary>
    /// Records the node for SortGameConfigs and makes it visible.
    /// </summary>
    private void AddGameConfig(Node configNode) {

        displayedGameOptions.Add(configNode);
        configNode.gameObject.SetActive(true);
    }

    /// <summary>
    /// Sorts the shown panels by their place in gameConfigOrdering, then moves the i-th one onto
    /// the GameConfigVirtualPosition{i} marker. For example, with rounds and fast offered, rounds
    /// takes position 0 and fast position 1. A marker must exist for each shown panel.
    /// </summary>
    private void SortGameConfigs() {

        displayedGameOptions.Sort(
            (n1, n2) => {
                return Array.IndexOf(gameConfigOrdering, n1.name) - Array.IndexOf(gameConfigOrdering, n2.name);
            }
        );

        for (int i = 0; i < displayedGameOptions.Count; i++) {

            Node configNode = displayedGameOptions[i];
            Transform virtualOrder = GetChildTransform("GameConfigVirtualPosition" + i);

            configNode.transform.localPosition = virtualOrder.localPosition;
        }
    }

    /// <summary>
    /// Each reply is routed to the option whose request id it carries. Replies with no id, or with
    /// ids from other requests, are ignored.
    /// </summary>
    private void OnReceivedInventory(ISFSObject obj)
    {
        Inventory inventory = new Inventory(obj);

        if (inventory.RequestId == inventoryBaseRequestId && inventory.RequestId.HasValue) {
            UpdateConfigItem(privateGameConfig, privateGameItem, inventory);
        }
        if (inventory.RequestId == inventoryBaseRequestId + 1 && inventory.RequestId.HasValue) {
            UpdateConfigItem(pairsGameConfig, pairsGameItem, inventory);
        }
        if (inventory.RequestId == inventoryBaseRequestId + 2 && inventory.RequestId.HasValue) {
            UpdateConfigItem(fastGameConfig, fastGameItem, inventory);
        }
    }

    /// <summary>
    /// A missing item sends nothing. The request needs a scope and exactly one equipment type; any
    /// other item is only logged.
    /// </summary>
    private void RequestInventory(Item sample, int requestId) {

        if (sample == null) {
            return;
        }

        ItemScope? scope = sample.Scope;
        string[] equipmentTypes = sample.EquipmentTypes;

        if (scope.HasValue && equipmentTypes.Length == 1) {
            gameClient.RequestInventory(scope.Value, equipmentTypes[0], requestId);
        }
        else {
            PSLog.L(CommonLogCategories.Inventory, true)(PSLog.Format("RequestInventory: Not the item you're looking for: " + sample.GetDump()));
        }
    }

    /// <summary>
    /// The option counts as owned when the inventory holds an item with the same first equipment
    /// type. Owning pairs on a first visit checks pairs and switches to 4 players. Owning fast
    /// checks fast. Conflicts are resolved afterwards. An unowned option shows its coin or credit
    /// price, chosen by a global flag, with a missing price shown as 0. An owned option has its
    /// price hidden.
    /// </summary>
    private void UpdateConfigItem(Node configNode, Item sample, Inventory inventory) {

        var result = inventory.Items.Find(
            item => {
                return sample.EquipmentTypes[0].Equals(item.Item.EquipmentTypes[0]);
            }
        );

        // Hide costs if the item is already purchased.
        if (result != null) {

            if (sample.Equals(privateGameItem)) {
                hasPrivateGameItem = true;
            }
            if (sample.Equals(pairsGameItem)) {
                hasPairsGameItem = true;

                // Resolve conflicts only if it's a new user.
                if (!usingPrefs)
                {
                    checkBoxPairsGame.Check(true);
                    SetNumPlayers(checkBoxPlayers4);
                }
            }
            if (sample.Equals(fastGameItem)) {
                hasFastGameItem = true;

                // Resolve conflicts only if it's a new user.
                if(!usingPrefs)
                {
                    checkBoxFastGame.Check(true);
                }
            }

            CheckAndResolveNumPlayersGameModeConflicts();
        }

        
                tk2dTextMesh labelPrice = configNode.GetChildLabel("LabelPrice");
                tk2dSprite currency = configNode.GetChildSprite("SpriteCurrency");

                if (result == null) {

                    bool preferCredits = GameController.GetGlobalFlag("game.create_game_items_prefer_credits");

                    int coinCost = 0;
                    int creditCost = 0;

                    if (sample.CostCoins.HasValue) {
                        coinCost = sample.CostCoins.Value;
                    }
                    if (sample.CostCredits.HasValue) {
                        creditCost = sample.CostCredits.Value;
                    }

                    labelPrice.text = (!preferCredits ? coinCost : creditCost).ToString();
                    currency.SetSprite(!preferCredits ? "coin" : "credits");
                }
                else {
                    labelPrice.SetActive(false);
                    currency.SetActive(false);
                }
        
    }

    /// <summary>
    /// With no friends, the right panel is hidden and a no-buddies message shown. Otherwise the
    /// panel and invite button are shown, the disconnected panel hidden and the friend widgets
    /// rebuilt.
    /// </summary>
    public void RefreshSocialUI()
    {
        if (gameClient.Player.Friends.Count == 0)
        {
            transform.FindChild("PanelRight").gameObject.SetActive(false);
            GetChildLabel("LabelNoFriends").text = Locales.Instance.Get("PopupCreateGame.noBuddies");
        }
        else
        {
            transform.FindChild("PanelRight").gameObject.SetActive(true);
            buttonInviteFriendsFacebook.gameObject.SetActive(true);
            transform.FindChild("PanelRightDisconnected").gameObject.SetActive(false);
            DrawFriends();
        }
    }

    /// <summary>
    /// Builds up to 100 slider steps whose spacing grows with the player's coins (u), in units of
    /// minCoins (m). Steps 1–20 are k·m. Steps 21–40 rise by 2m from 20m. Steps 41–60 rise by 10m
    /// from 60m. Steps 61–80 rise by 20m from 260m. Steps 81–99 rise by 200m from 660m. Step 100 is
    /// all of u. The step count stops at the last value not above u. For example, m = 6000 and u =
    /// 50000 gives 8 steps (6000…48000), and the 30% target of 15000 rounds up to an 18000 bet.
    /// </summary>
    private void DrawBet()
    {
        long userCoins = gameClient.Player.UserVariables.Coins;

        float defaultSliderPercentCoins = userCoins * defaultSliderPercent / 100.0f;

        long slice = userCoins >= minCoins * 100 
            ? (userCoins >= minCoins * 180 ? 
                (userCoins >= minCoins * 660 ? 
                    (userCoins >= minCoins * 1060 ? 
                        (userCoins >= minCoins * 4460 ? 99 : ((userCoins - minCoins * 660)/(minCoins * 200) + 80) -1)
                        : ((userCoins - minCoins * 260)/(minCoins * 20) + 60) -1)
                    : ((userCoins - minCoins * 60)/(minCoins * 10) + 40) -1)
                : (userCoins - minCoins * 20)/(minCoins * 2) + 20-1)
            : userCoins / minCoins - 1;
            
        // Too few coins for two steps still yields two steps, and the default bet drops to
        // minCoins. For example, u = 10000 and m = 6000 gives steps 6000 and 12000 and a 6000 bet.
        if(slice < 1) {
            slice = 1;
            defaultSliderPercentCoins = minCoins;
        }

        sliderSlicesCoins = new float[(slice+1)];

        int i;
        int sliceI;

        for (i = 0; i <= slice; i++) {
            sliceI = i+1;
            sliderSlicesCoins[i] = userCoins >= minCoins * 100 && sliceI>20 ? userCoins >= minCoins * 180 && sliceI>40 ? userCoins >= minCoins * 660 && sliceI>60 ? userCoins >= minCoins * 1060 && sliceI>80 ? userCoins >= minCoins * 4460 && sliceI>99 ? userCoins : minCoins*660 + (sliceI-80)*(minCoins*200) : minCoins * 260 + (sliceI-60)*(minCoins*20) : minCoins * 60 +(sliceI-40)*(minCoins*10) : minCoins*20 +(sliceI-20)*(minCoins*2) : sliceI*minCoins;
        }
        
        sliderBar = GetChildWidget<DiscreteSlider>("Slider");

        // A target below minCoins uses minCoins; otherwise it snaps up to the first step at or
        // above it.
        long currentValueToSet = defaultSliderPercentCoins < minCoins ? minCoins : GetFirstBetWithMoreCoinsThan((long) defaultSliderPercentCoins);

        betCoins = currentValueToSet;

        sliderBar.Values = sliderSlicesCoins;

        if (betCoins > max) betCoins = max;
        labelBetPrice.text = betCoins.ToStringLocale();
        sliderBar.SetValue(betCoins);

        // A player with no more coins than minCoins is pinned to minCoins and the slider snapped
        // back. Otherwise the bet follows the sanitised value, capped at max. Every change
        // re-checks the rounds minimum.
        sliderBar.OnValueChanged += (float oldValue, float newValue, float sanitizedValue) => {

            if (userCoins > minCoins) {
                betCoins = Mathf.FloorToInt(sanitizedValue);
                if (betCoins > max) {
                    betCoins = max;
                    sliderBar.SetValue(betCoins);
                }
            }
            else {
                betCoins = minCoins;
                sliderBar.SetValue(betCoins);
            }

            labelBetPrice.text = betCoins.ToStringLocale();

            CheckMinimumBetForRoundsGame();
        };
    }

    /// <summary>
    /// Old widgets are destroyed before rebuilding. One widget is placed on each placeholder child
    /// of VirtualListFriends, in friend-list order, so the number shown is the smaller of
    /// placeholders and friends. The label then shows how many friends are offline.
    /// </summary>
    private void DrawFriends() {

        for(int i=0; i < listFriends.Count; i++)
        {
            CreateGameFriendWidget friendWidget = listFriends[i];
            listFriends[i] = null;
            Destroy(friendWidget.gameObject);
        }
        listFriends.Clear();

        int x = 0;

        foreach (Transform childObject in transform.FindChild("PanelRight").FindChild("VirtualListFriends"))
        {
            if(x >= gameClient.Player.Friends.Count)
            {
                break;
            }
            GameObject go = InstantiateObject(CreateGameFriendWidget, childObject.transform);
            go.transform.position = childObject.gameObject.transform.position;
            var fw = go.GetComponent<CreateGameFriendWidget>();
            fw.Init(gameClient.Player.Friends[x], defaultZ);
            listFriends.Add(fw);
            ++x;
        }

        GetChildLabel("LabelDisconnectedFriends").text = Locales.Instance.Get("PopupCreateGame.online", GetNumDisconnectedFriends());
    }

    /// <summary>
    /// Choices are read once inside the loading popup's callback. An option whose item was never
    /// found is sent as off even when its box is checked.
    /// </summary>
    private void CreateGame() {

        Traveler.Instance.ShowLoadingPopup(() => {

            // Set request variables.
            bool privateGame = privateGameItem != null && checkBoxPrivateGame.IsChecked();
            bool roundsGame = checkBoxRoundsGame.IsChecked();
            bool pairsGame = pairsGameItem != null && checkBoxPairsGame.IsChecked();
            bool fastGame = fastGameItem != null && checkBoxFastGame.IsChecked();
            string[] invitees = GetFriendsChecked();
            int numPlayers = GetNumPlayers();

            bool useCredits = GameController.GetGlobalFlag("game.create_game_items_prefer_credits");

            // Set method to be invoked when an item is bought.
            Action step = () => {

                if (privateGame && !hasPrivateGameItem) {
                    gameClient.RequestStoreBuy(privateGameItem, !useCredits ? CurrencyType.Coins : CurrencyType.Credits);
                    return;
                }
                else if (pairsGame && !hasPairsGameItem) {
                    gameClient.RequestStoreBuy(pairsGameItem, !useCredits ? CurrencyType.Coins : CurrencyType.Credits);
                    return;
                }
                else if (fastGame && !hasFastGameItem) {
                    gameClient.RequestStoreBuy(fastGameItem, !useCredits ? CurrencyType.Coins : CurrencyType.Credits);
                    return;
                }
                else {
                    if (GameClient.Instance.GameModes.Count == 1)
                    {
                        gameClient.RequestNewRoom(numPlayers, betCoins, privateGame, roundsGame, pairsGame, fastGame, invitees);
                    }
                    else
                    {
                        gameClient.RequestNewRoom(numPlayers, betCoins, privateGame, roundsGame, pairsGame, fastGame, invitees,
                                                                currentGameMode.Name);
                    }
                }
            };

            // Subscribed before the first step runs, so the reply to the first purchase is
            // handled.
            SubscribeToServerExtension("store.buy", (ISFSObject obj) => {

                int itemId = obj.GetInt("id");

                if (privateGameItem != null && itemId == privateGameItem.Id) {
                    hasPrivateGameItem = true;
                }
                if (pairsGameItem != null && itemId == pairsGameItem.Id) {
                    hasPairsGameItem = true;
                }
                if (fastGameItem != null && itemId == fastGameItem.Id) {
                    hasFastGameItem = true;
                }

                step();
            });

            GameClient.Instance.LastGameModeId = currentGameModeIndex;

            step();

            // A remembered play-now mode is cleared when the player creates a game in a different
            // mode.
            if(PlayerPrefs.HasKey("lobby.playnow.remember") && !currentGameMode.Name.Equals(PlayerPrefs.GetString("lobby.playnow.remember"))) {
                PlayerPrefs.DeleteKey("lobby.playnow.remember");
            }

            SaveConfig();
        });
    }

    /// <summary>
    /// The saved player count comes from GetNumPlayers, so a pairs game is stored as 4.
    /// </summary>
    private void SaveConfig()
    {
        PlayerPrefs.SetInt(NUM_PLAYERS_KEY, GetNumPlayers());
        PlayerPrefs.SetInt(ROUNDS_KEY, (checkBoxRoundsGame.IsChecked()) ? 1 : 0);
        PlayerPrefs.SetInt(PAIRS_KEY, (checkBoxPairsGame.IsChecked()) ? 1 : 0);
        PlayerPrefs.SetInt(FAST_KEY, (checkBoxFastGame.IsChecked()) ? 1 : 0);
    }

    /// <summary>
    /// usingPrefs is set first so inventory replies arriving later keep the restored choices.
    /// Missing keys mean 2 players and each option off. No conflict pass runs here; only the rounds
    /// minimum is re-checked when the intro ends.
    /// </summary>
    private void LoadPrefsConfig()
    {
        usingPrefs = true;
        
        SetNumPlayers((PlayerPrefs.HasKey(NUM_PLAYERS_KEY)) ? PlayerPrefs.GetInt(NUM_PLAYERS_KEY): 2);

        int rounds = (PlayerPrefs.HasKey(ROUNDS_KEY)) ? PlayerPrefs.GetInt(ROUNDS_KEY) : 0;
        int pairs = (PlayerPrefs.HasKey(PAIRS_KEY)) ? PlayerPrefs.GetInt(PAIRS_KEY) : 0;
        int fast = (PlayerPrefs.HasKey(FAST_KEY)) ? PlayerPrefs.GetInt(FAST_KEY) : 0;

        checkBoxRoundsGame.SetChecked(rounds == 1);
        checkBoxPairsGame.SetChecked(pairs == 1);
        checkBoxFastGame.SetChecked(fast == 1);
    }

    /// <summary>
    /// Shows the localised coins error as a simple system message.
    /// </summary>
    private void OpenNotEnoughCoins()
    {
        OpenPopup<PopupSystem>(p => p.Init(Locales.Instance.Get("PopupSystem.ErrorMessage.2"), 
                                           PopupSystem.CustomType.SimpleMessage,
                                           null,
                                           false,
                                           null,
                                           true));
    }
    
    /// <summary>
    /// Pairs always means 4 players. Otherwise the first checked box decides, without checking
    /// visibility, and 2 is the fallback.
    /// </summary>
    private int GetNumPlayers()
    {
        if (checkBoxPairsGame.IsChecked()) {
            return 4;
        }

        if (checkBoxPlayers2.IsChecked()) {
            return 2;
        }
        if (checkBoxPlayers3.IsChecked()) {
            return 3;
        }
        if (checkBoxPlayers4.IsChecked()) {
            return 4;
        }

        return 2;
    }

    /// <summary>
    /// Unlike GetNumPlayers, only visible boxes count, and 0 means none is checked.
    /// </summary>
    private int FindNumPlayers() {
        if (checkBoxPlayers2.IsActive() && checkBoxPlayers2.IsChecked()) {
            return 2;
        }
        if (checkBoxPlayers3.IsActive() && checkBoxPlayers3.IsChecked()) {
            return 3;
        }
        if (checkBoxPlayers4.IsActive() && checkBoxPlayers4.IsChecked()) {
            return 4;
        }

        return 0;
    }

    /// <summary>
    /// The bet plus the coin price of each checked option not yet owned, with a missing price
    /// counted as 0. For example, an 18000 bet with unowned pairs priced 500 gives 18500.
    /// </summary>
    private long GetTotalCost() {

        long totalCost = betCoins;

        if (checkBoxPrivateGame.IsChecked() && !hasPrivateGameItem) {
            totalCost += privateGameItem.CostCoins ?? 0;
        }
        if (checkBoxPairsGame.IsChecked() && !hasPairsGameItem) {
            totalCost += pairsGameItem.CostCoins ?? 0;
        }
        if (checkBoxFastGame.IsChecked() && !hasFastGameItem) {
            totalCost += fastGameItem.CostCoins ?? 0;
        }

        return totalCost;
    }

    /// <summary>
    /// The array is sized by the selected count first, then filled with nicknames in widget order.
    /// </summary>
    private string[] GetFriendsChecked()
    {
        string[] friendsChecked = new string[GetNumFriendsChecked()];

        int i = 0;

        foreach (CreateGameFriendWidget friend in listFriends)
        {
            if(friend.IsSelected())
            {
                friendsChecked[i] = friend.GetNickname();
                ++i;
            }
        }

        return friendsChecked;
    }

    private int GetNumFriendsChecked()
    {
        return listFriends.Count(
            friend => friend.IsSelected()
        );
    }

    /// <summary>
    /// Friends whose Online flag is false, used for the disconnected-friends label.
    /// </summary>
    private int GetNumDisconnectedFriends()
    {
        return gameClient.Player.Friends.Count(
            friend => !friend.Online
        );
    }
}
