/*
 * Wraps a campaign's graphic resources object with no typed fields; ToString prints GetDump.
 */
namespace TaldaRio.Model.Campaign
{
    public class GraphicResourcesData : SFSObjectWrapper<GraphicResourcesData>
    {
        public GraphicResourcesData(object obj) : base(obj) { }

        public override string ToString()
        {
            return GetDump();
        }
    }
}
