using System.Collections;
using TaldaRio.Model.Campaign;

namespace TalsaVik.Actors.Campaign
{
    /// <summary>
    /// One step of a campaign: the action shown to the user and, for each decision type, the id of the next step.
    /// </summary>
    public class ActionDecision : SFSObjectWrapper<ActionDecision>
    {
        public ActionDecision(object obj) : base(obj) { }

        public int Id { get { return GetInt("id", -1); } }

        public ActionData Action { get; private set; }

        public ActionType Type { get { return Action.Type; } }

        public int NextDecisionId(ActionDecisionType decisionType)
        {
            return GetInt(decisionType.ToString().ToLower(), -1);
        }

        public override void UpdateObject()
        {
            base.UpdateObject();

            Action = SFSObjectWrapper<ActionData>.CreateOrNull(GetObject("action", new Hashtable()));
        }

        public override string ToString()
        {
            return string.Format("[id: {0}, accept: {1}, reject: {2}, action: {3}]",
                Id, NextDecisionId(ActionDecisionType.ACCEPT), NextDecisionId(ActionDecisionType.REJECT), Action);
        }
    }
}
