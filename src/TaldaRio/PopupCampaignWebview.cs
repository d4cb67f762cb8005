using System;
using System.Collections.Generic;
using TalsaVik.Actors.Campaign;
using UnityEngine;

namespace TaldaRio
{
	/// <summary>
	/// HTML campaign: the page shows each action decision it is asked for, and answers with the message
	/// "decision" (id, type = ACCEPT/REJECT) when the player chooses.
	/// </summary>
	public class PopupCampaignWebview : PopupWebview
	{
		/// <summary>
		/// Null until the page finishes loading, then whether it loaded.
		/// </summary>
		private bool? loaded;
		private ActionDecision pendingDecision;
		private Action<bool> pendingResult;

		protected override void ConfigureWidgetWebview(Transform box, bool transparent)
		{
			base.ConfigureWidgetWebview(box, transparent);
			widgetWebview.OnWebViewLoadComplete += (_, success, __) =>
			{
				loaded = success;
				AnswerPendingDecision();
			};
			widgetWebview.OnMessageReceived += HandleMessageReceived;
		}

		/// <summary>
		/// Asks the page to show the decision; the result tells whether it could (the page loaded).
		/// </summary>
		public void ShowActionDecision(ActionDecision actionDecision, Action<bool> onResult)
		{
			pendingDecision = actionDecision;
			pendingResult = onResult;
			AnswerPendingDecision();
		}

		private void AnswerPendingDecision()
		{
			// A decision asked for before the load waits here until the load completes. One asked
			// for after it is answered at once.
			if (!loaded.HasValue || pendingResult == null)
			{
				return;
			}
			// After a failed load the page is not asked, but the result is still given (false).
			if (loaded.Value)
			{
				widgetWebview.EvaluatingJavascript(string.Format("showActionDecision({0})", pendingDecision.Id));
			}
			// Cleared before the call, so each result is given once and a ShowActionDecision made
			// from onResult keeps its own.
			var onResult = pendingResult;
			pendingResult = null;
			onResult(loaded.Value);
		}

		/// <summary>
		/// Leaving the page rejects the decision it shows, once it shows one.
		/// </summary>
		public override bool OnBackButtonPressed()
		{
			if (pendingDecision != null)
			{
				// A load completing later no longer answers.
				pendingResult = null;
				PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.DecisionWasMade(pendingDecision.Id, ActionDecisionType.REJECT);
			}
			return true;
		}

		private void HandleMessageReceived(string message, Dictionary<string, string> parameters)
		{
			if (message == "decision")
			{
				// int.Parse and Enum.Parse throw on a missing or bad id or type. The type ignores
				// case, e.g. "accept".
				PersistentSingleton<CampaignManager, ShowInHierarchy>.Instance.DecisionWasMade(int.Parse(parameters["id"]),
					(ActionDecisionType)Enum.Parse(typeof(ActionDecisionType), parameters["type"], true));
			}
		}
	}
}
