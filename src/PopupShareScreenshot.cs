/*
 * Loads a screenshot file into a texture, shows it on the child quad "SpriteScreenshot" and wires
 * the close and share buttons. Sharing posts a localized Facebook feed entry only after the login
 * check passes, then closes. The popup owns the texture and destroys it when it dies.
 */
using System.IO;
using TaldaRio;
using TaldaRio.FacebookSDK;
using UnityEngine;

/// <summary>
/// Shows a captured screenshot and offers to share it.
/// </summary>
public class PopupShareScreenshot : Popup
{
	private Texture2D texture;

	public void Init(string screenshotPath)
	{
		// The 2x2 size is a placeholder, because LoadImage resizes the texture to the decoded
		// image.
		texture = new Texture2D(2, 2);
		texture.LoadImage(File.ReadAllBytes(screenshotPath));
		var screenshot = GetChildGameObject("SpriteScreenshot");
		RenderUtils.ConvertToQuadMesh(screenshot, true);
		RenderUtils.CreateSpriteFromTexture(texture, screenshot.GetComponent<Renderer>());

		GetChildButton("ButtonClose").OnTouched = _ => Close();
		GetChildButton("ButtonShare").OnTouched = _ =>
		{
			if (Node.CurrentScene.CheckFacebookLoginOrError("PopupSystem.FacebookShareReminder"))
			{
				var game = Locales.GetInstance().Get("game.presentationName");
				FacebookController.PostFeed(Locales.GetInstance().Get("PopupShareScreenshot.ShareTitle", game),
					Locales.GetInstance().Get("PopupShareScreenshot.ShareDescription"));
				Close();
			}
		};
	}

	protected override void OnDie()
	{
		base.OnDie();
		Destroy(texture);
	}
}
