/*
 * Debug panel for the wheel game: static helpers either send admin commands to the server through
 * GameClient or act directly on the current WOFGameScene, and OnAwake wires each button to one of
 * them. Init sets the prize slider's range from the wheel's slice count.
 */
using System.Collections;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class WOFCheatManager : Popup
{
  public enum WOFCheatType
  {
    NextPrize,
    Solution
  }

  private Slider prizeSlider;

  /// <summary>
  /// Sends the chosen wheel position under the key "position" as GameCommand1; SendSolution sends
  /// GameCommand2 with no arguments.
  /// </summary>
  public static void SendNextPrize(int position)
  {
    var gc = GameClient.Instance;
    var args = new Hashtable
    {
      { "position", position }
    };
    gc.SendAdminCommand(new GameClient.AdminCommand(GameClient.AdminCommandType.GameCommand1, args));
  }

  public static void SendSolution()
  {
    var gc = GameClient.Instance;
    gc.SendAdminCommand(new GameClient.AdminCommand(GameClient.AdminCommandType.GameCommand2));
  }

  public static void SendSolvePanel()
  {
    var gc = GameController.Instance;
    // The as cast gives null when the current scene is not a wheel game, so the call does nothing
    // there.
    var game = gc.CurrentScene as WOFGameScene;
    if (game)
    {
      game.CHEAT_SolvePanel();
    }
  }

  public static void TogglePositions()
  {
    var gc = GameController.Instance;
    var game = gc.CurrentScene as WOFGameScene;
    if (game)
    {
      game.Board.Roulette.TogglePositions();
    }
  }

  protected override void OnAwake()
  {
    base.OnAwake();

    GetChildButton("ButtonClose").Map(button => button.OnTouched = delegate { Close(); });

    prizeSlider = GetChildWidget<Slider>("SliderNextPrize");
    GetChildButton("ButtonNextPrize").Map(b => b.OnTouched = delegate
    {
      // The continuous slider value is truncated to an int position, so 3.7 sends 3.
      if (prizeSlider) { SendNextPrize((int)prizeSlider.SliderValue); }
    });

    GetChildButton("ButtonSolution").Map(b => b.OnTouched = delegate { SendSolution(); });
    GetChildButton("ButtonToggle").Map(b => b.OnTouched = delegate { TogglePositions(); });
    GetChildButton("ButtonSolve").Map(b => b.OnTouched = delegate
    {
      ShowMessage("Only bad guys solve the panel. It's your karma anyways...", "Evil or Good?", accept =>
      {
        if (accept)
        {
          SendSolvePanel();
        }
      });
    });

    GetChildButton("ButtonCleanPrefs").Map(b => b.OnTouched = delegate
    {
      ShowMessage("Do you want to wipe out all WOF specific player prefs?", "Not that fast!", accept =>
      {
        if (accept)
        {
          // Clears only the two wheel-game keys and resets LastGameModeId to -1, unlike
          // ButtonCleanPlayerPrefs, which deletes every key.
          PlayerPrefs.DeleteKey("game.wof.superwild.advice");
          PlayerPrefs.DeleteKey("game.wof.superforce");
          GameClient.Instance.LastGameModeId = -1;
        }
      });
    });

    GetChildButton("ButtonCleanPlayerPrefs").Map(b => b.OnTouched = delegate
    {
      ShowMessage("Do you want to wipe out all player prefs?", "Not that fast!", accept =>
      {
        if (accept)
        {
          PlayerPrefs.DeleteAll();
        }
      });
    });
  }

  public void Init(int Slices)
  {
    // If OnAwake did not find the slider, Init does nothing; otherwise the slider runs from 0 up
    // to Slices.
    if (prizeSlider)
    {
      prizeSlider.Continous = true;
      prizeSlider.DefaultValue = 0;
      prizeSlider.Max = Slices;
    }
  }

  protected override void OnStart()
  {
    base.OnStart();
  }
}
