/// <summary>
/// Wraps one wheel segment: Amount and Position are read on each access, while Type and the nested
/// RandomPrize are decoded once in UpdateObject. The Is* flags each compare Type to one enum value,
/// and SamePrize compares two segments field by field, recursing into nested prizes.
/// </summary>
public class WOFPrize : SFSObjectWrapper<WOFPrize>
{
  public enum PrizeType
  {
    Points = 1,
    Bankrupt = 2,
    LoseTurn = 3,
    Wild = 4,
    Mul2 = 5,
    Div2 = 6,
    Random = 7
  }

  public WOFPrize(object obj) : base(obj) { }

  public int Amount { get { return GetInt("amount", 0); } }
  public PrizeType Type { get; private set; }
  public int Position { get { return GetInt("position", 0); } }
  public WOFPrize RandomPrize { get; private set; }

  public bool IsPoints { get { return Type == PrizeType.Points; } }
  public bool IsBankrupt { get { return Type == PrizeType.Bankrupt; } }
  public bool IsLoseTurn { get { return Type == PrizeType.LoseTurn; } }
  public bool IsWild { get { return Type == PrizeType.Wild; } }
  public bool IsMul2 { get { return Type == PrizeType.Mul2; } }
  public bool IsDiv2 { get { return Type == PrizeType.Div2; } }
  public bool IsRandom { get { return Type == PrizeType.Random; } }

  public override void UpdateObject()
  {
    base.UpdateObject();
    RandomPrize = CreateOrNull(GetObject("randomPrize"));
    // A missing prizeType defaults to Points.
    Type = GetEnum<PrizeType>("prizeType", PrizeType.Points);
  }

  public bool SamePrize(WOFPrize other)
  {
    // A null other fails at the first check; two null RandomPrize values count as equal, otherwise
    // the nested prizes are compared recursively.
    return other != null &&
           Amount == other.Amount &&
           Type == other.Type &&
           Position == other.Position &&
           (RandomPrize == null ? other.RandomPrize == null : RandomPrize.SamePrize(other.RandomPrize));
  }
}
