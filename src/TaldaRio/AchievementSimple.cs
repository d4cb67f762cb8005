using System.Collections.Generic;
using Sfs2X.Entities.Data;

namespace TaldaRio
{
    /// <summary>
    /// An achievement won, as pushed by lobby.achievement and shown in a toast.
    /// </summary>
    public class AchievementSimple : SFSObjectWrapper<AchievementSimple>
    {
        public AchievementSimple(object obj) : base(obj) { }

        public string Title { get { return GetString("title", string.Empty); } }
        public string Description { get { return GetString("description", string.Empty); } }
        public string ImageUrl { get { return GetString("image", string.Empty); } }
        public int Points { get { return GetInt("points", 0); } }

        /// <summary>
        /// Shared on Facebook without asking the player.
        /// </summary>
        public bool DirectShare { get { return GetBool("directShare", false); } }

        public List<Benefit> benefits;

        public override void UpdateObject()
        {
            base.UpdateObject();
            benefits = SFSObjectWrapper<Benefit>.CreateFromArray(GetCollection("benefits", new SFSArray()));
        }
    }
}
