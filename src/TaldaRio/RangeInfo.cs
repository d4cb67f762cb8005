namespace TaldaRio
{
    /// <summary>
    /// A loyalty or status range of the lobby.listRanges reply.
    /// </summary>
    public class RangeInfo : SFSObjectWrapper<RangeInfo>
    {
        public RangeInfo(object obj) : base(obj) { }
    }
}
