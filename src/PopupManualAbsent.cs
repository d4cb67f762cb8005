/*
 * Shows an always-on-top popup that tells the server the player is not taking part in the next
 * prize box, and lets the player take that back. On awake it caches the robot and button
 * transforms, wires the ready button to Dismiss and raises ManualAbsentActive on a GameScene. On
 * start it binds its two camera anchors to the GameCamera. Dismiss, reached from the button or
 * from OnDie, sends RequestManualAbsent(false), clears the scene flag and closes. The intro and
 * outro tweens move the robot to and from y = -800 and scale the button.
 */
using UnityEngine;
using TaldaRio;
using NodeActionSequence = TaldaRio.NodeActionSequence;
using TaldaRio.Extensions;

/// @ingroup Popup
/// <summary>
/// Popup to notify the server when the player is not going to participate on the next prize box.
/// </summary>
public class PopupManualAbsent : Popup
{
    /// <summary>
    /// Cached in OnAwake so the tweens can animate them without looking them up again.
    /// </summary>
    private Transform robot;
    private Transform button;

    public override void PreInit()
    {
        base.PreInit();
        AlwaysOnTop = true;
    }

    protected override void OnAwake()
    {
        base.OnAwake();

        robot = GetChildTransform("Robot");
        button = GetChildTransform("ButtonReady");

        button.GetComponent<Button>().OnTouched = x => Dismiss();

        // The flag is only set when the current scene is a GameScene; in any other scene the popup
        // opens without touching scene state.
        var gameScene = Node.CurrentScene as GameScene;
        if (gameScene)
        {
            gameScene.ManualAbsentActive = true;
        }
    }

    protected override void OnStart()
    {
        base.OnStart();
        UpdateAnchorCameras();
    }

    protected override void OnDie()
    {
        base.OnDie();
        // Dismiss also runs on death, so the request and the scene flag are reset however the
        // popup is removed.
        Dismiss();
    }

    private void UpdateAnchorCameras()
    {
        var anchor1 = transform.FindChild("AnchorMiddleCenter").GetComponent<tk2dCameraAnchor>();
        var anchor2 = transform.FindChild("AnchorLowerLeft").GetComponent<tk2dCameraAnchor>();
        // Both anchors follow the camera of the scene object named GameCamera, so the popup needs
        // that object to be present when it starts.
        var cam = GameObject.Find("GameCamera").GetComponent<Camera>();
        anchor1.AnchorCamera = cam;
        anchor2.AnchorCamera = cam;
    }

    public void Dismiss()
    {
        // The client and the scene are checked separately, so if either is missing the popup still
        // closes.
        if (gameClient)
        {
            gameClient.RequestManualAbsent(false);
        }

        var gameScene = Node.CurrentScene as GameScene;
        if (gameScene)
        {
            gameScene.ManualAbsentActive = false;
        }

        Close();
    }

    public override void IntroTween()
    {
        // The robot's laid-out position is kept as the target, then it is dropped to y = -800 and
        // springs back up with an elastic ease over 0.5 s.
        var curPos = robot.localPosition;
        var move = new NodeActionMoveTo(0.5f, curPos, false, new Interpolator.ElasticOut(2));
        robot.localPosition = new Vector3(curPos.x, -800, curPos.z);
        robot.GetOrAddComponent<Node>().RunAction(move);

        // The button's scale is likewise captured, zeroed and tweened back to its full size.
        var curScale = button.localScale;
        var scale = new NodeActionScaleTo(0.5f, curScale.x, curScale.y);
        scale.Interpolator = new Interpolator.ElasticOut(0.6f);
        button.localScale = Vector2.zero;
        button.GetOrAddComponent<Node>().RunAction(scale);
    }

    public override void OutroTween()
    {
        var curPos = robot.localPosition;
        var newPos = new Vector3(curPos.x, -800, curPos.z);
        var move = new NodeActionMoveTo(0.5f, newPos, false, Interpolator.Exp10In);
        robot.GetOrAddComponent<Node>().RunAction(move);

        var scale = new NodeActionScaleTo(0.5f, 0, 0);
        scale.Interpolator = new Interpolator.ElasticIn(1);
        button.GetOrAddComponent<Node>().RunAction(scale);

        // The 0.45 s delay is just under the 0.5 s tweens, so the pre-destroy callback and the
        // destruction come as the animations end.
        var delay = new NodeActionDelay(0.45f);
        var callback = new NodeActionInvoke(() =>
        {
            if (OnPreDestroy != null)
            {
                OnPreDestroy.Invoke(this);
            }
        });
        var destroy = new NodeActionInvoke(() => Utils.Destroy(gameObject, 0));
        var seq = new NodeActionSequence(delay, callback, destroy);
        // If the sequence can't run, the callback and the destruction happen at once so the popup
        // does not stay on screen.
        if (!RunAction(seq))
        {
            Debug.LogWarning($"Popup {name} failed to play outro so we will just destroy it.");
            if (OnPreDestroy != null)
            {
                OnPreDestroy.Invoke(this);
            }
            Utils.Destroy(gameObject, 0);
        }
    }
}
