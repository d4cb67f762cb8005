/*
 * Adds a prize and a blinking highlight to a wheel slice. Setting Prize writes the amount to the
 * label for point prizes only; other prizes get empty text. PlayBlink toggles the highlight sprite
 * every BlinkInterval seconds until StopBlink, which leaves it off.
 */
using TaldaRio;

/// A slice of the wheel of fortune: its prize (amount in "Label") and its blinking highlight ("SpriteBlink")
public class WOFSlice : RouletteSlice
{
	private const float BlinkInterval = 0.2f;

	private WOFPrize prize;

	public WOFPrize Prize
	{
		get { return prize; }
		set
		{
			prize = value;
			GetChildLabel("Label").Map(label => label.text = prize != null && prize.IsPoints ? prize.Amount.ToString() : string.Empty);
		}
	}

	public bool IsPoints { get { return prize != null && prize.IsPoints; } }
	public bool IsRandom { get { return prize != null && prize.IsRandom; } }
	public bool IsWild { get { return prize != null && prize.IsWild; } }
	public bool IsMul2 { get { return prize != null && prize.IsMul2; } }

	public void PlayBlink()
	{
		// Cancelling first keeps a repeated call from stacking a second repeating Blink.
		CancelInvoke("Blink");
		InvokeRepeating("Blink", 0f, BlinkInterval);
	}

	public void StopBlink()
	{
		CancelInvoke("Blink");
		GetChildSprite("SpriteBlink").Map(sprite => sprite.SetActive(false));
	}

	private void Blink()
	{
		GetChildSprite("SpriteBlink").Map(sprite => sprite.SetActive(!sprite.IsActive()));
	}
}
