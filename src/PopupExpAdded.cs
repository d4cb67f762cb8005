/// <summary>
/// Notice of received experience.
/// </summary>
public class PopupExpAdded : PopupCurrencyAdded
{
}
