/*
 * Draws one player's box in a roulette game: name, level, star, wild and super-wild markers, and
 * animated coin, credit and experience counters. UpdateUserVariables seeds the counters and
 * subscribes only the local player's box to the game client's update event. Later changes pass
 * through OnUserVariablesUpdated into PlayerAttribueUpdated, which counts the label up, slides its
 * container in, and hides it again once counting ends. Each container's visibility is tracked by
 * name in hidingMap. DecideMaxTurns builds the turn widgets once, and OnPlayerStatus refreshes
 * them and holds back a bankrupt player's points until the roulette reports it has stopped
 * spinning.
 */
using TaldaRio;
using TaldaRio.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WOFPlayerBox : WidgetSmallPlayerBox
{
    private tk2dSprite spriteWild;
    private tk2dSprite spriteSuperWild;
    private tk2dSprite spriteStar;
    private tk2dTextMesh labelName;
    private tk2dTextMesh labelLevel;

    private Transform virtualStart;
    private Node coinsContainer;
    private LabelAnimatedNumber labelCoins;
    /// <summary>
    /// Stays -1 until UpdateUserVariables seeds it; OnUserVariablesUpdated animates only when the
    /// client's value differs from this cached one.
    /// </summary>
    private long actualCoins = -1;

    private Node creditsContainer;
    private LabelAnimatedNumber labelCredits;
    private long actualCredits = -1;

    private Node experienceContainer;
    private LabelAnimatedNumber labelExperience;
    private long actualExperience = -1;

    public float AnimDuration = 1.0f;
    public float ShowAnimDuration = 0.3f;
    public float HideAnimDuration = 0.125f;
    public float StaleAnimDuration = 0.5f;
    public float AnimPadding = 50f;

    /// <summary>
    /// Lifecycle of a counter container: Active once shown, Stale while waiting after its count
    /// finishes, Hiding once the fade-out starts.
    /// </summary>
    private enum AnimState
    {
        Active,
        Stale,
        Hiding
    }
    /// <summary>
    /// Keyed by container GameObject name, so the Coins, Credits and Experience containers must
    /// keep distinct names.
    /// </summary>
    private Dictionary<String, AnimState> hidingMap = new Dictionary<String, AnimState>();

    private CustomShader ShaderSuperWildLabel;
    public ShaderPreset SuperWildActivePreset;
    public ShaderPreset SuperWildInactivePreset;
    private CustomShader ShaderNumPointsLabel;
    public ShaderPreset NumPointsActivePreset;
    public ShaderPreset NumPointsInactivePreset;

    public GameObject turnWidgetPrefab;
    private List<WOFTurnWidget> turnWidgets;
    private Transform turnWidgetInitialPos;

    private WOFRoulette roulette;
    /// <summary>
    /// Both -1 mean "not set yet"; IsOutOfTurns reports false while either is negative.
    /// </summary>
    private int maxSpins = -1;
    private int consecutiveSpins = -1;
    public bool resolveOnLastSpin { get; private set; }
    private WOFGameScene wofGameScene;
    public bool IsCurrentPlayer { get; private set; }

    public override void Init(GameScene currentGameScene)
    {
        base.Init(currentGameScene);
        InitComponents();
    }

    private void InitComponents()
    {
        spriteWild = GetChildSprite("SpriteWild");
        // Forceful hide: scale zero and deactivate at once, with no animation.
        spriteWild.Map((sprite) => ShowElement(sprite.gameObject, false, true));

        spriteSuperWild = GetChildSprite("SpriteSuperWild")
            .Map((sprite) => ShowElement(sprite.gameObject, false, true));

        labelLevel = GetChildLabel("LabelLevel");

        spriteStar = GetChildSprite("SpriteStar");
        spriteStar.Map((sprite) => ShowElement(sprite.gameObject, false, true));

        labelName = GetChildLabel("LabelName");
        labelName.Map((label) => ShowElement(label.gameObject, false, true));

        // A Node is added if missing so the container can run show and hide actions; each counter
        // starts hidden and appears only when its value changes.
        coinsContainer = GetChildTransform("Coins").GetOrAddComponent<Node>();
        labelCoins = GetChildWidget<LabelAnimatedNumber>("LabelCoins", coinsContainer);
        coinsContainer.SetActive(false);

        creditsContainer = GetChildTransform("Credits").GetOrAddComponent<Node>();
        labelCredits = GetChildWidget<LabelAnimatedNumber>("LabelCredits", creditsContainer);
        creditsContainer.SetActive(false);

        experienceContainer = GetChildTransform("Experience").GetOrAddComponent<Node>();
        labelExperience = GetChildWidget<LabelAnimatedNumber>("LabelExperience", experienceContainer);
        experienceContainer.SetActive(false);
        virtualStart = GetChildTransform("CoinsVirtualStart");

        ShaderSuperWildLabel = GetChildWidget<CustomShader>("LabelSuperWild");
        ShaderSuperWildLabel.Map((shader) => shader.Preset = SuperWildActivePreset);
        ShaderNumPointsLabel = GetChildWidget<CustomShader>("LabelNumPoints");
        ShaderNumPointsLabel.Map((shader) => shader.Preset = NumPointsActivePreset);

        turnWidgetInitialPos = GetChildTransform("TurnVirtualPos");

        roulette = GetWidget<WOFRoulette>("Roulette");
        // Removing before adding keeps one subscription even if InitComponents runs more than
        // once.
        roulette.OnEndedSpinning -= WaitToUpdatePoints;
        roulette.OnEndedSpinning += WaitToUpdatePoints;
        wofGameScene = gameScene as WOFGameScene;
    }

    public override void UpdateUserVariables(UserVariables newUserVariables, Boolean pairs, Int32 order = -1) {
        base.UpdateUserVariables(newUserVariables, pairs, order);
        labelName.Map((label) =>
        {
            ShowElement(label.gameObject, true);
            label.text = UserVars.NickName;
        });

        labelLevel.Map((label) => {
            label.text = UserVars.Level + "";
        });

        spriteStar.Map((sprite) => ShowElement(sprite.gameObject, true));

        // Cached values are refreshed here, so a later update event animates only genuine changes.
        actualCoins = newUserVariables.Coins;
        labelCoins.ForceValue(actualCoins);
        actualCredits = newUserVariables.Credits;
        labelCredits.ForceValue(actualCredits);
        actualExperience = newUserVariables.UserPoints;
        labelExperience.ForceValue(actualExperience);

        // Removed first so repeated calls never stack handlers; remote players' boxes keep the
        // forced values and never animate.
        GameClient.Instance.Player.OnUserVariablesUpdated -= OnUserVariablesUpdated;
        if (newUserVariables.IsLocalPlayer)
        {
            GameClient.Instance.Player.OnUserVariablesUpdated += OnUserVariablesUpdated;
        }
    }

    private void OnUserVariablesUpdated(Boolean animate)
    {
        if (GameClient.Instance.Player.UserVariables.Coins != actualCoins)
        {
            actualCoins = GameClient.Instance.Player.UserVariables.Coins;
            PlayerAttribueUpdated(coinsContainer, labelCoins, actualCoins);
        }
        if (GameClient.Instance.Player.UserVariables.Credits != actualCredits)
        {
            actualCredits = GameClient.Instance.Player.UserVariables.Credits;
            PlayerAttribueUpdated(creditsContainer, labelCredits, actualCredits);
        }
        if (GameClient.Instance.Player.UserVariables.UserPoints != actualExperience)
        {
            actualExperience = GameClient.Instance.Player.UserVariables.UserPoints;
            PlayerAttribueUpdated(experienceContainer, labelExperience, actualExperience);
        }
    }

    protected override void OnDie()
    {
        if (GameClient.Instance != null)
        {
            GameClient.Instance.Player.OnUserVariablesUpdated -= OnUserVariablesUpdated;
        }
        base.OnDie();
    }

    /// <summary>
    /// Counts containers not in Hiding, minus one, floored at zero. The caller has already marked
    /// its own container Active, so the minus one excludes it. Example: Coins Active, Credits
    /// Stale, Experience Hiding gives 2, which returns 1.
    /// </summary>
    private int GetShowingAttribs()
    {
        var number = 0;
        foreach (KeyValuePair<string, AnimState> pair in hidingMap)
        {
            if (pair.Value != AnimState.Hiding)
            {
                number++;
            }
        }

        return Math.Max(0, number - 1);
    }

    private void PlayerAttribueUpdated(Node container, LabelAnimatedNumber label, long value)
    {
        // Skipped while the duel popup is open; the cached value is already updated, so this
        // change is not replayed later.
        if (GameController.Instance.CurrentScene.IsPopupOpen<PopupGameDuel>())
        {
            return;
        }
        if (container != null && label != null)
        {
            label.Duration = AnimDuration;
            // These callbacks replace any set by an earlier update, so only the latest container
            // hide and grid refresh apply.
            label.OnNextValueFinished = () => PlayHideCoins(container);
            label.OnValueUpdated = () => RefreshGid(container);
            label.SetNextValue(value);
            // A hidden or fading container is shown again. A Stale one only has its pending hide
            // cancelled, and the new count's finish callback schedules the hide again.
            if (!container.IsActive() || (hidingMap.ContainsKey(container.name) && hidingMap[container.name] == AnimState.Hiding))
            {
                PlayShowCoins(container);
            }
            else if (label.enabled && hidingMap.ContainsKey(container.name) && hidingMap[container.name] == AnimState.Stale)
            {
                container.StopAllActions();
            }
        }
    }

    private void PlayShowCoins(Node container)
    {
        hidingMap[container.name] = AnimState.Active;
        container.SetActive(true);
        container.StopAllActions();
        // The target is virtualStart shifted vertically away from the box, one AnimPadding per
        // other visible counter. Example: virtualStart above the box with two others showing gives
        // 2 × 50 = 100 units up.
        var showAna = new NodeActionParallel(
            new NodeActionFadeIn(ShowAnimDuration),
            new NodeActionMoveTo(ShowAnimDuration, virtualStart.position + new Vector3(0f, Math.Sign(virtualStart.position.y - transform.position.y) * GetShowingAttribs() * AnimPadding, 0f), true, new Interpolator.BounceOut()));
        container.RunAction(showAna);
        // Counter containers are re-whitened on every show and hide.
        UpdatTurnColor();
    }

    private void PlayHideCoins(Node container)
    {
        hidingMap[container.name] = AnimState.Stale;
        container.StopAllActions();
        // Waits StaleAnimDuration, marks the container Hiding, then fades and moves it in
        // parallel; the container is deactivated only when the whole sequence ends.
        var hideAna = new NodeActionSequence(new NodeActionDelay(StaleAnimDuration).OnFinish((a) => hidingMap[container.name] = AnimState.Hiding),
            new NodeActionParallel(new NodeActionFadeOut(HideAnimDuration), new NodeActionMoveTo(HideAnimDuration, Vector2.zero)));
        container.RunAction(hideAna.OnFinish((a) => container.SetActive(false)));
        UpdatTurnColor();
    }

    private void RefreshGid(Node container)
    {
        // Lays out the container's GridLayout again each time the label reports a new value,
        // adding the component on first use.
        var grid = container.GetOrAddComponent<GridLayout>();
        grid.Layout();
    }

    protected override void InitAvatar(long talsavikId)
    {
        avatar.Map((a) => ShowElement(a.gameObject, true));
        // The avatar is drawn one sorting order below the box.
        avatar.Map((a) => a.InitImage(talsavikId, 0.72f, 1, 0, Vector3.zero, avatar.GetComponent<Renderer>().sortingLayerName, OrderInLayer - 1));
        labelTimer.Map((label) => ShowElement(label.gameObject, false, true));
    }

    public void UpdateTurnFeedback(bool show, byte currentTurn)
    {
        // The current player's box grows to 1.1 scale, others return to 1.0; stopping actions
        // first keeps a new scale from fighting an old one.
        IsCurrentPlayer = show;
        UpdatTurnColor();
        var scale = show ? 1.1f : 1.0f;
        NodeActionScaleTo scaleAction = new NodeActionScaleTo(0.4f, scale)
        {
            Interpolator = new Interpolator.ElasticOut(2f)
        };
        StopAllActions();
        RunAction(scaleAction);
    }

    private void UpdatTurnColor()
    {
        // Non-current players are dimmed to grey. The counter containers are set to white
        // afterwards, so they end white whatever the box colour did to them.
        var color = IsCurrentPlayer ? Color.white : new Color(0.4f, 0.4f, 0.4f);
        SetColor(color);
        coinsContainer.SetColor(Color.white);
        creditsContainer.SetColor(Color.white);
        experienceContainer.SetColor(Color.white);
        ShaderSuperWildLabel.Map((shader) => shader.SetPreset(IsCurrentPlayer ? SuperWildActivePreset : SuperWildInactivePreset));
        ShaderNumPointsLabel.Map((shader) => shader.SetPreset(IsCurrentPlayer ? NumPointsActivePreset : NumPointsInactivePreset));
    }

    /// <summary>
    /// Returns null when the widget is already in the wanted state or on a forceful change;
    /// otherwise returns the running scale action. A non-forceful hide only scales to zero and
    /// leaves the object active.
    /// </summary>
    static NodeAction ShowElement(GameObject widget, bool show, bool forceful = false)
    {
        if (widget.IsActive() == show)
        {
            return null;
        }

        var node = widget.GetOrAddComponent<Node>();
        if (forceful)
        {
            node.transform.localScale = !show ? Vector3.zero : Vector3.one;
            node.SetActive(show);
            return null;
        }

        if (show)
        {
            // Showing starts from zero scale so the elastic grow is visible.
            node.transform.localScale = Vector3.zero;
            node.SetActive(true);
        }
        var finalScale = show ? 1 : 0;
        NodeActionScaleTo scaleAction = new NodeActionScaleTo(0.4f, finalScale)
        {
            Interpolator = new Interpolator.ElasticOut(2f)
        };
        node.StopAllActions();
        node.RunAction(scaleAction);
        return scaleAction;
    }

    public override void StartCountdown(Boolean showLabel = false)
    {
        base.StartCountdown(showLabel);
        labelTimer.Map((label) => ShowElement(label.gameObject, true));
    }

    public override void ClearGameState()
    {
        base.ClearGameState();
        avatar.Map((a) => ShowElement(a.gameObject, false));
        labelName.Map((label) => ShowElement(label.gameObject, false));
        spriteWild.Map((sprite) => ShowElement(sprite.gameObject, false));
        spriteSuperWild.Map((sprite) => ShowElement(sprite.gameObject, false));
        SetColor(Color.white);
    }

    public void DecideMaxTurns(Boolean hasMaxTurns, Int32 maxSpinsPerTurn, Boolean resolveOnLastSpin)
    {
        maxSpins = maxSpinsPerTurn;
        this.resolveOnLastSpin = resolveOnLastSpin;
        // Widgets are built only on the first call with a positive count; later calls keep the
        // existing list. Each is placed 35 units below the previous one.
        if (maxSpins > 0 && turnWidgets == null)
        {
            turnWidgets = new List<WOFTurnWidget>();
            for (int i = 0; i < maxSpins; i++)
            {
                var turnObj = InstantiateObject(turnWidgetPrefab, turnWidgetInitialPos, new Vector3(0, i * -35, 0));
                turnWidgets.Add(turnObj.GetComponent<WOFTurnWidget>());
            }
        }
    }

    private void ConsumeTurn(int amount)
    {
        // Only the current player's widgets change; the first amount widgets are marked used.
        if (IsCurrentPlayer && maxSpins > 0)
        {
            for (var i = 0; i < amount; i++)
            {
                var turnWidget = turnWidgets[i];
                turnWidget.ConsumeTurn();
            }
        }
    }

    private void RestoreTurns()
    {
        for (int i = 0; i < turnWidgets.Count; i++)
        {
            WOFTurnWidget turnWidget = turnWidgets[i];
            turnWidget.RestoreTurn();
        }
    }

    /// <summary>
    /// Example: maxSpins 3 with consecutiveSpins 3 returns true; 2 returns false.
    /// </summary>
    public Boolean IsOutOfTurns()
    {
        if (consecutiveSpins < 0 || maxSpins < 0)
        {
            return false;
        }
        return consecutiveSpins >= maxSpins;
    }

    /// <summary>
    /// Set by OnPlayerStatus and cleared by the roulette's OnEndedSpinning callback.
    /// </summary>
    private bool waitToUpdate;

    private void WaitToUpdatePoints()
    {
        waitToUpdate = false;
    }

    /// <summary>
    /// A coroutine; its points label changes only when it is iterated to the end.
    /// </summary>
    public IEnumerator OnPlayerStatus(Int32 points, Int32 wilds, Int32 pointsBeforeBankrupt, Boolean superWild, Int32 consecutiveSpins)
    {
        this.consecutiveSpins = consecutiveSpins;
        if (wofGameScene.GameHasTurns)
        {
            // Restoring all and then consuming consecutiveSpins makes the widgets show the
            // absolute count, not a running change.
            RestoreTurns();
            ConsumeTurn(consecutiveSpins);
        }
        // The plain wild marker shows only without super wild, so at most one of the two is
        // visible.
        spriteWild.Map((sprite) => ShowElement(sprite.gameObject, wilds > 0 && !superWild, true));
        spriteSuperWild.Map((sprite) => ShowElement(sprite.gameObject, superWild, true));

        // Example: 500 points before and 0 now counts as bankrupt, so the label waits, polling
        // every 0.1 s, until the spin ends.
        if (pointsBeforeBankrupt > 0 && points <= 0)
        {
            //the player was bankrupted do not update the points yet, wait for the wheel to spin
            waitToUpdate = true;
            while (waitToUpdate)
            {
                yield return new WaitForSeconds(0.1f);
            }
        }

        labelPoints.Map((label) => label.GetComponent<LabelAnimatedNumber>().SetNextValue(points));
    }
}
