// Stand-in for the game's servers: economy (items, inventory, buy, use, currency packs, delete currency) and gifts.
// Currency codes: 0 coins, 1 credits. Inventory answer: {c (request id), s (scope), et?, items: [{id (inventory id), item, uses}]}.
using System.Linq;
using Sfs2X.Entities.Data;

// The tests hand the player gifts (Give) and read what the server holds for them.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Game.Tests")]

namespace GameServer
{
    public partial class Server
    {
        private const int ErrorNotEnoughCoins = 2, ErrorUnknownItem = 4, ErrorNotEnoughCredits = 15;
        private long nextInventoryId = 1, nextGiftId = 1;

        private void RegisterStoreHandlers()
        {
            handlers["store.itemsByEquipmentType"] = (user, p, room) =>
            {
                var equipmentType = p.GetUtfString("et");
                var zone = p.ContainsKey("zone") ? p.GetUtfString("zone") : "";
                var answer = new SFSObject();
                answer.PutUtfString("et", equipmentType);
                answer.PutUtfString("zone", zone);
                answer.PutSFSArray("items", GameData.ToArray(Items().Where(item => EquipmentTypes(item).Contains(equipmentType))));
                SendExtension(user, "store.itemsByEquipmentType", answer);
            };
            handlers["store.inventory"] = (user, p, room) =>
            {
                var equipmentType = p.ContainsKey("et") ? p.GetUtfString("et") : null;
                var entries = new SFSArray();
                foreach (var entry in user.Account.Inventory.Where(e => equipmentType == null || EquipmentTypes(e.Item).Contains(equipmentType)))
                {
                    var row = new SFSObject();
                    row.PutLong("id", entry.Id);
                    row.PutSFSObject("item", entry.Item);
                    row.PutInt("uses", entry.Uses);
                    entries.AddSFSObject(row);
                }
                var answer = new SFSObject();
                answer.PutInt("c", p.ContainsKey("c") ? p.GetInt("c") : 0);
                answer.PutInt("s", p.ContainsKey("s") ? p.GetInt("s") : 0);
                if (equipmentType != null)
                    answer.PutUtfString("et", equipmentType);
                answer.PutSFSArray("items", entries);
                SendExtension(user, "store.inventory", answer);
            };
            handlers["store.openInventory"] = (user, p, room) => { };
            handlers["store.buy"] = (user, p, room) =>
            {
                var item = Items().FirstOrDefault(i => i.GetInt("id") == p.GetInt("id"));
                if (item == null)
                {
                    SendError(user, "store.buy", ErrorUnknownItem);
                    return;
                }
                bool credits = p.ContainsKey("type") && p.GetInt("type") == 1;
                var price = Price(item, credits ? "Credits" : "Coins");
                if (!Pay(user.Account, credits, price))
                {
                    SendError(user, "store.buy", credits ? ErrorNotEnoughCredits : ErrorNotEnoughCoins);
                    return;
                }
                user.Account.Inventory.Add(new InventoryEntry { Id = nextInventoryId++, Item = item });
                var answer = new SFSObject();
                answer.PutInt("id", item.GetInt("id"));
                SendExtension(user, "store.buy", answer);
                if (Benefits(item).Any())
                    SendBenefits(user);
                SendOwnVariables(user, "STORE_BUY");
            };
            handlers["store.use"] = (user, p, room) =>
            {
                var entry = user.Account.Inventory.FirstOrDefault(e => e.Id == p.GetLong("id") || e.Item.GetInt("id") == p.GetLong("id"));
                if (entry != null)
                    entry.Uses++;
            };
            handlers["currency.packs"] = (user, p, room) =>
            {
                var method = p.GetUtfString("pm");
                var packs = Packs().Where(pack => !p.ContainsKey("ct") || pack.GetByte("currencyType") == p.GetInt("ct"));
                var answer = new SFSObject();
                answer.PutUtfString("pm", method);
                if (p.ContainsKey("zone"))
                    answer.PutUtfString("zone", p.GetUtfString("zone"));
                // The platform's store everywhere; BoaCompra (same packs, priced in "price" "currency") in Brazil only.
                ISFSObject PaymentMethod(string uid, string iso)
                {
                    var methodInfo = new SFSObject();
                    methodInfo.PutUtfString("uid", uid);
                    var country = new SFSObject();
                    country.PutUtfString("iso", iso);
                    var paymentMethod = new SFSObject();
                    paymentMethod.PutSFSObject("method", methodInfo);
                    paymentMethod.PutSFSObject("country", country);
                    return paymentMethod;
                }
                answer.PutSFSArray("pcmp", GameData.ToArray(new[] { PaymentMethod(method, p.ContainsKey("country") ? p.GetUtfString("country") : user.Account.Country), PaymentMethod("BOACOMPRA", "BR") }));
                answer.PutSFSArray("cp", GameData.ToArray(packs));
                SendExtension(user, "currency.packs", answer);
            };
            handlers["currency.pack"] = (user, p, room) =>
            {
                var pack = Packs().FirstOrDefault(candidate => candidate.ContainsKey("paymentUid") && candidate.GetUtfString("paymentUid") == p.GetUtfString("uid"));
                if (pack == null)
                    return;
                var answer = new SFSObject();
                answer.PutUtfString("zone", p.ContainsKey("zone") ? p.GetUtfString("zone") : "");
                answer.PutSFSObject("cp", pack);
                SendExtension(user, "currency.pack", answer);
            };
            handlers["lobby.deleteCurrency"] = (user, p, room) =>
            {
                var amount = p.GetLong("amount");
                bool valid = amount >= 0 && Pay(user.Account, p.ContainsKey("currencyType") && p.GetInt("currencyType") == 1, amount);
                var answer = new SFSObject();
                answer.PutBool("valid", valid);
                answer.PutUtfString("reason", p.GetUtfString("reason"));
                answer.PutLong("amount", amount);
                SendExtension(user, "lobby.deleteCurrency", answer);
                if (valid)
                    SendOwnVariables(user, "DELETE_CURRENCY");
            };
            handlers["store.gifts"] = (user, p, room) =>
            {
                var answer = new SFSObject();
                answer.PutLong("t", Now);
                answer.PutSFSArray("gifts", GameData.ToArray(user.Account.Gifts));
                SendExtension(user, "store.gifts", answer);
            };
            handlers["store.actionGift"] = (user, p, room) =>
            {
                var gift = user.Account.Gifts.FirstOrDefault(g => g.GetLong("id") == p.GetInt("g"));
                if (gift == null)
                    return;
                user.Account.Gifts.Remove(gift);
                if (p.GetBool("a") && gift.ContainsKey("b"))
                {
                    var benefit = gift.GetSFSObject("b");
                    int amount = benefit.ContainsKey("int") ? benefit.GetInt("int") * gift.GetInt("ag") : 0;
                    int level = user.Account.Level;
                    if (benefit.GetUtfString("de") == "lobby.coins")
                        user.Account.Coins += amount;
                    else if (benefit.GetUtfString("de") == "lobby.credits")
                        user.Account.Credits += amount;
                    else if (benefit.GetUtfString("de") == "lobby.points")
                        user.Account.Points += amount;
                    if (user.Account.Level > level)
                        SendLevel(user);
                    SendOwnVariables(user, "GIFT");
                }
            };
        }

