/*
 * Gives a button that, when touched, disables itself, deletes any earlier screenshot file, flashes
 * a full-screen white overlay, and fades that overlay out. Once the fade ends it captures the
 * screen, then a coroutine waits for the file and opens a share popup with its path. The button is
 * enabled again only when that coroutine finishes.
 */
using TaldaRio;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using TaldaRio.Extensions;

public class WidgetButtonScreenshot : TaldaRio.Button
{
	private GameObject screenshotDim;

	private string screenShotPath;
	/// <summary>
	/// Upper bound, in seconds, for how long the coroutine polls for the screenshot file.
	/// </summary>
	private float timeToWait = 5f; //Sec

	#region Start
	protected override void OnStart()
	{
		base.OnStart();
		OnTouched = (_) =>
		{
			Disable();
			screenShotPath = Path.Combine(Application.persistentDataPath, "screenshot.png");
			// Removing the old file keeps the polling loop from treating a stale image as the new
			// capture.
			if (File.Exists(screenShotPath))
				File.Delete(screenShotPath);

			ShowScreenshotDim();
		} ;
	}
	#endregion Start

	IEnumerator OpenPopupWhenScreenshotReady(string screenShotPath)
	{
		var timer = 0f;
		// Checks once per frame: a file appearing at 1.2s ends the wait then, while no file gives
		// up once timer reaches 5.
		while (!File.Exists(screenShotPath) && timer < timeToWait)
		{
			timer += Time.deltaTime;
			yield return null;
		}

		if (File.Exists(screenShotPath))
		{
			this.OpenPopup<PopupShareScreenshot>((p) =>
			{
				p.Init(screenShotPath);
			});
		}

		// Runs whether or not the popup opened, so a timed-out capture still re-enables the
		// button.
		Enable();
	}

	void ShowScreenshotDim()
	{
		try
		{
			if (screenshotDim != null)
			{
				UnityEngine.Object.Destroy(screenshotDim);
				screenshotDim = null;
			}
		}
		finally
		{
			screenshotDim = null;
		}
		{
			//Creates a texture. By default is white.
			Texture2D dimColorTexture = new Texture2D(1, 1);
			dimColorTexture.SetPixel(0, 0, Color.white);
			dimColorTexture.Apply();
			//Creates a gameObject with a sprite of the previous texture and fades out it.
			//create
			screenshotDim = new GameObject("ScreenshotDim");
			var spriteRenderer = screenshotDim.AddComponent<SpriteRenderer>();
			//asign texture
			var spriteRect = new Rect(0, 0, dimColorTexture.width, dimColorTexture.height);
			Sprite dimSprite = Sprite.Create(dimColorTexture, spriteRect, new Vector2(0.5f, 0.5f), 1);

			spriteRenderer.sortingLayerName = "System popups";
			spriteRenderer.sortingOrder = 0;

			spriteRenderer.material.mainTexture = dimColorTexture;
			spriteRenderer.sprite = dimSprite;

			Color c = Color.white;
			c.a = 1f;
			spriteRenderer.color = c;

			screenshotDim.transform.position = Vector3.zero;
			var gameCamera = GameObject.Find("GameCamera").GetComponent<tk2dCamera>();
			// A 1x1 sprite at one pixel per unit, scaled to the camera's screen extents, covers
			// the whole view.
			screenshotDim.transform.localScale = new Vector3(gameCamera.ScreenExtents.width, gameCamera.ScreenExtents.height, 1);
		}

		// The capture starts only after the overlay has faded and been destroyed, so it stays out
		// of the image.
		HideScreenshotDim(() =>
		{
			//Take the picture
			Application.CaptureScreenshot("screenshot.png");
			StartCoroutine(OpenPopupWhenScreenshotReady(screenShotPath));
		});
	}

	void HideScreenshotDim(System.Action onFinished = null)
	{
		if (screenshotDim != null)
		{
			Node node = screenshotDim.GetOrAddComponent<Node>();
			NodeActionFadeOut action = new NodeActionFadeOut(0.15f);
			NodeActionInvoke destroy = new NodeActionInvoke(() => UnityEngine.Object.Destroy(screenshotDim));
			// The destroy step runs after the fade, and onFinished runs after both.
			node.RunAction(new NodeActionSequence(action, destroy).OnFinish((a) =>
			{
				if (onFinished != null)
					onFinished();
			}));
		}
		else if (onFinished != null)
			onFinished();
	}
}
