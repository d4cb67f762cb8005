/*
 * Shows the results popup for the wheel game, either at the true end of a game or between rounds,
 * with one podium per player. InitAsTrueEnd or InitAsEndRound first sets the mode.
 * InitLayoutCommon then builds both the 2-player and 4-player layouts, keeps the one matching the
 * player count and shows the matching mode root. BuildPodiumsData sums each player's points over
 * all round results and decides the winners, and each Podium then renders its entry. In round
 * mode, OnUpdate counts down to the next round and closes the popup when the time runs out.
 */
using System;
using System.Linq;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;
using static TaldaRio.Interpolator;

public class PopupWOFEndgame : PopupEndGameBase
{
  /// <summary>
  /// Binds one player's podium node under a layout and fills its labels, avatar and winner effects
  /// from a PodiumData.
  /// </summary>
  private class Podium
  {
    private static readonly Color WinnerPodiumColor = new Color(1f, 0.85f, 0f, 1f);
    private static readonly Color LooserPodiumColor = new Color(0.75f, 0.75f, 0.75f, 1f);
    public readonly Transform pTransf;
    private readonly Transform coins;
    private readonly Transform pointsExp;
    private readonly tk2dTextMesh labelName;
    private readonly tk2dTextMesh labelLevel;
    private readonly tk2dTextMesh labelPoints;
    private readonly tk2dTextMesh labelExpQuantity;
    private readonly tk2dTextMesh labelCoins;
    private readonly Avatar avatar;
    private readonly GameObject particleEmitter;

    public Podium(GameObject parent, string name)
    {
      pTransf = parent.GetOrAddComponent<Node>().GetChildTransform(name);
      var node = pTransf.GetOrAddComponent<Node>();
      coins = node.GetChildTransform("Coins");
      pointsExp = node.GetChildTransform("PointsExp");
      labelName = node.GetChildLabel("LabelName");
      labelLevel = node.GetChildLabel("LabelLevel");
      labelPoints = node.GetChildLabel("LabelPoints");
      labelCoins = node.GetChildLabel("LabelCoins");
      labelExpQuantity = node.GetChildLabel("LabelPointsQuantity");
      avatar = node.GetChildAvatar("Avatar");
      particleEmitter = node.GetChildGameObject("ParticleEmiter");

      // MATCH SORTING POINTS OF THE AVATAR WITH THE BORDER PARTICLES
      particleEmitter.gameObject.SetSortingLayer(avatar.GetSortingLayer());
      // The particles sit three below the avatar, and two below the avatar image set in InitInfo,
      // so the border particles render beneath both in the same sorting layer.
      particleEmitter.gameObject.SetSortingOrder(avatar.GetSortingOrder() - 3);
    }

    public void InitInfo(PodiumData data, bool isRounds, long cl = -1, long pl = -1)
    {
      pTransf.SetActive(true);
      labelName.text = data.UserVars.NickName;
      labelLevel.text = data.UserVars.Level.ToStringLocale();
      labelPoints.text = data.totalPoints.ToStringLocale();

      coins.SetActive(data.Winner);
      particleEmitter.SetActive(data.Winner);
      avatar.SetBorderSprite(data.Winner ? "winner-frame" : "player-box-border");
      pTransf.GetComponent<tk2dSprite>().color = data.Winner ? WinnerPodiumColor : LooserPodiumColor;
      avatar.Map(a => a.InitImage(data.UserVars.TalsavikId, 0.72f, 1f, 0f, Vector3.zero,
        avatar.GetComponent<Renderer>().sortingLayerName, avatar.GetSortingOrder() - 1));

      // Coins show only for a winner outside round mode, and the points/experience block is hidden
      // in round mode; cl and pl default to -1 when no values are passed.
      coins.SetActive(!isRounds && data.Winner);
      pointsExp.SetActive(!isRounds);
      labelExpQuantity.text = GetPoints(data.Winner, pl, data.bet, data.numPlayers).ToString();
      labelCoins.text = cl.ToStringLocale();
    }

    public struct PodiumData
    {
      public UserVariables UserVars;
      public bool Winner;
      public int totalPoints;
      public long bet;
      public int numPlayers;
    }

