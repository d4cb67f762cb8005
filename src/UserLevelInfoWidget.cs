/*
 * Shows the player's level, total and next-level experience, a progress bar and a percentage,
 * refreshing on each user-variable update. OnStart caches the labels, records the current points
 * as the baseline, subscribes, and runs the handler once without animation; OnDie unsubscribes.
 */
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class UserLevelInfoWidget : WidgetContainer
{
	tk2dTextMesh levelLabel;
	CustomShader levelBarShader;
	tk2dTextMesh labelTotalPoints;
	tk2dTextMesh labelNextLevel;
	tk2dTextMesh labelExpAdded;
	/// <summary>
	/// Holds the last seen UserPoints total, which each update compares against to find how many
	/// points were gained.
	/// </summary>
	long expAdded = 0;
	tk2dTextMesh labelExpPercentage;
	public bool UseDefaultColors = true;

	#region Awake
	#endregion

	#region Start
	protected override void OnStart()
	{
		base.OnStart();

		levelLabel = GetChildLabel("levelStarLabel"); //LVL
		labelExpPercentage = GetChildLabel("levelUpPercentage");//NEXT LEVEL EXP (to update)
		labelTotalPoints = GetChildLabel("LabelTotalPoints");//TOTAL EXP
		labelNextLevel = GetChildLabel("LabelNextLevel");//NEXT LEVEL EXP
		labelExpAdded = GetChildLabel("LabelExpAdded");//EXP ADDED

		if (labelExpAdded)
		{
			labelExpAdded.SetActive(false);
		}

		// Set before the first handler call, so the initial refresh finds no difference and opens
		// no popup.
		expAdded = gameClient.Player.UserVariables.UserPoints;

		// Removing before adding avoids a double subscription.
		gameClient.Player.OnUserVariablesUpdated -= OnUserVariablesUpdated;
		gameClient.Player.OnUserVariablesUpdated += OnUserVariablesUpdated;
		OnUserVariablesUpdated(false);
	}
	#endregion Start

	#region Destroy
	protected override void OnDie()
	{
		if (gameClient != null)
		{
			gameClient.Player.OnUserVariablesUpdated -= OnUserVariablesUpdated;
		}

		base.OnDie();
	}
	#endregion Destroy

	#region Events Handlers
	void OnUserVariablesUpdated(bool animate)
	{
		if (gameClient.Player.UserVariables != null &&
			TaldaRio.PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance != null)
		{
			if (levelLabel)
			{
				levelLabel.text = gameClient.Player.UserVariables.Level.ToString();
			}

			// The shader is looked up on the first update that finds the "levelBarBar" sprite and
			// is reused after that.
			levelBarShader = levelBarShader ?? (GetChildSprite("levelBarBar") ? GetChildSprite("levelBarBar").GetComponent<CustomShader>() : null);
			if (levelBarShader)
			{
				// NextLevelPct is a percentage, so 75 becomes an _Alpha of 0.75.
				levelBarShader.SetParam(new CustomShader.CustomParam("_Alpha", CustomShader.ParamType.Float, TaldaRio.PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Player.UserVariables.NextLevelPct / 100f));
				if (UseDefaultColors)
				{
					// Colour channels are given as 0–255 values divided by 255; the second colour
					// is opaque white.
					levelBarShader.SetParam(new CustomShader.CustomParam("_FirstColor", CustomShader.ParamType.Color, new Color(132 / 255f, 201 / 255f, 252 / 255f, 255 / 255f)));
					levelBarShader.SetParam(new CustomShader.CustomParam("_SecondColor", CustomShader.ParamType.Color, new Color(255 / 255f, 255 / 255f, 255 / 255f, 255 / 255f)));
				}
				levelBarShader.Dirty = true;
			}

			if (labelTotalPoints)
			{
				labelTotalPoints.text = gameClient.Player.UserVariables.UserPoints.ToStringLocale();
			}

			if (labelNextLevel)
			{
				labelNextLevel.text = gameClient.Player.UserVariables.LevelPointsMax.ToStringLocale();
			}

			if (expAdded != gameClient.Player.UserVariables.UserPoints)
			{
				// A rise from 1200 to 1500 points gives 300; a popup opens only for a gain from a
				// non-zero baseline, and losses just move the baseline.
				var toAdd = gameClient.Player.UserVariables.UserPoints - expAdded;
				var positive = toAdd > 0;

				//Add animation
				if (expAdded != 0 && positive)
				{
					gameClient.OpenPopupCurrencyAdded(CurrencyType.Exp, (int) (gameClient.Player.UserVariables.UserPoints - expAdded));
				}

				expAdded = gameClient.Player.UserVariables.UserPoints;
			}

			if (labelExpPercentage)
			{
				// Shown as the raw percentage with a sign, such as "75%".
				labelExpPercentage.text = TaldaRio.PersistentSingleton<GameClient, ShowInHierarchyNoSpawn>.Instance.Player.UserVariables.NextLevelPct + "%";
			}
		}
	}
	#endregion Events Handlers
}
