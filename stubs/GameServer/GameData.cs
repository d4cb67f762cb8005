// Stand-in for the game's servers: the data file (users, global properties, phrases, wheel, store packs and items...).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Sfs2X.Entities.Data;

namespace GameServer
{
    public class Account
    {
        public long TalsavikId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Nickname { get; set; }
        public string Email { get; set; }
        public string Token { get; set; }
        public string FacebookToken { get; set; }
        public string AccountKitCode { get; set; }
        public string GooglePlusCode { get; set; }
        public string Gender { get; set; }
        public string Country { get; set; } = "ES";
        public bool Admin { get; set; }
        public bool Banned { get; set; }
        public bool ShowPubli { get; set; }
        public bool Validated { get; set; } = true;
        public bool New { get; set; }
        public long Coins { get; set; }
        public int Credits { get; set; }
        public long Points { get; set; }
        public long WeekPoints { get; set; }
        public int GamesPlayed { get; set; }
        public int GamesWon { get; set; }
        // Coins limit (0: none) and loyalty points.
        public long MaxCoins { get; set; }
        public int Loyalty { get; set; }

        // Runtime state, not in the data file.
        internal long Version;
        internal readonly List<InventoryEntry> Inventory = new List<InventoryEntry>();
        internal readonly List<ISFSObject> Gifts = new List<ISFSObject>();
        internal readonly Dictionary<long, Server.Friendship> Friends = new Dictionary<long, Server.Friendship>();
        internal readonly Dictionary<long, long> BannedFriends = new Dictionary<long, long>();
        internal long LastLogin;
        internal readonly Dictionary<string, (DateTime Day, int Times)> RewardedActions = new Dictionary<string, (DateTime, int)>();
        internal readonly HashSet<int> AcceptedCampaigns = new HashSet<int>();
        // Coins won in the last game, at stake in double or nothing.
        internal long Stake;
        internal int Level => (int)(1 + Points / GameData.PointsPerLevel);
    }

    internal class InventoryEntry
    {
        public long Id;
        public ISFSObject Item;
        public int Uses;
    }

    public class Phrase
    {
        public string Topic { get; set; }
        public string Hint { get; set; }
        public string Text { get; set; }
    }

    public class Alphabet
    {
        public string[] Consonants { get; set; }
        public string[] Vowels { get; set; }
    }

    // The reward of a lobby action (lobby.action, lobby.haveRewardAction): a gift of the benefit per usage, up to
    // TimesPerDay usages a (UTC) day.
    public class RewardAction
    {
        public int TimesPerDay { get; set; } = 1;
        public JsonElement Benefit { get; set; }
    }

    // The running tournament: its rounds, one after the other from the server's start, each lasting its minutes; Prize is
    // the benefit given to whoever wins the last round.
    public class Tournament
    {
        public bool Free { get; set; }
        public int[] RoundMinutes { get; set; }
        public JsonElement Prize { get; set; }
    }

    public class GameRules
    {
        public int Players { get; set; } = 3;
        public int WaitingSeconds { get; set; } = 15;
        public int Rounds { get; set; } = 1;
        public int VowelPrice { get; set; } = 250;
        public int PanelPrice { get; set; }
        public int PanelPenalty { get; set; }
        public int SuperStrengthCoins { get; set; } = 100;
        public int NextRoundMilliseconds { get; set; } = 8000;
        public int NextTurnSeconds { get; set; } = 4;
        public int TurnSeconds { get; set; } = 30;
        public long WinnerCoins { get; set; } = 500;
        public long WinnerPoints { get; set; } = 300;
        public long PlayerPoints { get; set; } = 100;
        // Seconds after a game's end the winner is offered double or nothing (past the client's end-of-game popup).
        public int DoubleOrNothingSeconds { get; set; } = 5;
    }

    public class GameData
    {
        public const long PointsPerLevel = 1000;

