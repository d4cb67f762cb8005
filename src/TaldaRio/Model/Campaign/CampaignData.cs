/*
 * Wraps a campaign object; UpdateObject rebuilds the typed Decisions list from its "decisions"
 * array, and ToString then prints that list with the id.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TalsaVik.Actors.Campaign;

namespace TaldaRio.Model.Campaign
{
    public class CampaignData : SFSObjectWrapper<CampaignData>
    {
        public CampaignData(object obj) : base(obj) { }

        /// <summary>
        /// Gives -1 when the object has no id.
        /// </summary>
        public int Id { get { return GetInt("id", -1); } }

        /// <summary>
        /// The campaign's action decisions, the first one is where the campaign starts.
        /// </summary>
        public List<ActionDecision> Decisions { get; private set; }

        public override void UpdateObject()
        {
            base.UpdateObject();

            // Decisions stays null until this runs, so ToString needs it to have run first.
            Decisions = SFSObjectWrapper<ActionDecision>.CreateFromArray(GetCollection("decisions", new ArrayList()));
        }

        public override string ToString()
        {
            var decisions = new StringBuilder();
            foreach (ActionDecision decision in Decisions)
            {
                // Every decision gets a trailing comma, the last one included, e.g. "a,b,".
                decisions.AppendFormat("{0},", decision);
            }

            return string.Format("[id: {0}, decisions: {1}]", Id, decisions);
        }
    }
}
