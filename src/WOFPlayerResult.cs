/// <summary>
/// Read-only view of one player's outcome in a round, where every property reads its key on each
/// access; Id defaults to byte.MaxValue, so a missing id reads as 255, and ToString builds an
/// indented debug listing.
/// </summary>
public class WOFPlayerResult : SFSObjectWrapper<WOFPlayerResult>
{
  public WOFPlayerResult(object obj) : base(obj) { }

  public byte Id { get { return GetByte("id", byte.MaxValue); } }
  public int Points { get { return GetInt("points", 0); } }
  public bool Resolve { get { return GetBool("resolve", false); } }
  public bool Winner { get { return GetBool("winner"); } }

  public override string ToString()
  {
    return "\n\t\t - Id: " + Id + "\n\t\t - Points: " + Points + "\n\t\t - Resolve: " + Resolve + "\n\t\t - Winner: " + Winner;
  }
}
