/*
 * Toast data that carries an achievement; its duration is always five seconds, never set by the
 * caller.
 */
using TaldaRio;

public class AchievementToastData : ToastManager.ToastData
{
	private const float AchievementDuration = 5f;

	public readonly AchievementSimple Achievement;

	public AchievementToastData(AchievementSimple achievement) : base(AchievementDuration)
	{
		Achievement = achievement;
	}
}
