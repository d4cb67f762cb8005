/*
 * Wraps a keyed data object holding one benefit and turns its raw fields into typed values.
 * UpdateObject reads the numeric "t" key into BenefitType and maps the lowercased description
 * string to a BenefitDesc, using a static lookup built on first use. GetValue picks the payload
 * key that fits BenefitType and caches the result, and the typed properties and color helpers read
 * through it. The Is... checks test Description, and for Item benefits the wrapped Item supplies
 * the title, text and equipment types used by the text and giftcard methods.
 */
using System;
using System.Collections.Generic;
using TaldaRio;
using TaldaRio.Extensions;
using UnityEngine;

public class Benefit : SFSObjectWrapper<Benefit>
{
    public Benefit(object obj) : base(obj)
    {
    }

    /// <summary>
    /// Set from key "t" in UpdateObject; a missing key gives -1, which is Unkown.
    /// </summary>
    public BenefitTypeEnum BenefitType { get; private set; }
    /// <summary>
    /// Reset to Unkown on each UpdateObject and replaced only when the lowercased raw description
    /// is found in descriptionLookup.
    /// </summary>
    public BenefitDesc Description { get; private set; }

    public string DescriptionRaw
    {
        get { return GetString("de", string.Empty); }
    }

    /// <summary>
    /// Shared by all instances and filled once, on the first UpdateObject; maps each known
    /// lowercased description to the ordinal the switch below turns into the BenefitDesc of the
    /// same number.
    /// </summary>
    private static Dictionary<string, int> descriptionLookup;
    /// <summary>
    /// Cached payload from GetValue; stays null until a matching BenefitType yields a non-null
    /// result.
    /// </summary>
    private object value;

