namespace TaldaRio
{
	/// The special-offer banner of the lobby
	public class WidgetSpecialOffer : Button
	{
	}
}