    /// <summary>
    /// Returns one entry per player in the last round, with userVars indexed in parallel to the
    /// results. When w is given, it lists the winning player indices and overrides the last round's
    /// Winner flags.
    /// </summary>
    public static PodiumData[] BuildPodiumsData(UserVariables[] userVars, WOFRoundResult[] results, long bet, int numPlayers, int[] w = null, bool isPairs = false)
    {
      var podiumsData = new PodiumData[results.Last().PlayerResults.Count];
      var totalPointsPerPlayer = new int[podiumsData.Length];
      for (var i = 0; i < totalPointsPerPlayer.Length; i++)
      {
        totalPointsPerPlayer[i] = 0;
      }
      for (var i = 0; i < podiumsData.Length; i++)
      {
        foreach (var r in results)
        {
          // In a rounds game, a round the player lost adds nothing: rounds worth 10 (won) and 5
          // (lost) total 10, otherwise 15.
          totalPointsPerPlayer[i] += !r.PlayerResults[i].Winner && PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.IsRoundsGame() ? 0 : r.PlayerResults[i].Points;
        }

        podiumsData[i] = new PodiumData
        {
          totalPoints = totalPointsPerPlayer[i],
          bet = bet,
          numPlayers = numPlayers,
          UserVars = userVars[i],
          Winner = w == null ? results.Last().PlayerResults[i].Winner : w.Contains(i)
        };
      }

      // In pairs mode, winners are reset per team: if index 0 or 2 is listed in w, podiums 0 and 1
      // win and 2 and 3 lose; if 1 or 3 is listed instead, the reverse. This expects four podium
      // entries.
      if (isPairs)
      {
        if (w.Contains(0) || w.Contains(2))
        {
          podiumsData[0].Winner = true;
          podiumsData[1].Winner = true;
          podiumsData[2].Winner = false;
          podiumsData[3].Winner = false;
        }
        else if (w.Contains(1) || w.Contains(3))
        {
          podiumsData[0].Winner = false;
          podiumsData[1].Winner = false;
          podiumsData[2].Winner = true;
          podiumsData[3].Winner = true;
        }
      }
      return podiumsData;
    }
  }

  /// <summary>
  /// Finds a LayoutNP root (2 for up to two players, otherwise 4) and creates its podiums hidden; a
  /// podium becomes visible only when InitInfo runs on it.
  /// </summary>
  private abstract class Layout
  {
    protected readonly Podium[] podiums;

    protected Layout(Node parent, int numPlayers)
    {
      var lay = numPlayers <= 2 ? 2 : 4;
      LTransform = parent.GetChildTransform("Layout" + lay + "P");
      podiums = new Podium[numPlayers];
      for (var j = 0; j < podiums.Length; j++)
      {
        podiums[j] = new Podium(LTransform.gameObject, "Podium" + j);
        podiums[j].pTransf.SetActive(false);
      }
      var isPairs = PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.GetRoomPairs();
      LTransform.GetOrAddComponent<Node>().GetChildTransform("TeamLabels").Map(t => t.SetActive(isPairs));
    }

    public Transform LTransform { get; private set; }
  }

  private class TrueEndLayout : Layout
  {
    private readonly tk2dTextMesh answer;
    private readonly Transform gridAnswer;

    public TrueEndLayout(Node parent, int numPlayers) : base(parent, numPlayers)
    {
      answer = parent.GetChildLabel("LabelAnswer");
      gridAnswer = parent.GetChildTransform("GridAnswer");
    }

    public void InitPodiumsInfo(TrueEndData data, long bet, bool showContinueButton, bool isPairs)
    {
      var playerCount = data.results.Last().PlayerResults.Count;
      var podiumsData = Podium.BuildPodiumsData(data.userVars, data.results, bet, playerCount, data.w, isPairs);
      answer.text = data.finalAnswer;
      // The answer grid shows only when there is no continue button and there are at least four
      // players.
      gridAnswer.gameObject.SetActive(!showContinueButton && playerCount >= 4);
      for (var i = 0; i < playerCount; i++)
      {
        podiums[i].InitInfo(podiumsData[i], false, data.cl, data.pl);
      }
    }
  }

