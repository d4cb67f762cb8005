/*
 * Reads game settings from a wrapped SmartFoxServer data object: prices, limits, flags and
 * language are fetched from it on each access, while the letter sets and wheel prizes are
 * converted in UpdateObject and cached in properties that only UpdateObject sets.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;

public class WOFPersistentStatus : SFSObjectWrapper<WOFPersistentStatus>
{
  public WOFPersistentStatus(object obj) : base(obj) { }

  /// <summary>
  /// Uses the locale library's fallback code as the default when the object has no lang entry.
  /// </summary>
  public string Lang { get { return GetString("lang", TaldaRio.LocaleCodes.GetFallbackLocaleCode()); } }

  public char[] Consonants { get; private set; }
  public char[] Vowels { get; private set; }

  public int VowelPrice { get { return GetInt("vowelPrice", 0); } }
  public int PanelPrice { get { return GetInt("panelPrice", 0); } }
  public int PanelPenalty { get { return GetInt("panelPenalty", 0); } }
  public int MaxSpinsPerTurn { get { return GetInt("maxSpinsPerTurn", 0); } }
  public int SuperStrengthCoins { get { return GetInt("superStrengthCoins", 0); } }
  public bool EndTurnOnFailRepeatedChar { get { return GetBool("endTurnOnFailRepeatedChar", false); } }

  public List<WOFPrize> Wheel { get; private set; }

  /// <summary>
  /// Determines if we should get new turn messages every time we hit a poor prize or only one
  /// per panel resolve as we used to.
  /// </summary>
  public bool ResolveOnLastSpin { get { return GetBool("resolveOnLastSpin", false); } }

  public override void UpdateObject()
  {
    base.UpdateObject();
    Consonants = TransformToCharArray(GetStringArray("consonants", new string[]{}));
    Vowels = TransformToCharArray(GetStringArray("vowels", new string[]{}));
    Wheel = WOFPrize.CreateFromArray(GetCollection("wheel", new SFSArray()));
  }

  private static char[] TransformToCharArray(string[] stringArray)
  {
    var charArray = new char[stringArray.Length];
    for (var i = 0; i < stringArray.Length; i++)
    {
      // Only the first character of each string is kept, so {"b","ch"} becomes {'b','c'}; each
      // element must be a non-empty string, or indexing throws.
      charArray[i] = stringArray[i].ToCharArray()[0];
    }
    return charArray;
  }
}
