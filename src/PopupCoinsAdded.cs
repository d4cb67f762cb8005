/// <summary>
/// Notice of received coins.
/// </summary>
public class PopupCoinsAdded : PopupCurrencyAdded
{
}