        // A pending gift of the benefit, amount times, for the player to accept (store.gifts, counted by lobby.pong cg);
        // it expires in a week.
        internal void Give(Account account, string reason, ISFSObject benefit, int amount = 1)
        {
            var gift = new SFSObject();
            gift.PutLong("id", nextGiftId++);
            gift.PutUtfString("r", reason);
            gift.PutUtfString("m", "");
            gift.PutInt("ag", amount);
            gift.PutBool("rq", false);
            gift.PutLong("d", Now + 7 * 24 * 3600 * 1000L);
            gift.PutSFSObject("b", benefit);
            account.Gifts.Add(gift);
        }

        // Uses up one owned item of the equipment type; false when the player has none left.
        internal bool UseItem(User user, string equipmentType)
        {
            var entry = user.Account.Inventory.FirstOrDefault(e => EquipmentTypes(e.Item).Contains(equipmentType));
            if (entry == null)
                return false;
            user.Account.Inventory.Remove(entry);
            return true;
        }

        // Owned items' benefits (wof.showHint, wof.showMarkedWords, the power-ups' multiplicators) are the player's while
        // they are in the inventory.
        private void SendBenefits(User user)
        {
            var benefits = new SFSObject();
            benefits.PutSFSArray("ben", GameData.ToArray(user.Account.Inventory.SelectMany(e => Benefits(e.Item))));
            SendExtension(user, "lobby.benefits", benefits);
        }

        // The amount a game gives times the multiplicators ("d") of the owned power-ups with the benefit (lobby.multiplicator
        // for points, lobby.multiplicator.coins for coins); a power-up lasts one game.
        internal long Multiply(User user, string benefit, long amount)
        {
            var powerUps = user.Account.Inventory.Where(e => Benefits(e.Item).Any(b => b.GetUtfString("de") == benefit)).ToList();
            foreach (var entry in powerUps)
            {
                amount = (long)(amount * Benefits(entry.Item).First(b => b.GetUtfString("de") == benefit).GetDouble("d"));
                user.Account.Inventory.Remove(entry);
            }
            if (powerUps.Count > 0)
                SendBenefits(user);
            return amount;
        }

        private static bool Pay(Account account, bool credits, long amount)
        {
            if (credits ? account.Credits < amount : account.Coins < amount)
                return false;
            if (credits)
                account.Credits -= (int)amount;
            else
                account.Coins -= amount;
            return true;
        }

        private static long Price(ISFSObject item, string currency)
        {
            var cost = item.ContainsKey("cost" + currency) ? item.GetInt("cost" + currency) : 0;
            var discount = item.ContainsKey("discount" + currency) ? item.GetInt("discount" + currency) : 0;
            return System.Math.Max(0, cost - discount);
        }

        private static System.Collections.Generic.IEnumerable<ISFSObject> Benefits(ISFSObject item) =>
            item.ContainsKey("benefits") ? item.GetSFSArray("benefits").Cast<ISFSObject>() : Enumerable.Empty<ISFSObject>();
        private static string[] EquipmentTypes(ISFSObject item) => item.ContainsKey("equipmentTypes") ? item.GetUtfStringArray("equipmentTypes") : new string[0];
        private System.Collections.Generic.List<ISFSObject> Items() => GameData.ToObjects(Data.Items);
        private System.Collections.Generic.List<ISFSObject> Packs() => GameData.ToObjects(Data.Packs);
    }
}
