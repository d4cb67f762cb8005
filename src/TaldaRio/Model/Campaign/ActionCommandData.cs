/*
 * Wraps a campaign action's command object, reading id, name and version as strings that default
 * to empty, and formats the three for logging.
 */
namespace TaldaRio.Model.Campaign
{
    public class ActionCommandData : SFSObjectWrapper<ActionCommandData>
    {
        public ActionCommandData(object obj) : base(obj) { }

        public string Id { get { return GetString("id", string.Empty); } }
        public string Name { get { return GetString("name", string.Empty); } }
        public string Version { get { return GetString("version", string.Empty); } }

        public override string ToString()
        {
            return string.Format("[id: {0}, name: {1}, version: {2}]", Id, Name, Version);
        }
    }
}
