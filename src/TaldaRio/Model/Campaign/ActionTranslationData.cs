/*
 * Wraps a campaign's action translation object with no typed fields; ToString prints GetDump.
 */
namespace TaldaRio.Model.Campaign
{
    public class ActionTranslationData : SFSObjectWrapper<ActionTranslationData>
    {
        public ActionTranslationData(object obj) : base(obj) { }

        public override string ToString()
        {
            return GetDump();
        }
    }
}
