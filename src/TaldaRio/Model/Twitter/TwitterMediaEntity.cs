/*
 * Wraps one media item from a status's data object, mapping its type string to an enum and
 * building its list of size variants on each UpdateObject. A caller then passes a display width to
 * CalcBestSize, which picks the size whose width is closest. GetSizeType and GetRemoteResource
 * read that choice and fall back to medium when no size was picked.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio.Model.Twitter
{
    public class TwitterMediaEntity : TwitterEntity<TwitterMediaEntity>
    {

        public enum MediaEntityType
        {
            Photo,
            Video,
            Gif,
            Unknown
        }

        public TwitterMediaEntity(object obj) : base(obj) { }

        public string Url { get { return GetString("mediaURLHttps", string.Empty); } }

        public long ID { get { return GetLong("id", -1L); } }

        public List<TwitterMediaSize> Sizes { get; private set; }
        public TwitterMediaSize BestSize { get; private set; }
        /// <summary>
        /// Set only by UpdateObject; any type string other than the three listed becomes Unknown.
        /// </summary>
        public MediaEntityType Type;

        public override void UpdateObject()
        {
            base.UpdateObject();
            switch (GetString("type", string.Empty))
            {
                case "photo":
                    Type = MediaEntityType.Photo;
                    break;
                case "video":
                    Type = MediaEntityType.Video;
                    break;
                case "animated_gif":
                    Type = MediaEntityType.Gif;
                    break;
                default:
                    Type = MediaEntityType.Unknown;
                    break;
            }

            Sizes = TwitterMediaSize.CreateFromArray(GetCollection("sizes", new SFSArray()));

            // Sizes are typed by position, so the i-th array element gets the i-th enum value
            // (thumb, small, medium, large); this only holds when the counts match, otherwise
            // every size keeps its constructor default of medium.
            var sizeCount = Utils.GetName<TwitterMediaSize.TwitterMediaSizeType>().Length;
            if (Sizes.Count == sizeCount)
                for (int i = 0; i < sizeCount; i++)
                    Sizes[i].SetType((TwitterMediaSize.TwitterMediaSizeType) i);
            else
                PSLog.E((string)null, true)("TwitterMediaSize.TwitterMediaSizeType has different sizes as expected, adjust TwitterMediaSize.TwitterMediaSizeType to https://dev.twitter.com/overview/api/entities-in-twitter-objects#media");
        }

        public override bool IsValid()
        {
            // Only photos count as valid, so videos and gifs are skipped by
            // TwitterStatus.GetFirstValidEntity.
            return base.IsValid() && Type == MediaEntityType.Photo;
        }

        public override string GetRemoteResource()
        {
            // Joins the address and size name with a colon, e.g. "<url>:large".
            return string.Format("{0}:{1}", Url, GetSizeType());
        }

        public TwitterMediaSize.TwitterMediaSizeType GetSizeType()
        {
            return BestSize == null ? TwitterMediaSize.TwitterMediaSizeType.medium : BestSize.Type;
        }


        /// <summary>
        /// Picks the size with the smallest absolute width difference, keeping the earlier one on
        /// ties; e.g. width 500 against widths 150, 340, 600, 1024 gives diffs 350, 160, 100, 524,
        /// so 600 wins. An empty list leaves BestSize null and returns false.
        /// </summary>
        public bool CalcBestSize(float width)
        {
            TwitterMediaSize closest = null;
            float closestDiff = int.MaxValue;
            foreach (var size in Sizes)
            {
                var diff = Mathf.Abs(width - size.Width);
                if (closest == null || diff < closestDiff)
                {
                    closest     = size;
                    closestDiff = diff;
                }
            }
            BestSize = closest;
            return BestSize != null;
        }


    }
}