  /// <summary>
  /// w holds indices into userVars of the winning players; cl fills each podium's coin label and pl
  /// feeds the experience amount.
  /// </summary>
  public struct TrueEndData
  {
    public UserVariables[] userVars;
    public WOFRoundResult[] results;
    public int[] w;
    public long cl;
    public long pl;
    public string finalAnswer;
  }

  private class EndRoundLayout : Layout
  {
    private tk2dTextMesh labelRoundsCount;

    public EndRoundLayout(Node parent, int numPlayers) : base(parent, numPlayers)
    {
      labelRoundsCount = parent.GetChildLabel("LabelRoundsCount");
    }

    public void InitPodiumsInfo(EndRoundData data, long bet)
    {
      var playerCount = data.results.Last().PlayerResults.Count;
      var podiumsData = Podium.BuildPodiumsData(data.userVars, data.results, bet, playerCount);
      labelRoundsCount.text = data.currentRound + "/" + data.maxRounds;
      for (var i = 0; i < playerCount; i++)
      {
        // Round mode passes no cl or pl, so they stay -1, and the coin and experience blocks are
        // hidden.
        podiums[i].InitInfo(podiumsData[i], true);
      }
    }
  }

  /// <summary>
  /// timeTilNextRound is in milliseconds; InitAsEndRound divides it by 1000 for the countdown, so
  /// 15000 gives 15 seconds.
  /// </summary>
  public struct EndRoundData
  {
    public UserVariables[] userVars;
    public WOFRoundResult[] results;
    public int timeTilNextRound;
    public int currentRound;
    public int maxRounds;
    public string finalAnswer;
  }

  private Layout activeLayout, inactiveLayout;
  private GameObject endRoundsGo;
  private GameObject trueFinalGo;
  protected tk2dTextMesh finalAnswer;
  private Node speaker;
  private bool isRoundsGame;
  private bool showContinue;
  private int numPlayers;

  /// <summary>
  /// A value of zero or below means no countdown; only InitAsEndRound sets a positive value.
  /// </summary>
  private float remainingTime = -1;

  protected override void OnUpdate()
  {
    base.OnUpdate();

    if (remainingTime <= 0 || !isRoundsGame) { return; }
    remainingTime -= Time.deltaTime;
    // Shows whole seconds padded to two digits, so 7.6 seconds remaining reads " 07".
    GetChildLabel("LabelTimeLeft").text = " " + ((int)remainingTime).ToString("D2");
    // The popup closes on the frame the counter crosses zero, and the early return keeps it idle
    // afterwards.
    if (remainingTime <= 0) { Close(); }
  }

  public override void PreInit()
  {
    base.PreInit();
    GetComponent<ShineSpawner>().baseOrderInLayer = defaultZ;
  }

  public void InitAsTrueEnd(TrueEndData trueEndData)
  {
    isRoundsGame = false;
    // The play-again button is offered only outside pairs, fast and private rooms; CustomInit
    // reads this flag to show ButtonPlay.
    showContinue = !gameClient.GetRoomPairs() && !gameClient.GetRoomFast() && !gameClient.GetRoomPrivate();
    var localWinner = false;
    foreach (var id in trueEndData.w)
    {
      if (trueEndData.userVars[id].IsLocalPlayer)
      {
        localWinner = true;
        break;
      }
    }

    // The local player counts as one of several winners when more than one index is listed, or, in
    // pairs rooms, more than two, since a winning team lists two; so w = {0, 2} in pairs is a
    // single team win.
    var multiWinner = localWinner && trueEndData.w.Length > 1 && !gameClient.GetRoomPairs() || localWinner && trueEndData.w.Length > 2 && gameClient.GetRoomPairs();
    InitCommon(localWinner, trueEndData.cl, gameClient.GetRoomBagCoins(), multiWinner);
    numPlayers = trueEndData.userVars.Length;
    // InitLayoutCommon must run before ShowSpeaker, which uses the speaker node and answer label
    // it looks up, and numPlayers must be set first because ShowSpeaker reads it.
    InitLayoutCommon(numPlayers);
    ShowSpeaker(trueEndData.finalAnswer);
    (activeLayout as TrueEndLayout).Map(l => l.InitPodiumsInfo(trueEndData, gameClient.GetRoomBagCoins(), showContinue, gameClient.GetRoomPairs()));
  }

