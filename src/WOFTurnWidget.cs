using TaldaRio;

/// One spin token of the turn: faded once consumed
public class WOFTurnWidget : Node
{
	private const float ConsumedOpacity = 0.3f;

	public void ConsumeTurn()
	{
		SetOpacity(ConsumedOpacity);
	}

	public void RestoreTurn()
	{
		SetOpacity(1f);
	}
}
