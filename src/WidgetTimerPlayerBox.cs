using TaldaRio;

/// A player box that counts down the seconds left in the turn on its "LabelTimer" while its countdown runs
public class WidgetTimerPlayerBox : WidgetPlayerBox
{
	protected tk2dTextMesh labelTimer;

	public override void Init(GameScene currentGameScene)
	{
		base.Init(currentGameScene);
		labelTimer = GetChildLabel("LabelTimer");
	}

	public override void StartCountdown(bool showLabel = true)
	{
		base.StartCountdown(showLabel);
		if (labelTimer != null && showLabel)
		{
			labelTimer.SetActive(true);
		}
		UpdateTime();
	}

	public override void StopCountdown(bool init = false)
	{
		base.StopCountdown(init);
		if (labelTimer != null)
		{
			labelTimer.text = string.Empty;
		}
	}

	protected override void UpdateTime()
	{
		if (labelTimer != null)
		{
			labelTimer.text = System.Math.Max(0, GetRemainingTurnTime()).ToString();
		}
	}
}
