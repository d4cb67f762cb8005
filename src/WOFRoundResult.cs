/*
 * Wraps a round's outcome: the per-player results are converted in UpdateObject into
 * PlayerResults, while Points is read on each access; ToString lists each player result by its
 * index for debugging.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;

public class WOFRoundResult : SFSObjectWrapper<WOFRoundResult>
{
  public WOFRoundResult(object obj) : base(obj){}

  public List<WOFPlayerResult> PlayerResults { get; set; }
  public int Points { get { return GetInt("points", 0); } }

  public override void UpdateObject()
  {
    base.UpdateObject();
    PlayerResults = WOFPlayerResult.CreateFromArray(GetCollection("playerResults", new SFSArray()));
  }

  public override string ToString()
  {
    var me = "WOFRoundResult:\n - PlayerResults(" + PlayerResults.Count + "):";
    for (var i = 0; i < PlayerResults.Count; i++)
    {
      me += "\n\t[" + i + "]: " + PlayerResults[i];
    }
    me += "\n - Points: " + Points;
    return me;
  }
}
