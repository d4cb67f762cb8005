/*
 * Wraps a server object for one mystery prize at a grid position, with its benefit and a local
 * collected flag that hides the prize once set.
 */
using Sfs2X.Entities.Data;
using System;

public class WOFMysteryPrize : SFSObjectWrapper<WOFMysteryPrize>
{
	public WOFMysteryPrize(object obj) : base(obj)
{
}

	/// <summary>
	/// A missing position defaults to -1, which IsValid treats as not shown.
	/// </summary>
	public int PositionX
{
    get { return GetInt("positionX", -1); }
}

public int PositionY
{
    get { return GetInt("positionY", -1); }
}

public Benefit Benefit { get; private set; }

public bool IsCollected { get; private set; }

/// <summary>
/// Returns true if this mystery prize is still visible.
/// </summary>
public bool IsValid
{
    get
    {
        return !IsCollected && PositionX >= 0 && PositionY >= 0;
    }
}

public override void UpdateObject()
{
    base.UpdateObject();
    Benefit = SFSObjectWrapper<Benefit>.CreateOrNull(GetObject("benefit", null));
}

public void Collect()
{
    IsCollected = true;
}

public override string ToString()
{
    return String.Format("[x:{0}, y:{1}]: {2} - {3}", PositionX, PositionY, Benefit, GetDump());
}
}