        public string Zone { get; set; } = "WheelOfFortune";
        public int MaxUsers { get; set; } = 1000;
        public int MinGameVersion { get; set; }
        public bool Maintenance { get; set; }
        public string MaintenanceMessage { get; set; }
        public long InitialCoins { get; set; } = 5000;
        public int InitialCredits { get; set; } = 10;
        public List<Account> Users { get; set; } = new List<Account>();
        // Pairs of TalsavikIds who are friends when the server starts.
        public List<long[]> Friendships { get; set; } = new List<long[]>();
        public Dictionary<string, JsonElement> GlobalProperties { get; set; } = new Dictionary<string, JsonElement>();
        public GameRules Game { get; set; } = new GameRules();
        public Dictionary<string, Alphabet> Alphabets { get; set; } = new Dictionary<string, Alphabet>();
        public Dictionary<string, List<Phrase>> Phrases { get; set; } = new Dictionary<string, List<Phrase>>();
        public JsonElement Wheel { get; set; }
        public JsonElement Items { get; set; }
        public JsonElement Packs { get; set; }
        public JsonElement Ranges { get; set; }
        public JsonElement Campaigns { get; set; }
        public JsonElement MysteryPrizes { get; set; }
        public JsonElement RankingReward { get; set; }
        public Dictionary<string, RewardAction> RewardActions { get; set; } = new Dictionary<string, RewardAction>();
        public JsonElement Achievements { get; set; }
        public Tournament Tournament { get; set; }
        public Dictionary<string, List<JsonElement>> CampaignsV2 { get; set; } = new Dictionary<string, List<JsonElement>>();

        public static GameData Load(string path)
        {
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip };
            return JsonSerializer.Deserialize<GameData>(File.ReadAllText(path), options);
        }

        // Keys whose wire type is not the one a plain JSON value gives (integers are INT, decimals DOUBLE).
        private static readonly Dictionary<string, SFSDataType> WireTypes = new Dictionary<string, SFSDataType>
        {
            { "maxGames", SFSDataType.LONG }, { "duration", SFSDataType.LONG }, { "di", SFSDataType.LONG }, { "df", SFSDataType.LONG },
            { "currencyType", SFSDataType.BYTE }, { "ts", SFSDataType.BYTE }, { "z", SFSDataType.BYTE },
            { "discount", SFSDataType.SHORT }, { "multiplierf", SFSDataType.FLOAT }
        };

        // Converts a plain JSON value of the data file to a typed SFS value.
        internal static SFSDataWrapper ToWire(JsonElement value, string key = null)
        {
            if (key != null && WireTypes.TryGetValue(key, out var type))
            {
                switch (type)
                {
                    case SFSDataType.LONG: return new SFSDataWrapper(type, value.GetInt64());
                    case SFSDataType.BYTE: return new SFSDataWrapper(type, value.GetByte());
                    case SFSDataType.SHORT: return new SFSDataWrapper(type, value.GetInt16());
                    case SFSDataType.FLOAT: return new SFSDataWrapper(type, value.GetSingle());
                }
            }
            switch (value.ValueKind)
            {
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return new SFSDataWrapper(SFSDataType.BOOL, value.GetBoolean());
                case JsonValueKind.Number:
                    if (value.TryGetInt32(out int number))
                        return new SFSDataWrapper(SFSDataType.INT, number);
                    if (value.TryGetInt64(out long big))
                        return new SFSDataWrapper(SFSDataType.LONG, big);
                    return new SFSDataWrapper(SFSDataType.DOUBLE, value.GetDouble());
                case JsonValueKind.String:
                    return new SFSDataWrapper(SFSDataType.UTF_STRING, value.GetString());
                case JsonValueKind.Object:
                    return new SFSDataWrapper(SFSDataType.SFS_OBJECT, ToObject(value));
                case JsonValueKind.Array:
                    var items = value.EnumerateArray().ToList();
                    if (items.Count > 0 && items.All(item => item.ValueKind == JsonValueKind.String))
                        return new SFSDataWrapper(SFSDataType.UTF_STRING_ARRAY, items.Select(item => item.GetString()).ToArray());
                    if (items.Count > 0 && items.All(item => item.ValueKind == JsonValueKind.Number))
                        return new SFSDataWrapper(SFSDataType.INT_ARRAY, items.Select(item => item.GetInt32()).ToArray());
                    var array = new SFSArray();
                    foreach (var item in items)
                        array.Add(ToWire(item));
                    return new SFSDataWrapper(SFSDataType.SFS_ARRAY, array);
                default:
                    return new SFSDataWrapper(SFSDataType.NULL, null);
            }
        }

        internal static SFSObject ToObject(JsonElement value)
        {
            var obj = new SFSObject();
            foreach (var property in value.EnumerateObject())
                obj.Put(property.Name, ToWire(property.Value, property.Name));
            return obj;
        }

        internal static List<ISFSObject> ToObjects(JsonElement array) =>
            array.ValueKind == JsonValueKind.Array ? array.EnumerateArray().Select(item => (ISFSObject)ToObject(item)).ToList() : new List<ISFSObject>();

        internal static SFSArray ToArray(IEnumerable<ISFSObject> objects)
        {
            var array = new SFSArray();
            foreach (var obj in objects)
                array.AddSFSObject(obj);
            return array;
        }
    }
}
