/*
 * Calls the game host's campaign endpoints over HTTP. GetCampaign sends a GET for a decision
 * point, with the client data and user id as parameters, and passes back either the raw JSON or
 * the error. PostDecision and PostShow send forms through the shared Post method, which logs a
 * failure but passes no result to the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TalsaVik.Actors.Campaign;

namespace TaldaRio
{
    /// <summary>
    /// Campaigns v2 backend: the campaign served at a decision point, and what the user saw and decided.
    /// </summary>
    public static class CampaignApiRequests
    {
        public static void GetCampaign(CampaignManager.DecisionPoint decisionPoint, Hashtable clientData, Action<string> onJson, Action<string> onError)
        {
            Dictionary<string, string> urlParams = new Dictionary<string, string>();
            // Client data is optional, and each value is turned into a string. Convert.ToString
            // gives an empty string for a null value.
            if (clientData != null)
            {
                foreach (DictionaryEntry entry in clientData)
                {
                    urlParams[entry.Key.ToString()] = Convert.ToString(entry.Value);
                }
            }
            // idUser is written after the client data, so it overrides a client key with the same
            // name.
            urlParams["idUser"] = GameClient.Instance.IdUser.ToString();

            string url = BaseAuthentication.ExtraParams.AddToUrl(string.Format("{0}/api/campaigns/{1}/decisionPoint/{2}", ProjectSettings.GetGameHost(), ProjectSettings.GetGameName(), decisionPoint));
            HTTPClient.GetInstance().Get(url, urlParams, (response) =>
            {
                if (response.HasError)
                {
                    onError(response.Error);
                }
                else
                {
                    // A reply without data is passed on as "{}", an empty JSON object.
                    onJson(response.HasData ? response.Data : "{}");
                }
            });
        }

        public static void PostDecision(ActionDecision actionDecision, ActionDecisionType decisionType)
        {
            // The decision type is sent by its name in the "decision" field.
            Post("decision", actionDecision, decisionType.ToString());
        }

        public static void PostShow(ActionDecision actionDecision)
        {
            Post("show", actionDecision, null);
        }

        private static void Post(string path, ActionDecision actionDecision, string decision)
        {
            Dictionary<string, string> formData = new Dictionary<string, string>
            {
                { "idUser", GameClient.Instance.IdUser.ToString() },
                { "idDecision", actionDecision.Id.ToString() }
            };
            // A show post has no decision field.
            if (decision != null)
            {
                formData.Add("decision", decision);
            }

            string url = string.Format("{0}/api/campaigns/{1}/{2}", ProjectSettings.GetGameHost(), ProjectSettings.GetGameName(), path);
            // The request is not awaited by the caller, and a failure is only logged, with the
            // path and the decision id.
            HTTPClient.GetInstance().SendForm(url, formData, null, (response) =>
            {
                if (response.HasError)
                {
                    PSLog.W(CommonLogCategories.Campaigns)(PSLog.Format("Failed to post campaign {0} of decision {1}: {2}", path, actionDecision.Id, response.Error));
                }
            });
        }
    }
}
