using System.Collections;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

/// One option of the options menu, described by an element of the global property set metro_properties_v2:
/// its title ("title", a locale key, in "Label"), its picture ("image") and the command it runs ("command" with "content"):
/// "logout", "sound" (music and sounds on or off) or a campaign command
public class MenuOptionWidget : Button
{
	public void Init(PopupMenuOptions popup, Hashtable element, int version, float offsetX)
	{
		var columns = element.GetInt("column_size", 1);
		var width = GetBounds().size.x;
		if (columns > 1 && width > 0f)
		{
			var scale = transform.localScale;
			transform.localScale = new Vector3(scale.x * (width + offsetX * (columns - 1)) / width, scale.y, scale.z);
		}
		SetLabel(Locales.GetInstance().Get(element.GetString("title", string.Empty)));
		var image = element.GetString("image", string.Empty);
		if (!string.IsNullOrEmpty(image))
		{
			AddRemoteSprite(Utils.CombinePaths("metro", "v" + version, image), DownloadController.CacheType.Version);
			UpdateState();
		}
		OnTouched = button =>
		{
			popup.Close();
			switch (element.GetString("command", string.Empty))
			{
				case "logout":
					GameController.Instance.Connection.ForceDisconnect(DisconnectionFlag.GoToLogin | DisconnectionFlag.ClearToken);
					break;
				case "sound":
					// one switch for the music and the sounds
					var enable = !AudioManager.Instance.IsMusicEnabled();
					Prefs.Set(AudioManager.MUSIC_ENABLED_PREF, enable);
					Prefs.Set(AudioManager.SFX_ENABLED_PREF, enable);
					if (CurrentShouter != null)
					{
						CurrentShouter.EnableMusic(enable);
					}
					break;
				default:
					CampaignCommandProcessor.ProcessCommand(element.GetString("command", string.Empty), element["content"] as Hashtable ?? new Hashtable(), element);
					break;
			}
		};
	}
}
