/*
 * Holds the client-side copy of one player's profile and currencies, filled from SmartFox data.
 * UpdateUser with an ISFSObject applies a full snapshot and rejects older versions; it then
 * overlays the ben, uc and up user variables through LoadUserVariables. The SFSUser overload
 * applies only the variables named as changed. When the local player's coins or credits rise,
 * OnCurrencyUpdated fires, and while GameClient notifications are off the increases also build up
 * totals that NotifyAccumValues later shows as toasts. IncrementCurrency adjusts balances locally
 * between snapshots, and the TestAB helpers split players into groups by id.
 */
using System;
using System.Collections.Generic;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;

public class UserVariables
{
    /// <summary>
    /// Starts as a guest at the given position, using the same reset that EmptyUser performs.
    /// </summary>
    public UserVariables(int position = 0)
    {
        EmptyUser(position);
    }

    /// <summary>
    /// Position slot; it becomes -1 after a snapshot that has no z entry.
    /// </summary>
    public int Z { get; private set; }
    public long TalsavikId { get; private set; }
    public int  PlayerId    { get; set; }
    public string RealName  { get; private set; }
    public string Country   { get; private set; }
    /// <summary>
    /// Platform, Avatar and the two environment strings come only from the uc variable, and
    /// EmptyUser does not clear them.
    /// </summary>
    public long Platform { get; private set; }
    public byte Environment { get; private set; }
    public long Coins       { get; private set; }
    public long MaxCoins    { get; private set; }
    public int Credits      { get; private set; }
    public long UserPoints  { get; private set; }
    public long Level       { get; private set; }
    public long NextLevelPct { get; private set; }
    public long WeekPoints  { get; private set; }
    public long LevelPointsMax { get; private set; }
    public int AchievementsWon { get; private set; }
    public long AchievementsTotal { get; private set; }
    public int GamesPlayed { get; private set; }
    public int GamesWon { get; private set; }
    public string EconomicLogType { get; private set; }
    public string Avatar { get; private set; }
    public string AuthEnvironment { get; private set; }
    public string ConnectEnvironment { get; private set; }
    public long Version { get; private set; }

    public int StatusPoints { get; private set; }
    public int StatusRangeIndex { get; private set; }
    public int NextStatus { get; private set; }
    public int LoyaltyPoints { get; private set; }
    public int LoyaltyRangeIndex { get; private set; }
    public int NextLoyalty { get; private set; }

    public List<Benefit> Benefits { get; private set; }

    public SFSUser User { get; private set; }

