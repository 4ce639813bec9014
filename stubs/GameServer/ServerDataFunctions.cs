// Stands in for the game's backend server: the cloud functions behind the client's data hub (ServerData):
// player loading and creation, names, news feed, card stealing, daily rewards and leaderboard, chat history
// and the server clock, answered from the server's store.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public static partial class CloudFunctions
    {
        const int StarterCards = 7;

        /// <summary>
        /// The player (by id, else by Facebook id, else a new one) with its cards, quests and collections,
        /// and the server's clock.
        /// </summary>
        public static object loadPlayerData(Server s, Dictionary<string, object> p)
        {
            string fbId = Text(Get(p, "facebookId"));
            var player = s.Find("player", Text(Get(p, "playerId")))
                ?? (fbId == string.Empty ? null : s.Query("player", new Dictionary<string, object> { { "facebookId", fbId } }).FirstOrDefault())
                ?? NewPlayer(s);
            var mine = new Dictionary<string, object> { { "playerId", player["objectId"] } };
            return new Dictionary<string, object> {
                { "player", Copy(player) },
                { "playerCards", s.Query("playerCards", mine).Select(Copy).ToList() },
                { "playerQuests", s.Query("playerQuests", mine).Select(Copy).ToList() },
                { "playerCollections", s.Query("playerCollections", mine).Select(Copy).ToList() },
                { "serverTime", Server.Now() }
            };
        }

        /// <summary>
        /// A guest at level 1 with starting currencies, power-ups, the first tutorial step, a random A/B group
        /// (P = battle tutorial first) and a starter pack of common cards: characters, abilities and an artifact.
        /// </summary>
        static Dictionary<string, object> NewPlayer(Server s)
        {
            string name = FreeName(s, "Guest");
            var player = s.Insert("player", new Dictionary<string, object> {
                { "username", name }, { "canonName", name.ToLower() }, { "level", 1L }, { "xp", 0L }, { "gold", 50L }, { "silver", 1000L },
                { "energyCurrent", 10L }, { "energyMax", 10L }, { "bloodPointsCurrent", 5L }, { "bloodPointsMax", 5L }, { "locks", 2L },
                { "DeckPower", 0L }, { "canPVP", true }, { "isNPC", false }, { "mainTutProgress", 1L }, { "inventorySlot", 55L },
                { "AB_test", Random.Shared.Next(2) == 0 ? "P" : "Q" },
                { "m3CommonPU", new List<object> { 2L, 2L, 2L, 2L } }, { "m3ElitePU", new List<object> { 1L, 1L } },
                { "memCommonPU", new List<object> { 2L, 2L } }, { "memElitePU", new List<object> { 1L, 1L } }
            });
            var pool = s.Rows("cards").Where(c => Flag(Get(c, "isActive")) && !Flag(Get(c, "isStartingCharacter"))
                && !Flag(Get(c, "excludeFromCardPack")) && Num(Get(c, "rarity")) <= 13).OrderBy(c => Random.Shared.Next()).ToList();
            var picks = pool.Where(c => Num(Get(c, "type")) != 2 && Num(Get(c, "type")) != 3).Take(4)
                .Concat(pool.Where(c => Num(Get(c, "type")) == 2).Take(2)).Concat(pool.Where(c => Num(Get(c, "type")) == 3).Take(1)).ToList();
            picks.AddRange(pool.Except(picks).Take(StarterCards - picks.Count));
            foreach (var card in picks) {
                s.Insert("playerCards", new Dictionary<string, object> {
                    { "playerId", Server.Pointer("player", (string)player["objectId"]) }, { "cardsId", Server.Pointer("cards", (string)card["objectId"]) },
                    { "name", Text(Get(card, "name")) }, { "level", 1L }, { "stage", 1L }, { "attack", Num(Get(card, "attack")) },
                    { "defense", Num(Get(card, "defense")) }, { "rarity", Num(Get(card, "rarity")) }, { "inDeck", false }, { "deckName", string.Empty },
                    { "isEvolving", false }, { "numConsumable", Num(Get(card, "numConsumable")) }, { "isNew", true }
                });
            }
            return player;
        }

        static bool NameTaken(Server s, string name, string playerId)
        {
            return s.Rows("player").Any(r => (string)r["objectId"] != playerId && Text(Get(r, "canonName")) == name.ToLower());
        }

        static string FreeName(Server s, string name)
        {
            string free;
            do {
                free = name + Random.Shared.Next(1000, 10000);
            } while (NameTaken(s, free, null));
            return free;
        }

        public static object getServerTime(Server s, Dictionary<string, object> p)
        {
            return Server.Now();
        }

        /// <summary>A name is valid with 3 to 16 characters and no other player using it in any letter case; else a free one is suggested.</summary>
        public static object validateUsername(Server s, Dictionary<string, object> p)
        {
            string name = Text(Get(p, "username")).Trim();
            bool valid = name.Length >= 3 && name.Length <= 16 && !NameTaken(s, name, Text(Get(p, "playerId")));
            return new Dictionary<string, object> {
                { "valid", valid }, { "suggestedName", valid ? name : FreeName(s, name.Length >= 3 && name.Length <= 12 ? name : "Guest") }
            };
        }

        static IEnumerable<Dictionary<string, object>> Notifications(Server s, Dictionary<string, object> p)
        {
            return s.Query("playerNotification", new Dictionary<string, object> { { "playerId", Text(Get(p, "playerId")) } })
                .OrderByDescending(n => Server.DateOf(Get(n, "createdAt")) ?? DateTime.MinValue);
        }

        /// <summary>The player's notifications, newest first, each with the attacker's avatar (card meta and player card ids) and level.</summary>
        public static object getDailyNews(Server s, Dictionary<string, object> p)
        {
            return Notifications(s, p).Select(n => {
                var row = (Dictionary<string, object>)Copy(n);
                var attacker = s.Find("player", Server.Id(Get(n, "attackerId")));
                row["attackerAvatarMetaId"] = Server.Id(Get(attacker, "avatarCardMetaId")) ?? string.Empty;
                row["attackerAvatarCardId"] = Server.Id(Get(attacker, "avatarCardId")) ?? string.Empty;
                row["attackerLevel"] = Num(Get(attacker, "level"));
                return (object)row;
            }).ToList();
        }

        /// <summary>Battles (type 1) and card thefts (type 2) against the player in the last 24 hours, newest first.</summary>
        public static object getAttackers(Server s, Dictionary<string, object> p)
        {
            DateTime since = DateTime.UtcNow.AddHours(-24);
            return Notifications(s, p).Where(n => (Num(Get(n, "type")) == 1 || Num(Get(n, "type")) == 2)
                    && (Server.DateOf(Get(n, "createdAt")) ?? DateTime.MinValue) > since)
                .Select(n => {
                    var attacker = s.Find("player", Server.Id(Get(n, "attackerId")));
                    return (object)new Dictionary<string, object> {
                        { "notificationId", n["objectId"] }, { "attackerId", Server.Id(Get(n, "attackerId")) },
                        { "name", Text(Get(n, "attackerName")) }, { "avatarCardId", Server.Id(Get(attacker, "avatarCardMetaId")) ?? string.Empty }
                    };
                }).ToList();
        }

        static bool Passed(object date)
        {
            return (Server.DateOf(date) ?? DateTime.MinValue) <= DateTime.UtcNow;
        }

        /// <summary>
        /// Another player owning a card of that meta (not their avatar, not locked) who is not shielded; players in
        /// the level range (level - lowerRange .. level + upperRange) first, NPCs first in the tutorial. Null if none.
        /// </summary>
        public static object getPlayerToSteal(Server s, Dictionary<string, object> p)
        {
            string me = Text(Get(p, "playerId")), meta = Text(Get(p, "cardMetaId"));
            long level = Num(Get(p, "level")), lower = level - Num(Get(p, "lowerRange")), upper = level + Num(Get(p, "upperRange"));
            bool tutorial = Flag(Get(p, "isTutorial"));
            var choice = s.Query("playerCards", new Dictionary<string, object> { { "cardsId", meta } })
                .Select(c => new { card = c, owner = s.Find("player", Server.Id(Get(c, "playerId"))) })
                .Where(x => x.owner != null && (string)x.owner["objectId"] != me && Passed(Get(x.card, "lockedUntil"))
                    && Passed(Get(x.owner, "ShieldedUntil")) && Server.Id(Get(x.owner, "avatarCardId")) != (string)x.card["objectId"])
                .OrderBy(x => tutorial && !Flag(Get(x.owner, "isNPC")))
                .ThenBy(x => Num(Get(x.owner, "level")) < lower || Num(Get(x.owner, "level")) > upper)
                .ThenBy(x => Random.Shared.Next()).FirstOrDefault();
            return choice == null ? null : new Dictionary<string, object> { { "victim", Copy(choice.owner) }, { "card", Copy(choice.card) } };
        }

        /// <summary>A stolen card goes to the player's collection as a new card.</summary>
        public static object swapCardData(Server s, Dictionary<string, object> p)
        {
            string id = Text(Get(p, "cardId"));
            var card = s.Find("playerCards", id) ?? throw new Exception("unknown card " + id);
            card["playerId"] = Server.Pointer("player", Text(Get(p, "playerId")));
            card["inDeck"] = false;
            card["deckName"] = string.Empty;
            card["isNew"] = true;
            card["updatedAt"] = Server.Now();
            return new Dictionary<string, object> { { "updatedAt", card["updatedAt"] } };
        }

        /// <summary>The card meta id of a daily reward: a random active character of that rarity (of any rarity if none).</summary>
        public static object getDailyRewardCard(Server s, Dictionary<string, object> p)
        {
            var characters = s.Rows("cards").Where(c => Flag(Get(c, "isActive")) && Num(Get(c, "type")) != 2 && Num(Get(c, "type")) != 3).ToList();
            var pool = characters.Where(c => Num(Get(c, "rarity")) == Num(Get(p, "rarity"))).ToList();
            pool = pool.Count > 0 ? pool : characters;
            return pool.Count == 0 ? null : pool[Random.Shared.Next(pool.Count)]["objectId"];
        }

        /// <summary>Players by PvP battles won today (UTC), best first, ranked from 1; the top 50.</summary>
        public static object getDailyLeaderboard(Server s, Dictionary<string, object> p)
        {
            DateTime today = DateTime.UtcNow.Date;
            return s.Rows("PVPHistory")
                .Where(h => Flag(Get(h, "userWon")) && ((Server.DateOf(Get(h, "timeCompleted")) ?? Server.DateOf(Get(h, "createdAt"))) ?? DateTime.MinValue) >= today)
                .GroupBy(h => Server.Id(Get(h, "userId"))).OrderByDescending(g => g.Count()).Take(50)
                .Select((g, i) => (object)new Dictionary<string, object> {
                    { "rank", i + 1 }, { "playerId", g.Key }, { "wins", g.Count() },
                    { "playerName", Text(Get(s.Find("player", g.Key), "username") ?? Get(g.First(), "userName")) }
                }).ToList();
        }

        /// <summary>The channel's last saved messages (limit), oldest first.</summary>
        public static object getChatHistory(Server s, Dictionary<string, object> p)
        {
            var rows = s.Query("ChatHistory", new Dictionary<string, object> { { "channel", Text(Get(p, "channel")) } })
                .OrderBy(r => Server.DateOf(Get(r, "createdAt")) ?? DateTime.MinValue).ToList();
            return rows.Skip(Math.Max(0, rows.Count - (int)Num(Get(p, "limit")))).Select(Copy).ToList();
        }
    }
}
