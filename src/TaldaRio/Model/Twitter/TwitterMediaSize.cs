/*
 * Wraps one size variant of a media item, exposing its width, height and resize values with zero
 * defaults. Its Type stays medium until the owning media entity assigns it by position.
 */
using Sfs2X.Entities.Data;
using TaldaRio.Extensions;

namespace TaldaRio.Model.Twitter
{
    public class TwitterMediaSize : SFSObjectWrapper<TwitterMediaSize>
    {
        public TwitterMediaSize(object obj) : base(obj) {
            Type = TwitterMediaSizeType.medium;
        }

        public enum TwitterMediaSizeType
        {
            thumb,
            small,
            medium,
            large
        }

        public int Width { get { return GetInt("width", 0); } }

        public int Height { get { return GetInt("height", 0); } }

        public int Resize { get { return GetInt("resize", 0); } }

        /// <summary>
        /// Returns 0 when the height is zero or negative instead of dividing; e.g. 1200 by 600
        /// gives 2.
        /// </summary>
        public float AspectRation { get { return Height <= 0 ? 0 : (float)Width / Height; } }

        public TwitterMediaSizeType Type { get; private set; }

        public void SetType(TwitterMediaSizeType type)
        {
            Type = type;
        }
    }
}
