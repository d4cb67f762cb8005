/*
 * Steps a user through a campaign's chain of action decisions. It starts at the first decision in
 * the data, or at none when the list is empty. Each DecisionWasMade call may run the current
 * action's command, then moves to the decision whose id the current one gives for that answer.
 */
using System.Collections;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Model.Campaign;

namespace TalsaVik.Actors.Campaign
{
    /// <summary>
    /// A served campaign: walks its action decisions as the user accepts or rejects them.
    /// </summary>
    public class Campaign
    {
        private readonly List<ActionDecision> decisions;
        /// <summary>
        /// Base parameters for every command run. It is never null, because an empty table replaces
        /// a null argument.
        /// </summary>
        private readonly Hashtable clientData;

        public ActionDecision CurrentDecision { get; private set; }

        public Campaign(CampaignData data, Hashtable clientData)
        {
            decisions = data.Decisions;
            this.clientData = clientData ?? new Hashtable();
            CurrentDecision = decisions.Count > 0 ? decisions[0] : null;
        }

        public List<ActionDecision> HtmlActionDecisions
        {
            get { return decisions.FindAll(decision => decision.Type == ActionType.HTML); }
        }

        public bool HasHtmlActionDecisions
        {
            get { return decisions.Exists(decision => decision.Type == ActionType.HTML); }
        }

        public ActionDecision FindActionDecisionById(int id)
        {
            return decisions.Find(decision => decision.Id == id);
        }

        /// <summary>
        /// Runs the current action's command when accepted and moves to the next decision; null when the campaign ends.
        /// </summary>
        public ActionDecision DecisionWasMade(ActionDecisionType decisionType, Hashtable decisionData)
        {
            ActionData action = CurrentDecision.Action;
            // Only an accepted decision whose command has a name runs anything; a rejection just
            // advances.
            if (decisionType == ActionDecisionType.ACCEPT && !string.IsNullOrEmpty(action.ActionCommand.Name))
            {
                // Copying keeps the shared client data unchanged while decision data overrides it.
                // For example, client {a:1} with decision {a:2,b:3} gives {a:2,b:3}.
                Hashtable commandData = new Hashtable(clientData);
                if (decisionData != null)
                {
                    foreach (DictionaryEntry entry in decisionData)
                    {
                        commandData[entry.Key] = entry.Value;
                    }
                }

                CampaignCommandProcessor.ProcessCommand(action.ActionCommand.Name, action.Content, commandData);
            }

            // An id that matches no decision makes Find return null, which ends the campaign.
            // Callers must stop once null is returned, since the next call reads
            // CurrentDecision.Action.
            CurrentDecision = FindActionDecisionById(CurrentDecision.NextDecisionId(decisionType));
            return CurrentDecision;
        }
    }
}
