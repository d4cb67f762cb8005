/*
 * Adds the Wheel of Fortune sounds to the shared shouter. InitBanks registers a bank that maps
 * every Keys value to a resource named after the lower-cased key. GetKeys appends those key names
 * after the inherited ones. The static helpers shout, loop or stop one key on the singleton
 * instance.
 */
using System;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;

/// <summary>
/// The Wheel of Fortune voices and effects, on top of the common shouts. Clips are game Resources named after the
/// lower-cased key (Sounds/my_turn...).
/// </summary>
public class WOFShouter : CommonShouter<WOFShouter>
{
    public enum Keys
    {
        MY_TURN,
        RIVAL_TURN,
        SOLVE,
        FAIL_LETTER,
        GOOD,
        FAIL_PANEL,
        APPLAUSE_FINAL,
        OHHH,
        WAITING_LOOP,
        SPIN,
        SUPER_POWER,
        POINTS,
        BANKRUPT,
        LOOSE_TURN,
        WILD,
        SUPER_WILD,
        MUL2,
        DIV2
    }

    protected override void InitBanks()
    {
        // The base banks are registered first, then the game bank.
        base.InitBanks();
        RegisterBank(new WOFShouterBank());
    }

    public override List<string> GetKeys()
    {
        List<string> keys = base.GetKeys();
        // Appended after the base keys, so the inherited keys come first in the list.
        keys.AddRange(typeof(Keys).EnumNames(true, true));
        return keys;
    }

    /// <summary>
    /// Each helper goes through Instance, so the singleton must exist. The keys without a helper
    /// (POINTS, BANKRUPT, MUL2 and others) must be shouted by key.
    /// </summary>
    public static void MyTurnStatic() { Instance.Shout(Keys.MY_TURN); }
    public static void RivalTurnStatic() { Instance.Shout(Keys.RIVAL_TURN); }
    public static void SolveStatic() { Instance.Shout(Keys.SOLVE); }
    public static void FailLetterStatic() { Instance.Shout(Keys.FAIL_LETTER); }
    public static void GoodStatic() { Instance.Shout(Keys.GOOD); }
    public static void FailPanelStatic() { Instance.Shout(Keys.FAIL_PANEL); }
    public static void ApplauseFinalStatic() { Instance.Shout(Keys.APPLAUSE_FINAL); }
    public static void OhhhStatic() { Instance.Shout(Keys.OHHH); }
    public static void SpinStatic() { Instance.Shout(Keys.SPIN); }
    public static void SuperPowerStatic() { Instance.Shout(Keys.SUPER_POWER); }
    public static void SuperWildStatic() { Instance.Shout(Keys.SUPER_WILD); }
    /// <summary>
    /// WAITING_LOOP is the only key played as a loop; StopWaitingLoopStatic ends it.
    /// </summary>
    public static void WaitingLoopStatic() { Instance.ShoutLoop(Keys.WAITING_LOOP); }
    public static void StopWaitingLoopStatic() { Instance.StopShoutLoop(Keys.WAITING_LOOP); }

    private class WOFShouterBank : ShouterBankFromResources
    {
        protected override bool InitBank()
        {
            // Every enum value gets an entry before base.InitBank runs. For example, FAIL_LETTER
            // is added with Ls("fail_letter").
            foreach (Keys key in Enum.GetValues(typeof(Keys)))
            {
                AddToBank(key, Ls(key.ToString().ToLowerInvariant()));
            }
            return base.InitBank();
        }

        /// <summary>
        /// Reports this bank to the base class as a game bank.
        /// </summary>
        protected override bool IsGameBank()
        {
            return true;
        }
    }
}
