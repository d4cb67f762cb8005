using TaldaRio;

/// The stewardess tips button of the game
public class WOFTips : Button
{
	/// Back to its untouched, enabled state for a new game
	public void ClearState()
	{
		UnTouch();
		Enable();
	}
}