  public void InitAsEndRound(EndRoundData endRoundData)
  {
    isRoundsGame = true;
    remainingTime = endRoundData.timeTilNextRound / 1000f;
    numPlayers = endRoundData.userVars.Length;
    InitLayoutCommon(numPlayers);
    ShowSpeaker(endRoundData.finalAnswer);
    (activeLayout as EndRoundLayout).Map(l => l.InitPodiumsInfo(endRoundData, gameClient.GetRoomBagCoins()));
  }

  protected override void CustomInit(bool imWinner, long bet, long bag, bool isTie = false)
  {
    base.CustomInit(imWinner, bet, bag, isTie);

    GetChildButton("ButtonExit").OnTouched = delegate { ExitGame(); };
    var locales = Singleton<Locales, SingletonNoFeatures>.GetInstance();
    // A tie picks the Draw title; otherwise the title, share and play labels follow imWinner.
    GetChildLabel("LabelTitle").text = locales.Get("PopupEndGame." + (isTie ? "Draw" : (imWinner ? "Win" : "Lose")) + ".TitleLabel");
    GetChildLabel("LabelShare").text = locales.Get("PopupEndGame." + (imWinner ? "Win" : "Lose") + ".ShareLabel");
    GetChildLabel("LabelExit").text = locales.Get("Generic.exit");
    GetChildLabel("LabelPlay").text = locales.Get("PopupEndGame." + (imWinner ? "Win" : "Lose") + ".ContinueLabel");
    GetChildButton("ButtonPlay").OnTouched = delegate { RepeatGame(); };
    GetChildButton("ButtonPlay").SetActive(showContinue);

    if (imWinner)
      WOFShouter.GoodStatic();
    else
      WOFShouter.OhhhStatic();
  }

  /// <summary>
  /// Both mode roots are fetched on every call and only the one matching isRoundsGame stays active,
  /// so isRoundsGame must be set before this call.
  /// </summary>
  private void InitLayoutCommon(int numPlayers)
  {
    SetAndSelectLayouts(numPlayers);

    endRoundsGo = GetGameObject("EndRoundMode");
    trueFinalGo = GetGameObject("TrueFinalMode");

    speaker = GetChildTransform("Speaker").GetOrAddComponent<Node>();
    finalAnswer = GetChildLabel("LabelFinalAnswer");

    trueFinalGo.SetActive(!isRoundsGame);
    endRoundsGo.SetActive(isRoundsGame);
  }

  private void ShowSpeaker(string answer)
  {
    // The speaker starts at zero scale and, with four players, stays there; otherwise it grows to
    // full size after half a second with an elastic ease.
    speaker.transform.localScale = Vector3.zero;
    finalAnswer.text = answer;
    if (numPlayers <= 3) // do not show speaker if 4pl, as it will overlay podiums
    {
      var d = new NodeActionDelay(0.5f);
      var scaleTo = new NodeActionScaleTo(OutroAnimationDuration, 1f, false)
      {
        Interpolator = new ElasticOut()
      };
      var seq = new NodeActionSequence(d, scaleTo);
      speaker.RunAction(seq);
    }
  }

  private void SetAndSelectLayouts(int numPlayers)
  {
    // Both the 2-podium and 4-podium layouts of the current mode are built, each creating its
    // podiums hidden; the one that does not fit the player count then has its whole root hidden.
    Layout[] layouts = {
      isRoundsGame ? (Layout) new EndRoundLayout(this, 2) : new TrueEndLayout(this, 2),
      isRoundsGame ? (Layout)new EndRoundLayout(this, 4) : new TrueEndLayout(this, 4)
    };

    inactiveLayout = numPlayers <= 2 ? layouts[1] : layouts[0];
    activeLayout = numPlayers <= 2 ? layouts[0] : layouts[1];
    inactiveLayout.LTransform.SetActive(false);
  }
}
