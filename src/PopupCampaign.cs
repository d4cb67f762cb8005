using TaldaRio;

/// <summary>
/// Base of the popups that show a campaign of the server's campaign list; reports it as shown and as accepted.
/// </summary>
public class PopupCampaign : Popup
{
	protected int campaignId;

	protected void ReportShowed()
	{
		gameClient.RequestCampaignShowed(campaignId);
	}

	protected void ReportAccepted()
	{
		gameClient.RequestCampaignAccepted(campaignId);
	}
}
