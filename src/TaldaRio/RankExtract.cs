using Sfs2X.Entities.Data;

namespace TaldaRio
{
    /// <summary>
    /// A user summary sent as a ranking row.
    /// </summary>
    public class RankExtract
    {
        private readonly ISFSArray row;

        public RankExtract(ISFSArray row)
        {
            this.row = row;
        }
    }
}
