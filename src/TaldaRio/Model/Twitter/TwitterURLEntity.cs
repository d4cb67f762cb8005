/*
 * Treats a URL entity as an image link when its expanded URL ends in .jpg or .png, and rewrites
 * tweet text so the link shows a shortened display form.
 */
using Sfs2X.Entities.Data;
using TaldaRio.Extensions;

namespace TaldaRio.Model.Twitter
{
    public class TwitterURLEntity : TwitterEntity<TwitterURLEntity>
    {
        public enum URLEntityType
        {
            Image,
            Unknown
        }

        public TwitterURLEntity(object obj) : base(obj) { }

        public string Url { get { return GetString("expandedURL", string.Empty); } }

        public string DisplayUrl { get; private set; }

        public URLEntityType Type;

        /// <summary>
        /// Type and DisplayUrl are computed here from the current data, so they only reflect that
        /// data after this has run.
        /// </summary>
        public override void UpdateObject()
        {
            base.UpdateObject();
            if (Url.EndsWith(new[] { ".jpg", ".png" }, System.StringComparison.InvariantCultureIgnoreCase))
                Type = URLEntityType.Image;
            else
                Type = URLEntityType.Unknown;

            var display = GetString("displayURL", string.Empty);
            DisplayUrl = !Url.EndsWith(display, System.StringComparison.Ordinal) ? string.Format("{0}...", display) : display;
        }


        public override string Replace(string original)
        {
            return string.IsNullOrEmpty(Text) ? original : original.Replace(Text, DisplayUrl);
        }


        public override bool IsValid()
        {
            // Only image links count as valid, so any other link is rejected even when it has
            // text.
            return base.IsValid() && Type == URLEntityType.Image;
        }


        public override string GetRemoteResource()
        {
            return Url;
        }
    }
}
