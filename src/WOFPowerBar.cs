/*
 * Drives the power bar used to spin the roulette. It slides along a board spline when the turn
 * changes and turns the chosen power into a spin count, sent both to the local roulette and to the
 * game client. It also handles buying super force. Super force is on when a global flag grants it
 * free or a PlayerPrefs entry is 1, and raising it moves the knob end to KnobEndHigh and allows up
 * to 10 spins instead of 5.
 */
using System;
using UnityEngine;
using TaldaRio;

public class WOFPowerBar : PowerBar
{
    private WOFBoard board;
    private BSpline powerBarSpline;
    private NodeAction movementAnim;
    private WOFGameClient wofGameClient;
    private tk2dSprite spriteBackGround;
    /// <summary>
    /// Set from the purchase request's result so repeated taps do not send more requests; a failed
    /// purchase clears it.
    /// </summary>
    private Boolean unlockingSuperForce;

    public Boolean FreeSuperForceEnabled
    {
        get
        {
            return GameController.GetGlobalFlag("game.free_superforce", false);
        }
    }

    public Boolean SuperForceEnabled
    {
        get
        {
            return FreeSuperForceEnabled || UnityEngine.PlayerPrefs.GetInt("game.wof.superforce", 0) == 1;
        }
    }

    public void Init(WOFBoard board) {
        this.board = board;
        powerBarSpline = this.GetChildWidget<BSpline>("PowerBarSpline", board.gameObject);

        // The bar starts at the spline's first point.
        transform.position = powerBarSpline.GetPoint(0);

        spriteBackGround = GetChildSprite("SpriteBackGround");

        wofGameClient = gameClient as WOFGameClient;

        SetupSuperForce();
    }

    private Boolean oldTurn = false;
    public void ShowAsOwnTurn(Boolean ownTurn) {

        // Acts only on a change of turn; with oldTurn starting false, an initial call with false
        // does nothing.
        if (oldTurn != ownTurn)
        {
            oldTurn = ownTurn;
            if (movementAnim != null)
            {
                StopAction(movementAnim);
                movementAnim = null;
            }

            if (ownTurn && board.HasConsonantsLeft)
            {
                SetupSuperForce();
                buttonAction.Enable();
                Play();
            }
            if (!board.HasConsonantsLeft)
            {
                buttonAction.Disable();
            }
            // Runs forward along the spline on the player's own turn and backward otherwise. The
            // button, knob and bar are reset only after the backward move ends.
            movementAnim = new NodeActionFollowSpline(0.55f, powerBarSpline).SetReverse(!ownTurn)
                .OnFinish((a) =>
                {
                    if (!ownTurn)
                    {
                        buttonAction.Disable();
                        ResetKnob();
                        Stop();
                    }
                });
            RunAction(movementAnim);
        }
    }

    protected override void NotifyPowerChoosen(Single power) {
        base.NotifyPowerChoosen(power);
        var gameScene = Node.CurrentScene as WOFGameScene;
        // Ignored while the roulette is already spinning; the local spin and the client request
        // use the same count.
        if (gameScene && !board.Roulette.Playing)
        {
            // Power 0–1 maps to 1–5 spins, or 1–10 with super force. Example: power 0.5 gives 3,
            // or 5.5, which Mathf.Round turns into 6.
            var spins = (Int32)Mathf.Round(Mathf.Lerp(1, SuperForceEnabled ? 10 : 5, power));
            WOFShouter.SpinStatic();
            board.Roulette.Spin(spins, 2);
            wofGameClient.SpinWheel(gameScene.Step, spins);
        }
    }

    protected override void UnlockSuperForce() {
        base.UnlockSuperForce();
        if (!SuperForceEnabled && !unlockingSuperForce && superForcePrice > 0)
        {
            WOFShouter.SuperPowerStatic();
            unlockingSuperForce = wofGameClient.SuperFocre(superForcePrice);
        }
    }

    private Int64 superForcePrice;

    public void SerSuperForcePrice(Int64 price)
    {
        superForcePrice = price;
        SetupSuperForce();
    }

    private void SetupSuperForce()
    {
        // True when super force is neither free nor owned and has a price; it shows the buy button
        // and the empty bar art.
        var exchange = !FreeSuperForceEnabled && !SuperForceEnabled && superForcePrice > 0;

        ShowUnlockForceButton(exchange);

        if (knobAction != null)
        {
            // The knob end is recomputed because GetKnobEnd depends on whether super force is on.
            knobAction.EndTransform = GetKnobEnd();
        }

        if (buttonUnlockSuperPower != null)
        {
            buttonUnlockSuperPower.SetPrice(CurrencyType.Coins, superForcePrice);
        }

        if (spriteBackGround != null)
        {
            spriteBackGround.SetSprite(exchange ? "bar-empty" : "bar-full");
        }
    }
    protected override Transform GetKnobEnd()
    {
        return SuperForceEnabled ? GetChildTransform("KnobEndHigh") : base.GetKnobEnd();
    }

    public void OnSuperPowerAquired(Boolean success)
    {
        if (success)
        {
            EnableSuperForce(true);
        }
        else
        {
            unlockingSuperForce = false;
        }
    }

    public void EnableSuperForce(Boolean enable)
    {
        // Stored in PlayerPrefs, so the setting persists across sessions until changed here.
        UnityEngine.PlayerPrefs.SetInt("game.wof.superforce", enable ? 1 : 0);
        SetupSuperForce();
    }

    public override void DoAction() {
        // The action runs only while consonants remain on the board.
        if (board.HasConsonantsLeft) {
            base.DoAction();
        }
    }
}
