using Sfs2X.Entities.Data;
using TaldaRio;

/// <summary>
/// Offers the currency pack that removes the ads, through the store's own pack band.
/// </summary>
public class PopupNoAds : Popup
{
	protected override void OnAwake()
	{
		base.OnAwake();
		GetChildButton("ButtonClose").OnTouched = _ => Close();
	}

	public void Init(ISFSObject pack)
	{
		GetChildWidget<StoreBandWidget>("StoreBandWidget").Init(null, new SFSArray(), pack, 0);
	}
}
