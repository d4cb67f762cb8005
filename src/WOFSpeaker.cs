/*
 * Turns game events into localized on-screen speech and sound cues. Most methods get the current
 * scene from the GameController singleton as a WOFGameScene, look up text in Locales by key with
 * format arguments, and pass it to the inherited Speak, anchored at the scene's center or lower
 * speaker position. Many also play a WOFShouter sound first. SayWrongLetter and SayPrize can lead
 * into SaySuperWildAdvice, which uses a PlayerPrefs counter to limit how often its popup appears.
 */
using TaldaRio;
using TaldaRio.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WOFSpeaker : Announcer<WOFSpeaker>
{
    /// <summary>
    /// Key of a game array of advice thresholds, read through WOFGameClient.GetGameArray; the
    /// fallback passed here is the one-element list {3}.
    /// </summary>
    const string SUPER_WILD_ADVICE_THRESHOLD = "game.superwild.advicethreshold";
    /// <summary>
    /// PlayerPrefs key holding how many times the super wild advice popup has been shown on this
    /// device.
    /// </summary>
    const string SUPER_WILD_ADVICE_COUNT = "game.wof.superwild.advice";

    public static void SaySorryNotYourTurn()
    {
        WOFSpeaker.SayError(1);
    }

    public static void SayError(int errorId)
    {
        WOFGameScene gameScene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene as WOFGameScene;
        // The locale key is built from the id, so errorId 1 reads "WOFGame.Error1".
        string text = Locales.Instance.Get(string.Format("WOFGame.Error{0}", errorId));
        WOFSpeaker.Speak(text, vPAlign: gameScene.VPSpeakerCenter);
    }

    public static void SayStartTurn(bool isLocalTurn, UserVariables currentPlayer)
    {
        WOFGameScene gameScene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene as WOFGameScene;
        string text;
        // On the local turn, a generic line follows the MyTurn sound; on a rival turn, the line is
        // formatted with the current player's nickname.
        if (isLocalTurn)
        {
            WOFShouter.MyTurnStatic();
            text = Locales.Instance.Get("WOFSpeaker.LocalTurnStart");
            WOFSpeaker.Speak(text, vPAlign: gameScene.VPSpeakerCenter);           
        }
        else
        {
            WOFShouter.RivalTurnStatic();
            text = Locales.Instance.Get("WOFSpeaker.RivalTurnStart",
                                                     currentPlayer.NickName);
            WOFSpeaker.Speak(text, vPAlign: gameScene.VPSpeakerCenter);
        }
    }

    /// <summary>
    /// Returns the localized prize of the last landed slice, or null when the scene is not a
    /// WOFGameScene or no slice has been landed yet.
    /// </summary>
    private static string GetChooseText()
    {
        WOFGameScene gameScene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene as WOFGameScene;

        if (gameScene != null
            && gameScene.Board.LastSlice != null)
        {
            // The flags are tested in the order Points, Random, Wild, Mul2, and a slice with none
            // of them set falls through to Div2. A slice flagged both IsPoints and IsWild would
            // therefore read as Points.
            string prizeType = (!gameScene.Board.LastSlice.IsPoints) ? ((!gameScene.Board.LastSlice.IsRandom) ? ((!gameScene.Board.LastSlice.IsWild) ? ((!gameScene.Board.LastSlice.IsMul2) ?
                    "WOFSpeaker.Prize.Div2" :
                    "WOFSpeaker.Prize.Mul2") :
                    "WOFSpeaker.Prize.Wild") :
                    "WOFSpeaker.Prize.Random") :
                    "WOFSpeaker.Prize.Points";
            // Only the points text gets the prize amount as a format argument; every other prize
            // key is used without arguments.
            if (gameScene.Board.LastSlice.IsPoints)
            {
                prizeType = Locales.Instance.Get(prizeType,
                                                gameScene.Board.LastSlice.Prize.Amount);
            }
            else
            {
                prizeType = Locales.Instance.Get(prizeType);
            }

            return prizeType;
        }

        return null;
    }

    public static void SayChooseConsonant()
    {
        WOFGameScene gameScene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene as WOFGameScene;
        string consonantsText = "WOFSpeaker.ChooseConsonant";
        string prizeType = WOFSpeaker.GetChooseText();
        // When GetChooseText returns null or empty, nothing is spoken.
        if (!string.IsNullOrEmpty(prizeType))
        {
            string text = Locales.Instance.Get(consonantsText, prizeType);
            WOFSpeaker.Speak(text, vPAlign: gameScene.VPSpeakerCenter);
        }
    }

    public static void SayChooseVowel()
    {
        WOFGameScene gameScene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene as WOFGameScene;
        string vowelsText = "WOFSpeaker.ChooseVowel";
        string text = Locales.Instance.Get(vowelsText);
        WOFSpeaker.Speak(text, vPAlign: gameScene.VPSpeakerCenter);
    }

    public static void SayTryResolve()
    {
        WOFGameScene gameScene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene as WOFGameScene;
        WOFShouter.SolveStatic();
        string text = Locales.Instance.Get("WOFSpeaker.TryResolve");
        WOFSpeaker.Speak(text, vPAlign: gameScene.VPSpeakerCenter);
    }

    public static void SayWelcome(UserVariables localPlayer, UserVariables currentPlayer)
    {
        WOFGameScene gameScene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene as WOFGameScene;

        string welcomeMessage = "WOFSpeaker.WelcomeMessage";
        // The greeting is formatted with currentPlayer's nickname; localPlayer is not read here.
        string text = Locales.Instance.Get(welcomeMessage,
                                           currentPlayer.NickName);
        WOFSpeaker.Speak(text, vPAlign: gameScene.VPSpeakerCenter);
    }

    public static void SayWrongLetter(string letter)
    {
        WOFGameScene gameScene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene as WOFGameScene;

        // The advice popup is tried only when IsLocalPlayerTurnNoAutoMove is true. The fail sound
        // and the wrong-letter line follow in every case.
        if (gameScene.IsLocalPlayerTurnNoAutoMove())
        {
            WOFSpeaker.SaySuperWildAdvice();
        } 
        WOFShouter.FailLetterStatic();
        string text = Locales.Instance.Get("WOFSpeaker.WrongLetter",
                                           letter.ToUpperInvariant());
        WOFSpeaker.Speak(text, vPAlign: gameScene.VPSpeakerLower);
    }

    public static void SayCorrectLetter(string letter, int frequency)
    {
        WOFGameScene gameScene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene as WOFGameScene;

        WOFShouter.GoodStatic();

        string L = letter.ToUpperInvariant();

        string correctText = "WOFSpeaker.CorrectLetter";

        // A positive frequency selects the plural key and passes the count as a second argument.
        // Zero or less keeps the singular key with only the letter. For example, ("e", 3) formats
        // "WOFSpeaker.CorrectLetters" with "E" and 3.
        if (frequency > 0)
        {
            correctText = "WOFSpeaker.CorrectLetters";

        }

        string text;
        if (frequency <= 0)
        {
            text = Locales.Instance.Get(correctText, L);
        }
        else
        {
            text = Locales.Instance.Get(correctText, L, frequency);
        }

        WOFSpeaker.Speak(text, vPAlign: gameScene.VPSpeakerLower);
    }

    public static void SayBadResolve(bool isLocalTurn, UserVariables currentPlayer)
    {
        WOFGameScene gameScene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene as WOFGameScene;
                    
        WOFShouter.FailPanelStatic();
        string text;
        // The local player hears the panel penalty. For a rival, the line names the player, the
        // attempted LastSolution and the penalty, and it stays up 4 seconds. When the rival move
        // is an auto move, only the fail sound plays.
        if (isLocalTurn)
        {
            string badResolve = "WOFSpeaker.BadResolve";
            text = Locales.Instance.Get(badResolve,
                gameScene.PersistentStatus.PanelPenalty);
            WOFSpeaker.Speak(text, vPAlign: gameScene.VPSpeakerLower);
        }
        else if (!gameScene.IsAutoMove())
        {
            string badResolveOther = "WOFSpeaker.BadResolveOther";
            
            text = Locales.Instance.Get(badResolveOther,
                                                        currentPlayer.NickName,
                                                        gameScene.GameStatus.LastSolution,
                                                        gameScene.PersistentStatus.PanelPenalty);
            WOFSpeaker.Speak(text, vPAlign: gameScene.VPSpeakerLower, Duration: 4f);
        }
    }

	/// <summary>
	/// Plays only the final applause and shows no text.
	/// </summary>
	public static void SayGoodResolve(bool isLocalTurn, UserVariables currentPlayer)
	{
        WOFShouter.ApplauseFinalStatic();
	}

    public static void SayRivalResolve(UserVariables currentPlayer)
    {
        WOFGameScene gameScene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene as WOFGameScene;

        // Auto moves produce neither the solve sound nor the message.
        if(!gameScene.IsAutoMove())
        {
            WOFShouter.SolveStatic();
            string text = Locales.Instance.Get("WOFSpeaker.RivalResolve",
                                                            currentPlayer.NickName);

            WOFSpeaker.Speak(text, vPAlign: gameScene.VPSpeakerLower);
        }
    }

    public static void SayLoseTurnIdle()
    {
        WOFShouter.OhhhStatic();
    }

    public static void SayBankruptOther(UserVariables otherPlayer)
    {
        WOFGameScene gameScene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene as WOFGameScene;

        string bankruptString = "WOFGame.Prize.BankruptOther";
        string text = Locales.Instance.Get(bankruptString,
                                           otherPlayer.NickName);
        WOFSpeaker.Speak(text, vPAlign: gameScene.VPSpeakerCenter);
    }

    /// <summary>
    /// Shows a popup about the super wild up to a per-player threshold number of times, or every
    /// time when the threshold is -1.
    /// </summary>
    public static void SaySuperWildAdvice()
    {
        WOFGameScene gameScene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene as WOFGameScene;
        var threshold = WOFGameClient.GetGameArray(SUPER_WILD_ADVICE_THRESHOLD, new ArrayList() { 3 });
        List<int> th = threshold.To<int>();
        // One threshold is picked from the list by the index GetTestANIndex returns for the list's
        // length. With the fallback list, that value is 3.
        int theThreshold = th[PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Player.UserVariables.GetTestANIndex(th.Count)];

        int count = PlayerPrefs.GetInt(SUPER_WILD_ADVICE_COUNT, 0);
        // Example with threshold 3: stored counts 0, 1 and 2 each show the popup and store 1, 2
        // and 3. From then on, count < 3 fails and nothing is shown.
        if (theThreshold == -1 || count < theThreshold)
        {
            gameScene.ShowMessage(Locales.Instance.Get("WOFSpeaker.SuperWildAdvice"),
                                  Locales.Instance.Get("WOFGame.SuperWild"),
                                  null,
                                  null,
                                  occlusionPanel: true);
            // With threshold -1, the counter is written back as 0. Otherwise the pre-increment
            // stores the new count.
            PlayerPrefs.SetInt(SUPER_WILD_ADVICE_COUNT, theThreshold == -1 ? 0 : ++count);
        }
    }

    /// <summary>
    /// Chooses a text and a sound key by prize type, speaks the text when one was produced, and
    /// plays the sound only if withSound is set and text exists. A null prize or scene does
    /// nothing.
    /// </summary>
    public static void SayPrize(WOFPrize prize, bool withSound, bool wasRandom, WOFGameScene gameScene)
    {
        if (prize != null && gameScene != null)
        {
            string sound = string.Empty;
            string prizeText = string.Empty;

            switch (prize.Type)
            {
                case WOFPrize.PrizeType.Points:
                    sound = "POINTS";

                    string type = "WOFGame.Prize.Points";

                    // The points shown are the slice amount times the scene's LastFrequency. An
                    // amount of 100 with a frequency of 3 reads 300, and a frequency of 0 reads 0.
                    prizeText = 
                        Locales.Instance.Get(type,
                            prize.Amount * gameScene.LastFrequency);
                    break;
                case WOFPrize.PrizeType.Bankrupt:

                    // Bankrupt is announced when it came from a random slice, or when the player
                    // has no wilds and IsWildYes is false. Otherwise the text stays empty, so
                    // neither speech nor sound follows.
                    if (wasRandom || ((gameScene.GameStatus.PlayerStatus.Wilds == 0) && !gameScene.IsWildYes))
                    {
                        sound = "BANKRUPT";
                        string bankrupt = "WOFGame.Prize.Bankrupt";
                        prizeText = Locales.Instance.Get(bankrupt);
                    }
                    break;
                case WOFPrize.PrizeType.LoseTurn:
                    // Lose turn uses the same condition as bankrupt.
                    if (wasRandom || ((gameScene.GameStatus.PlayerStatus.Wilds == 0) && !gameScene.IsWildYes))
                    {
                        sound = "LOOSE_TURN";
                        string looseTurn = "WOFGame.Prize.LoseTurn";
                        prizeText = Locales.Instance.Get(looseTurn);
                    }
                    break;
                case WOFPrize.PrizeType.Wild:
                    // Wild, Mul2 and Div2 produce text only when they came through a random slice.
                    if (wasRandom)
                    {
                        // SuperWildConverted switches both the sound and the text to the super
                        // wild variants.
                        sound = (gameScene.SuperWildConverted) ? "SUPER_WILD" : "WILD";
                        string wild = "WOFGame.Prize.Wild";

                        if (gameScene.SuperWildConverted)
                        {
                            wild = "WOFGame.Prize.SuperWild";
                        }
                        prizeText = Locales.Instance.Get(wild);
                    }
                    break;
                case WOFPrize.PrizeType.Mul2:
                    if (wasRandom)
                    {
                        sound = "MUL2";
                        string mul2 = "WOFGame.Prize.Mul2";
                        prizeText = Locales.Instance.Get(mul2);
                    }
                    break;
                case WOFPrize.PrizeType.Div2:
                    if (wasRandom)
                    {
                        sound = "DIV2";
                        string div2 = "WOFGame.Prize.Div2";
                        prizeText = Locales.Instance.Get(div2);
                    }
                    break;
            }

            // The advice is tried for bankrupt and lose turn even when no text was produced above.
            // Unlike SayWrongLetter, this path does not check whose turn it is.
            if (prize.Type == WOFPrize.PrizeType.Bankrupt || prize.Type == WOFPrize.PrizeType.LoseTurn)
            {
                WOFSpeaker.SaySuperWildAdvice();
            }

            if (!string.IsNullOrEmpty(prizeText))
            {
                WOFSpeaker.Speak(prizeText, vPAlign: gameScene.VPSpeakerCenter);

                if (withSound && !string.IsNullOrEmpty(sound))
                {
                    // The sound string is the identifier handed to the shouter, such as "POINTS"
                    // or "DIV2".
                    Shouter<WOFShouter>.ShoutStatic(sound);
                }
            }
        }
    }

    public static void SayEndTurn()
    {
        WOFGameScene gameScene = PersistentSingleton<GameController, ShowInHierarchyNoSpawn>.Instance.CurrentScene as WOFGameScene;

        string text = Locales.Instance.Get("WOFSpeaker.EndTurn");
        // The end-of-turn line is held for 5 seconds.
        WOFSpeaker.Speak(text, vPAlign: gameScene.VPSpeakerCenter, Duration: 5f);
    }
}
