/*
 * Wraps a server object for one character result, exposing its frequency and player, and builds a
 * prize wrapper only when the frequency is positive.
 */
using Sfs2X.Entities.Data;

public class WOFCharResult : SFSObjectWrapper<WOFCharResult>
{
	
public int Frequency
{
    get { return GetInt("frequency", 0); }
}

public int Player
{
    get { return GetInt("player", 0); }
}

public WOFPrize Prize { get; private set; }

public WOFCharResult(object obj) : base(obj)
{
}

public override void UpdateObject()
{
    base.UpdateObject();

    Prize = Frequency > 0 ? SFSObjectWrapper<WOFPrize>.CreateOrNull(GetObject("prize", null)) : null;
}
}
