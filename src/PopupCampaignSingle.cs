using System;
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using TaldaRio;
using TaldaRio.Extensions;

/// <summary>
/// A campaign with at most one pack: its title, text and time left, and the pack to buy. A campaign is shown once
/// per session unless forced.
/// </summary>
public class PopupCampaignSingle : PopupCampaign
{
	/// <summary>
	/// Static, so a campaign counts as shown for as long as the process runs, across every instance
	/// of this popup.
	/// </summary>
	private static readonly HashSet<int> shownCampaigns = new HashSet<int>();

	protected override void OnAwake()
	{
		base.OnAwake();
		GetChildButton("ButtonClose").OnTouched = _ => Close();
	}

	public void Init(ISFSObject campaign, long serverTime, bool forceOpen)
	{
		campaignId = campaign.GetInt("id", -1);
		// Add runs even when forced, so a forced show also marks the campaign shown. Campaigns
		// without an id all share -1.
		if (!shownCampaigns.Add(campaignId) && !forceOpen)
		{
			Close();
			return;
		}
		ReportShowed();

		GetChildLabel("LabelTitle").text = campaign.GetString("title", string.Empty);
		GetChildLabel("LabelText").text = campaign.GetString("text", string.Empty);

		long dateEnd = campaign.GetLong("df", 0L);
		var labelTimeLeft = GetChildLabel("LabelTimeLeft");
		labelTimeLeft.SetActive(dateEnd > serverTime);
		// For example, 90061000 ms left reads "1.01:01:01".
		labelTimeLeft.text = TimeSpan.FromMilliseconds(Math.Max(0L, dateEnd - serverTime)).ToString(@"d\.hh\:mm\:ss");

		var packs = campaign.GetArray("pk", null);
		var band = GetChildWidget<StoreBandWidget>("StoreBandWidget");
		// The band shows only with exactly one pack; none or several hide it.
		band.SetActive(packs != null && packs.Size() == 1);
		if (packs != null && packs.Size() == 1)
		{
			band.Init(null, new SFSArray(), packs.GetObject(0, null), 0);
		}

		GetChildButton("ButtonAccept").OnTouched = _ =>
		{
			ReportAccepted();
			Close();
		};
	}
}