    /// <summary>
    /// Not stored: each read resolves it from GameClient by PlayerId, and it is empty when no
    /// client exists.
    /// </summary>
    public string NickName
    {
        get
        {
            if(GameClient.Instance != null)
            {
                return GameClient.Instance.GetNickname(PlayerId);
            }
            else
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// A guest with id 0 is never the local player, even if the client's own id is also 0.
    /// </summary>
    public bool IsLocalPlayer
    {
        get
        {
            return TalsavikId != 0 && GameClient.Instance != null && GameClient.Instance.GetPlayerTalsavikId() == TalsavikId;
        }
    }

    /// <summary>
    /// Arguments are the currency, the amount of the change and the balance read at the time of the
    /// call.
    /// </summary>
    public System.Action<CurrencyType, long, long> OnCurrencyUpdated;
    public System.Action<UserVariables> OnValuesChanged;
    public System.Action<UserVariables> OnBenefitsChanged;

    /// <summary>
    /// Resets profile fields to guest defaults, with PlayerId -1 and an empty benefit list, and
    /// drops pending toast totals. It fires no events.
    /// </summary>
    public void EmptyUser(int position = 0)
    {
        Z               = position;
        TalsavikId     = 0;
        PlayerId        = -1;
        RealName        = "Guest";
        Country         = string.Empty;
        Environment     = 0;
        Coins           = 0;
        Credits         = 0;
        MaxCoins        = 0;
        UserPoints      = 0;
        Level           = 0;
        NextLevelPct    = 0;
        WeekPoints      = 0;
        LevelPointsMax  = 0;
        AchievementsWon = 0;
        AchievementsTotal = 0;
        GamesPlayed     = 0;
        GamesWon        = 0;
        EconomicLogType = string.Empty;
        Version         = 0;
        NextStatus = StatusRangeIndex = StatusPoints = 0;
        NextLoyalty = LoyaltyRangeIndex = LoyaltyPoints = 0;
        Benefits = new List<Benefit>();

        ClearAccumValues();
    }

    /// <summary>
    /// Replaces the whole list rather than merging it, then fires OnBenefitsChanged. This happens
    /// even when called from LoadUserVariables, which raises no OnValuesChanged.
    /// </summary>
    public void UpdateBenefits(ISFSArray benefits)
    {
        Benefits = SFSObjectWrapper<Benefit>.CreateFromArray(benefits);

        if(OnBenefitsChanged != null)
        {
            OnBenefitsChanged(this);
        }
    }

    /// <summary>
    /// Reads the uc array by fixed positions, so the sender must keep that order.
    /// </summary>
    private void UpdateUserUC(ISFSArray parameters)
    {
        Platform      = parameters.GetLong(0, 0);
        Avatar        = parameters.GetString(1, string.Empty);
        Environment   = parameters.GetByte(2, 0);
        TalsavikId   = parameters.GetLong(3, 0);
        AuthEnvironment = parameters.GetString(4, string.Empty);
        ConnectEnvironment = parameters.GetString(5, string.Empty);
    }

    /// <summary>
    /// Passing the current Level as the default leaves it unchanged when lv is absent; the value is
    /// narrowed to int and then widened back.
    /// </summary>
    private void UpdateUserUP(ISFSObject parameters)
    {
        Level     = parameters.GetInt("lv", (int)Level);
    }

    /// <summary>
    /// Handles only ben, uc and up, matched case-insensitively, and skips other names.
    /// OnValuesChanged fires at most once, after all names are processed, and only if some variable
    /// returned a non-null value.
    /// </summary>
    public void UpdateUser(SFSUser user, List<string> changedVariables)
    {
        bool valuesChanged = false;
        foreach(string variableName in changedVariables)
        {
            UserVariable variable = user.GetVariable(variableName);
            switch(variableName.ToLowerInvariant())
            {
                case "ben":
                    var benArray = variable.GetSFSArrayValue();
                    if(benArray != null)
                    {
                        UpdateBenefits(benArray);
                        valuesChanged = true;
                    }
                    break;

                case "uc":
                    var ucArray = variable.GetSFSArrayValue();
                    if(ucArray != null)
                    {
                        UpdateUserUC(ucArray);
                        valuesChanged = true;
                    }
                    break;

                case "up":
                    var upObject = variable.GetSFSObjectValue();
                    if(upObject != null)
                    {
                        UpdateUserUP(upObject);
                        valuesChanged = true;
                    }
                    break;
            }
        }

        if(valuesChanged && OnValuesChanged != null)
        {
            OnValuesChanged(this);
        }
    }

    /// <summary>
    /// Uses the event's params entry only when it is an SFSObject; otherwise the command is ignored
    /// without logging.
    /// </summary>
    public void UpdateUser(ServerCommand command)
    {
        Sfs2X.Core.BaseEvent evt = command.SmartFoxEvent;

        SFSObject param = evt.Params.Contains("params") ? evt.Params["params"] as SFSObject : null;
        if (param != null)
        {
            UpdateUser(param);
        }
    }

    /// <summary>
    /// Applies a full profile snapshot. A missing version counts as 1 and an equal version is
    /// accepted, so with Version 5 a snapshot of 4 is dropped while 5 or 6 is applied.
    /// </summary>
    public void UpdateUser(ISFSObject parameters)
    {
        long newVersion = parameters.GetLong("version", 1);
        if (newVersion < Version)
        {
            PSLog.L(CommonLogCategories.Core).Invoke(PSLog.Format("UpdateUser ignored due to version mismatch"));
            return;
        }
        // Version is stored before the elt check, so a QUIZ_GAME_BUY snapshot still raises Version
        // while changing nothing else.
        Version = newVersion;

        string elt = parameters.GetString("elt", string.Empty);
        if (!string.Equals(elt, string.Empty) && elt == "QUIZ_GAME_BUY")
        {
            return;
        }

        // Captured before being overwritten; the score post further down compares against these
        // values.
        var previousTalsavikId = TalsavikId;
        var previousWeekPoints = WeekPoints;
        
        var newZ = parameters.GetUtfString("z");
        Z               = newZ == null ? -1 : Convert.ToInt32(newZ);

        long newTalsavikId = parameters.GetLong("id");
        // Computed before the assignment. When the id changes, the balances count as a new profile
        // and raise no coin or credit notification.
        var isNewPlayer = newTalsavikId != TalsavikId;
        TalsavikId     = newTalsavikId;

        PlayerId        = parameters.GetInt("i", -1);

        if ( TalsavikId == 0 )
        {
            // In case the user wasn't loaded on the client yet try to 
            // figure out the Id by local SFS user id.
            TalsavikId = GameClient.Instance.GetTalsavikId( PlayerId );
        }

        RealName        = parameters.GetUtfString("realName");
        Country         = parameters.GetString("co", string.Empty);
        Environment     = parameters.GetByte("dt");

        int newCredits  = parameters.GetInt("cr");
        long newCoins    = parameters.GetLong("cl");
        long newMaxCoins = parameters.GetLong("maxCoins", 0);
        // Notifications need the same local player and a previous balance above zero, so the first
        // load from 0 stays silent; for example, Coins going from 100 to 150 passes 150 and 100
        // on. These checks must run before Coins and Credits are overwritten.
        if (IsLocalPlayer && !isNewPlayer && newCoins != Coins && Coins > 0)
        {
            NotifyCoinsUpdated(newCoins, Coins);
        }
        if (IsLocalPlayer && !isNewPlayer && newCredits != Credits && Credits > 0)
        {
            NotifyCreditsUpdated(newCredits, Credits);
        }
        // Unlike the checks above, this one does not require the same player. It never fires when
        // maxCoins is 0 or absent; going from 900 to 1000 with a maximum of 1000 fires it.
        if (IsLocalPlayer && newCoins != Coins && Coins > 0 && newMaxCoins > 0 && newCoins >= newMaxCoins)
        {
            NotifyLimitCoinsReached();
        }
        Coins           = newCoins;
        MaxCoins        = newMaxCoins;
        Credits         = newCredits;
        MaxCoins        = parameters.GetLong("maxCoins", 0);
        // The p, a and g arrays are read by position, so p needs at least four entries and a and g
        // at least two each.
        UserPoints      = parameters.GetLongArray("p")[0];
        Level           = parameters.GetLongArray("p")[1];
        NextLevelPct    = parameters.GetLongArray("p")[2];
        WeekPoints      = parameters.GetLongArray("p")[3];
        LevelPointsMax  = parameters.GetLong("lpm");
        AchievementsWon = parameters.GetIntArray("a")[0];
        AchievementsTotal = parameters.GetIntArray("a")[1];
        GamesPlayed     = parameters.GetIntArray("g")[0];
        GamesWon        = parameters.GetIntArray("g")[1];
        EconomicLogType = parameters.GetUtfString("elt");

        // A missing array defaults to three zeros; any length other than three leaves the previous
        // values untouched.
        int[] status = parameters.GetIntArray("status", new int[3]);
        if ( status != null && status.Length == 3 )
        {
            StatusPoints = status[0];
            // The incoming rank is one-based and becomes a zero-based index clamped at 0: both 1
            // and 0 give 0, and 3 gives 2.
            StatusRangeIndex = Math.Max( 0, status[1] - 1);
            NextStatus = status[2];
        }

        int[] loyalty = parameters.GetIntArray("loyalty", new int[3]);
        if ( loyalty != null && loyalty.Length == 3 )
        {
            LoyaltyPoints = loyalty[0];
            LoyaltyRangeIndex = Math.Max( 0, loyalty[1] - 1);
            NextLoyalty = loyalty[2];
        }

        // Posts only when week points rise, and not when the previous id was 0, so the first
        // snapshot after a reset posts nothing.
        if (WeekPoints > previousWeekPoints && previousTalsavikId != 0)
        {
            TaldaRio.FacebookSDK.FacebookController.PostScore(WeekPoints);
        }

        User = GameClient.Instance.GetUserById(PlayerId);

        // Runs after the snapshot fields, so uc values such as Environment and TalsavikId replace
        // the ones just read. Any benefit change here fires OnBenefitsChanged before
        // OnValuesChanged.
        LoadUserVariables(User);

        if(OnValuesChanged != null)
        {
            OnValuesChanged(this);
        }
    }

    /// <summary>
    /// Handles variables the same way as the SFSUser overload of UpdateUser, but goes over every
    /// variable and raises no OnValuesChanged; a null user does nothing.
    /// </summary>
    public void LoadUserVariables(SFSUser user)
    {
        if(user != null)
        {
            List<UserVariable> variables = user.GetVariables();
            foreach(UserVariable variable in variables)
            {
                switch(variable.Name.ToLowerInvariant())
                {
                    case "ben":
                        var benArray = variable.GetSFSArrayValue();
                        if(benArray != null)
                        {
                            UpdateBenefits(benArray);
                        }
                        break;

                    case "uc":
                        var ucArray = variable.GetSFSArrayValue();
                        if(ucArray != null)
                        {
                            UpdateUserUC(ucArray);
                        }
                        break;

                    case "up":
                        var upObject = variable.GetSFSObjectValue();
                        if(upObject != null)
                        {
                            UpdateUserUP(upObject);
                        }
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Only increases outside the login scene count. Listeners are told in either case; the amount
    /// is also added to accumCoins while the player's notifications are off, so going from 100 to
    /// 150 adds 50.
    /// </summary>
    private void NotifyCoinsUpdated(long newCoins, long oldCoins)
    {
        bool shouldNotify = (newCoins > oldCoins) &&
            (GameController.Instance != null) &&
            (GameController.Instance.CurrentScene != null) &&
            (GameController.Instance.CurrentScene.IsLogin == false);

        if( shouldNotify)
        {
            long amountReceived = newCoins - oldCoins;
            if (OnCurrencyUpdated != null)
            {
                OnCurrencyUpdated(CurrencyType.Coins, amountReceived, GetCurrencyAmount(CurrencyType.Coins));
            }

            bool areNotificationsDisabled = GameClient.Instance.Player.NotifyVariablesUpdated == false; 
            if (areNotificationsDisabled == true)
            {
                accumCoins += amountReceived;
            }
        }
    }

    // in case the player is not in a gameplay scene
    private long accumCoins = 0;
    /// <summary>
    /// Pending credit total, built up and shown like accumCoins.
    /// </summary>
    private int accumCredits = 0;

    /// <summary>
    /// Shows one toast for all coins gathered while notifications were off, then resets the total.
    /// If notifications are still off, or the total is not positive, the total is kept.
    /// </summary>
    private void NotifyAccumCouns()
    {
        if (GameClient.Instance != null && GameClient.Instance.Player.NotifyVariablesUpdated)
        {
            if (accumCoins > 0)
            {
                ToastManager.FireInfoToast(Locales.Instance.Get("ToastMessage.NewCoins"), Locales.Instance.Get("ToastMessage.NewCoinsMessage", accumCoins));
                accumCoins = 0;
            }
        }
    }

    /// <summary>
    /// Mirrors NotifyCoinsUpdated for credits and adds to accumCredits.
    /// </summary>
    private void NotifyCreditsUpdated(int newCredits, int oldCredits)
    {
        bool shouldNotify = (newCredits > oldCredits) &&
            (GameController.Instance != null) &&
            (GameController.Instance.CurrentScene != null) &&
            (GameController.Instance.CurrentScene.IsLogin == false);

        if (shouldNotify)
        {
            int amountReceived = newCredits - oldCredits;
            if (OnCurrencyUpdated != null)
            {
                OnCurrencyUpdated(CurrencyType.Credits, amountReceived, GetCurrencyAmount(CurrencyType.Credits));
            }

            bool areNotificationsDisabled = GameClient.Instance.Player.NotifyVariablesUpdated == false;
            if (areNotificationsDisabled == true)
            {
                accumCredits += amountReceived;
            }
        }
    }

    private void NotifyCreditsCouns()
    {
        if (GameClient.Instance != null && GameClient.Instance.Player.NotifyVariablesUpdated)
        {
            if (accumCredits > 0)
            {
                ToastManager.FireInfoToast(Locales.Instance.Get("ToastMessage.NewCredits"), Locales.Instance.Get("ToastMessage.NewCreditsMessage", accumCredits));
                accumCredits = 0;
            }
        }
    }

    /// <summary>
    /// Can fire on every snapshot that changes coins while they are at or above the maximum.
    /// </summary>
    private void NotifyLimitCoinsReached()
    {
        CampaignManager.KnockDecisionPoint(CampaignManager.DecisionPoint.MAX_COINS);
    }

    /// <summary>
    /// Shows the coins toast before the credits toast; each total is shown and cleared only while
    /// notifications are enabled.
    /// </summary>
    public void NotifyAccumValues()
    {
        NotifyAccumCouns();
        NotifyCreditsCouns();
    }

    /// <summary>
    /// Replaces the pending total rather than adding to it.
    /// </summary>
    public void SetAccumCoinsVales(long coins)
    {
        accumCoins = coins;
    }

    public void SetAccumCreditsVales(int credits)
    {
        accumCredits = credits;
    }

    public void ClearAccumValues()
    {
        accumCoins = 0;
        accumCredits = 0;
    }

    /// <summary>
    /// Any currency other than Coins reports Credits.
    /// </summary>
    public long GetCurrencyAmount(CurrencyType currency)
    {
        switch(currency)
        {
            case CurrencyType.Coins:
                return Coins;

            default:
                return Credits;
        }
    }

    /// <summary>
    /// The check is inclusive: a balance of 100 covers an amount of 100.
    /// </summary>
    public bool HasEnoughCurrency(CurrencyType currency, long amount)
    {
        long currentBalance = GetCurrencyAmount(currency);
        return currentBalance >= amount;
    }

    /// <summary>
    /// Changes the balance locally and only for the local player; the next snapshot overwrites it.
    /// Negative amounts subtract, credit amounts are cast to int, other currency types change
    /// nothing, and OnValuesChanged fires only after a change.
    /// </summary>
    public void IncrementCurrency(CurrencyType currency, long amount)
    {
        bool updated = false;
        if (IsLocalPlayer)
        {
            switch (currency)
            {
                case CurrencyType.Coins:
                    Coins += amount;
                    updated = true;
                    if (OnCurrencyUpdated != null)
                    {
                        OnCurrencyUpdated(CurrencyType.Coins, amount, GetCurrencyAmount(CurrencyType.Coins));
                    }
                    break;
                case CurrencyType.Credits:
                    Credits = Credits + (int)amount;
                    updated = true;
                    if (OnCurrencyUpdated != null)
                    {
                        OnCurrencyUpdated(CurrencyType.Credits, amount, GetCurrencyAmount(CurrencyType.Credits));
                    }
                    break;
            }
        }

        if (updated && OnValuesChanged != null)
        {
            OnValuesChanged(this);
        }
    }

    /// <summary>
    /// Covers the profile and counters only; platform, environment strings, status, loyalty and
    /// benefits are left out.
    /// </summary>
    public override string ToString()
    {
        return string.Format("Z: {0}, TalsavikId: {1}, PlayerId: {2}, RealName: {3}, Country: {4}, Environment: {5}, Coins: {6}, Credits: {7}, UserPoints: {8}, Level: {9}, NextLevelPct: {10}, WeekPoints: {11}, AchievementsWon: {12}, AchievementsTotal: {13}, GamesPlayed: {14}, GamesWon: {15}, EconomicLogType: {16}",
                             Z , TalsavikId, PlayerId, RealName, Country, Environment, Coins, Credits, UserPoints, Level, NextLevelPct, WeekPoints, AchievementsWon, AchievementsTotal, GamesPlayed, GamesWon, EconomicLogType);
    }

    public bool TestABIsPlayerA() { return ! TestABIsPlayerB(); }
    /// <summary>
    /// Even ids, including guest id 0, are group B; all others are A.
    /// </summary>
    public bool TestABIsPlayerB() { return TalsavikId % 2 == 0; }

    /// <summary>
    /// For example, id 7 gives 7 % 3 = 1, so B. A negative id yields a negative remainder, matches
    /// no case and falls through to A.
    /// </summary>
    public string GetTestABCValue()
    {
        switch ( TalsavikId % 3 )
        {
            case 0:
                return "A";
            case 1:
                return "B";
            case 2:
                return "C";
        }

        return "A";
    }

    /// <summary>
    /// For example, id 10 with N 4 gives 2. N must be nonzero, and a negative id gives a negative
    /// index.
    /// </summary>
    public int GetTestANIndex(int N)
    {
        return (int)(TalsavikId % N);
    }
}
