/// <summary>
/// Read-only view of one player's running state, covering points, wilds, points held before a
/// bankrupt and consecutive spins, each read from the wrapped object on access with zero or false
/// as default.
/// </summary>
public class WOFPlayerStatus : SFSObjectWrapper<WOFPlayerStatus>
{
  public WOFPlayerStatus(object obj) : base(obj) { }

  public int Id { get { return GetInt("id", 0); } }
  public int Points { get { return GetInt("points", 0); } }
  public int Wilds { get { return GetInt("wilds", 0); } }
  public int PointsBeforeBankrupt { get { return GetInt("pointsBeforeBankrupt", 0); } }
  public bool SuperWild { get { return GetBool("superWild", false); } }
  public int ConsecutiveSpins { get { return GetInt("consecutiveSpins", 0); } }
}
