/// <summary>
/// Notice of received credits.
/// </summary>
public class PopupCreditsAdded : PopupCurrencyAdded
{
}