    public override void UpdateObject()
    {
        base.UpdateObject();

        // An unlisted number yields an enum value that no switch here handles, so GetValue returns
        // null and GetId returns -1.
        BenefitType = (BenefitTypeEnum) GetInt("t", -1);

        // Defaulting first means a description from an earlier update never survives an
        // unrecognized string.
        Description = BenefitDesc.Unkown;

        // Lowercasing makes the match case-insensitive, e.g. "Lobby.Chat.Color" becomes
        // "lobby.chat.color", which resolves to index 10 and so to LobbyChatColor.
        string de = DescriptionRaw.ToLowerInvariant();
        if (de != null)
        {

            if (descriptionLookup == null)
            {

                // Capacity 14 equals the number of entries.
                descriptionLookup = new Dictionary<string, int>(14)
                         {
                             {
                                 "lobby.badge", 0
                             },
                             {
                                 "lobby.multiplicator", 1
                             },
                             {
                                 "lobby.multiplicator.coins", 2
                             },
                             {
                                 "lobby.multiplicator.credits", 3
                             },
                             {
                                 "lobby.coins", 4
                             },
                             {
                                 "lobby.credits", 5
                             },
                             {
                                 "lobby.points", 6
                             },
                             {
                                 "lobby.item", 7
                             },
                             {
                                 "lobby.chat.private", 8
                             },
                             {
                                 "lobby.chat.emoticons", 9
                             },
                             {
                                 "lobby.chat.color", 10
                             },
                             {
                                 "parchis.pawncolor", 11
                             },
                             {
                                 "parchis.pawntype", 12
                             },
                             {
                                 "parchis.killtype", 13
                             }
                         };
            }

            int index;
            // Unknown strings fail TryGetValue and leave Description as Unkown.
            if (descriptionLookup.TryGetValue(de, out index))
            {
                switch (index)
                {
                    case 0:
                        Description = BenefitDesc.LobbyBadge;
                        break;

                    case 1:
                        Description = BenefitDesc.LobbyMultiplicator;
                        break;

                    case 2:
                        Description = BenefitDesc.LobbyMultiplicatorCoins;
                        break;

                    case 3:
                        Description = BenefitDesc.LobbyMultiplicatorCredits;
                        break;

                    case 4:
                        Description = BenefitDesc.LobbyCoins;
                        break;

                    case 5:
                        Description = BenefitDesc.LobbyCredits;
                        break;

                    case 6:
                        Description = BenefitDesc.LobbyPoints;
                        break;

                    case 7:
                        Description = BenefitDesc.LobbyItem;
                        break;

                    case 8:
                        Description = BenefitDesc.LobbyChatPrivate;
                        break;

                    case 9:
                        Description = BenefitDesc.LobbyChatEmoticons;
                        break;

                    case 10:
                        Description = BenefitDesc.LobbyChatColor;
                        break;

                    case 11:
                        Description = BenefitDesc.ParchisPawnColor;
                        break;

                    case 12:
                        Description = BenefitDesc.ParchisPawnType;
                        break;

                    case 13:
                        Description = BenefitDesc.ParchisKillType;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Reads the payload key that matches BenefitType: "d" for Double, "int" for Int, "str" for
    /// String, "g" for Graphic, and "item" wrapped as an Item. Action and Unkown leave value null.
    /// Because the cache test is value == null, a null result, such as CreateOrNull returning null,
    /// is recomputed on every call.
    /// </summary>
    public object GetValue()
    {
        if (value == null)
        {
            switch (BenefitType)
            {
                case BenefitTypeEnum.Double:
                    value = GetDouble("d", 0);
                    break;

                case BenefitTypeEnum.Int:
                    value = GetInt("int", 0);
                    break;

                case BenefitTypeEnum.String:
                    value = GetString("str", string.Empty);
                    break;

                case BenefitTypeEnum.Graphic:
                    value = GetString("g", string.Empty);
                    break;

                case BenefitTypeEnum.Item:
                    value = SFSObjectWrapper<Item>.CreateOrNull(GetObject("item", null));
                    break;
            }
        }

        return value;
    }

    /// <summary>
    /// The Convert-based accessors accept a payload of another type: an Int benefit of 3 read
    /// through DoubleValue gives 3.0, and a null payload gives 0 or an empty string.
    /// </summary>
    public double DoubleValue
    {
        get { return Convert.ToDouble(GetValue()); }
    }

    public int IntValue
    {
        get { return Convert.ToInt32(GetValue()); }
    }

    public string StringValue
    {
        get { return Convert.ToString(GetValue()); }
    }

    public string GraphicValue
    {
        get { return Convert.ToString(GetValue()); }
    }

    public Item ItemValue
    {
        // The as cast returns null for any payload that is not an Item instead of throwing.
        get { return GetValue() as Item; }
    }

    /// <summary>
    /// Trims the stored hex string; for ParchisPawnColor benefits whose trimmed value is a
    /// PawnColorLUT key it converts the mapped hex instead, and in every other case it converts the
    /// trimmed value itself, passing defaultColor to MiscExt.HexToColor.
    /// </summary>
    public Color GetParchisPawnColor(Color defaultColor)
    {
        string hexColor = MiscExt.TrimHexColor(StringValue);
        if (Description == BenefitDesc.ParchisPawnColor && PawnColorLUT.ContainsKey(hexColor))
        {
            return MiscExt.HexToColor(PawnColorLUT[hexColor], defaultColor);
        }
        return MiscExt.HexToColor(hexColor, defaultColor);
    }

    /// <summary>
    /// Unlike GetParchisPawnColor, the raw StringValue goes to MiscExt.HexToColorHTML with no
    /// trimming or table lookup.
    /// </summary>
    public Color GetColorValue(Color defaultColor)
    {
        return MiscExt.HexToColorHTML(StringValue, defaultColor);
    }

    /// <summary>
    /// Returns key "id" (default 0) for the five value-bearing types and -1 for Action, Unkown or
    /// any other type value.
    /// </summary>
    public int GetId()
    {
        switch (BenefitType)
        {
            case BenefitTypeEnum.Graphic:
            case BenefitTypeEnum.Int:
            case BenefitTypeEnum.String:
            case BenefitTypeEnum.Item:
            case BenefitTypeEnum.Double:
                return GetInt("id", 0);

            default:
                return -1;
        }
    }

    public bool IsCoins()
    {
        return Description == BenefitDesc.LobbyCoins;
    }

    public bool IsCredits()
    {
        return Description == BenefitDesc.LobbyCredits;
    }

    public bool IsPoints()
    {
        return Description == BenefitDesc.LobbyPoints;
    }

    /// <summary>
    /// Also requires a resolved Item payload, so the methods below can dereference ItemValue once
    /// this check passes.
    /// </summary>
    public bool IsItem()
    {
        return Description == BenefitDesc.LobbyItem && ItemValue != null;
    }

    public bool IsChatColor()
    {
        return Description == BenefitDesc.LobbyChatColor;
    }

    public bool IsMultiplicator()
    {
        return Description == BenefitDesc.LobbyMultiplicator;
    }

    public bool IsMultiplicatorCoins()
    {
        return Description == BenefitDesc.LobbyMultiplicatorCoins;
    }

    public bool IsMultiplicatorCredits()
    {
        return Description == BenefitDesc.LobbyMultiplicatorCredits;
    }

    /// <summary>
    /// True when any of the item's equipment types starts with "giftcard"; non-item benefits always
    /// give false.
    /// </summary>
    public bool IsGiftcard()
    {
        if (IsItem())
        {
            string[] equipmentTypes = ItemValue.EquipmentTypes;
            return Array.FindIndex(equipmentTypes, str => str.StartsWith("giftcard")) != -1;
        }
        return false;
    }

    /// <summary>
    /// Item benefits take their text from the Item; all others fall back to key "tr", which gives
    /// null when absent.
    /// </summary>
    public string GetLocalText()
    {
        if (IsItem())
        {
            return ItemValue.Description;
        }
        return GetString("tr", null);
    }

    /// <summary>
    /// Only item benefits have a title; every other benefit returns null.
    /// </summary>
    public string GetLocalTitleText()
    {
        if (IsItem())
        {
            return ItemValue.Title;
        }
        return null;
    }

    public override string ToString()
    {
        // E.g. a LobbyCoins benefit with payload 100 gives "[LobbyCoins] - [100]".
        return string.Concat("[", Description, "] - [", GetValue(), "]");
    }
    
    /// <summary>
    /// Maps a trimmed pawn-color hex to the hex that is converted instead, and is consulted only by
    /// GetParchisPawnColor for ParchisPawnColor benefits. The default comparer is case-sensitive,
    /// so a key matches only with the same letter case.
    /// </summary>
    public static Dictionary<string, string> PawnColorLUT = new Dictionary<string, string>
                                                           {
                                                               {
                                                                   "F5DE00", "FFCC00"
                                                               },
                                                               {
                                                                   "0055FF", "008AD5"
                                                               },
                                                               {
                                                                   "DD331C", "EF3518"
                                                               },
                                                               { 
                                                                   "00A81E", "00BA41"
                                                               }
                                                           };

    /// <summary>
    /// Values 0 to 13 line up with the ordinals in descriptionLookup, so both must change together
    /// when a description is added.
    /// </summary>
    public enum BenefitDesc
    {
        Unkown = -1,
        LobbyBadge = 0,
        LobbyMultiplicator = 1,
        LobbyMultiplicatorCoins = 2,
        LobbyMultiplicatorCredits = 3,
        LobbyCoins = 4,
        LobbyCredits = 5,
        LobbyPoints = 6,
        LobbyItem = 7,
        LobbyChatPrivate = 8,
        LobbyChatEmoticons = 9,
        LobbyChatColor = 10,
        ParchisPawnColor = 11,
        ParchisPawnType = 12,
        ParchisKillType = 13
    }

    /// <summary>
    /// Chosen by the numeric "t" key, it decides which payload key GetValue reads and whether GetId
    /// reads "id".
    /// </summary>
    public enum BenefitTypeEnum
    {
        Unkown = -1,
        Graphic = 0,
        Action = 1,
        Int = 2,
        String = 3,
        Item = 4,
        Double = 5
    }
}
