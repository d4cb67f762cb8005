/*
 * Wraps a campaign action record. Id, name, timing and visibility fields are read from the
 * underlying object on every access, while type, command, content, multipliers, graphic resources
 * and translations are parsed only in UpdateObject and keep those values until it runs again.
 * ToString prints both kinds for logging.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TaldaRio.Extensions;

namespace TaldaRio.Model.Campaign
{
    public class ActionData : SFSObjectWrapper<ActionData>
    {
        public ActionData(object obj) : base(obj) { }

        public int Id { get { return GetInt("id", -1); } }
        public ActionType Type { get; private set; }
        public string Name { get { return GetString("name", string.Empty); } }
        public long RepeatShow { get { return GetLong("repeatShow", -1); } }
        public string TimeShow { get { return GetString("timeShow", string.Empty); } }
        public bool Visible { get { return GetBool("visible", false); } }
        public long VisibleTime { get { return GetLong("visibleTime", -1); } }
        public ActionCommandData ActionCommand { get; private set; }
        public Hashtable Content { get; private set; }
        public Hashtable Multipliers { get; private set; }
        public int MultiplierDuration { get { return GetInt("multiplierDuration", -1); } }

        public GraphicResourcesData GraphicResources;
        public Dictionary<string, ActionTranslationData> Translations;

        /// <summary>
        /// Runs the base update first, then rebuilds the parsed members; an empty Hashtable is the
        /// default for each object lookup, and Content or Multipliers end up null when the stored
        /// value is not a Hashtable.
        /// </summary>
        public override void UpdateObject()
        {
            base.UpdateObject();

            Type = this.GetEnum<ActionType>("type", ActionType.UNDEFINED);
            ActionCommand = SFSObjectWrapper<ActionCommandData>.CreateOrNull(GetObject("actionCommand", new Hashtable()));

            GraphicResources = SFSObjectWrapper<GraphicResourcesData>.CreateOrNull(GetObject("graphicResources", new Hashtable()));
            Content = GetObject("content", new Hashtable()) as Hashtable;
            Multipliers = GetObject("multipliers", new Hashtable()) as Hashtable;

            // A new dictionary replaces the old one on every update, so stale keys do not survive;
            // each entry's key is taken as a string and its value wrapped by CreateOrNull.
            Translations = new Dictionary<string, ActionTranslationData>();
            Hashtable translationsObject = GetObject("translations", new Hashtable()) as Hashtable;
            foreach (DictionaryEntry entry in translationsObject)
            {
                Translations.Add(entry.Key as string, SFSObjectWrapper<ActionTranslationData>.CreateOrNull(entry.Value));
            }
        }

        public override string ToString()
        {
            var translations = new StringBuilder();
            // Each translation is appended as [key: value] followed by a comma, including after
            // the last pair.
            foreach (KeyValuePair<string, ActionTranslationData> kvp in Translations)
            {
                translations.AppendFormat("[{0}: {1}],", kvp.Key, kvp.Value);
            }

            return string.Format("[id: {0}, type: {1}, name: {2}, repeatShow: {3}, timeShow: {4}, visible: {5}, visibleTime: {6}, actionCommand: {7}, content: {8}, multipliers: {9}, multiplierDuration: {10}, graphicResources: {11}, translations: {12}]"
                , Id
                , Type
                , Name
                , RepeatShow
                , TimeShow
                , Visible
                , VisibleTime
                , ActionCommand
                , Content
                , Multipliers
                , MultiplierDuration
                , GraphicResources
                , translations);
        }
    }
}
