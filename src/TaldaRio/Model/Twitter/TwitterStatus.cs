/*
 * Wraps one status: UpdateObject rebuilds the author, the entity list and the reply flag from the
 * underlying object. Entities hold media items first and URL items second. GetText runs each
 * entity's Replace over the raw text in that order. GetFirstValidEntity uses the same order, so a
 * valid photo is preferred over any URL entity.
 */
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;
using TaldaRio.Extensions;

namespace TaldaRio.Model.Twitter
{
    public class TwitterStatus : SFSObjectWrapper<TwitterStatus>
    {
        public TwitterUser User;
        public List<ITwitterEntity> Entities = new List<ITwitterEntity>();

        public TwitterStatus(object obj) : base(obj) {}

        public long ID { get { return GetLong("id", -1L); } }

        public string RawText { get { return GetString("text", string.Empty); } }

        public bool IsValid { get; private set; }

        public override void UpdateObject()
        {
            base.UpdateObject();
            User = TwitterUser.CreateOrNull(GetObject("user", new SFSObject()));

            // Cleared first so repeated updates do not duplicate entities; the media-then-URL
            // order drives both text replacement and first-valid lookup.
            Entities.Clear();
            Entities.AddRange(TwitterMediaEntity.CreateFromArray(GetCollection("mediaEntities", new SFSArray())).ToArray());
            Entities.AddRange(TwitterURLEntity.CreateFromArray(GetCollection("urlEntities", new SFSArray())).ToArray());

            // True only when the reply status id, the reply user id and the reply screen name are
            // all present, i.e. the status is a reply.
            IsValid = (GetLong("inReplyToStatusId", -1L) != -1L)
                      &&
                      (GetLong("inReplyToUserId", -1L) != -1L)
                      &&
                      (!string.IsNullOrEmpty(GetString("inReplyToScreenName", string.Empty)));
        }

        public string GetText()
        {
            var raw = RawText;
            foreach (var entity in Entities)
                raw = entity.Replace(raw);
            // Each Replace receives the previous entity's output; trimming removes whitespace left
            // at the ends after replacement.
            return raw.Trim();
        }

        public ITwitterEntity GetFirstValidEntity()
        {
            return Entities.FirstOrDefault(entity => entity.IsValid());
        }

        public string GetStatusURL()
        {
            // Builds the public status page address from the author's screen name and this
            // status's ID.
            return string.Format("https://twitter.com/{0}/status/{1}", User.ScreenName, ID);
        }

        public void OpenInBrowser()
        {
            Utils.OpenInWebView(GetStatusURL(), false, true, true);
        }
    }
}
