// Stands in for the game's backend server: the record functions and the store, support, season and PvP
// cloud functions the client calls, answered from the server's store.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GameServer
{
    public static partial class CloudFunctions
    {
        static object Get(Dictionary<string, object> d, string key)
        {
            return d != null && d.TryGetValue(key, out object v) ? v : null;
        }

        static string Text(object v)
        {
            return v == null ? string.Empty : Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        static long Num(object v)
        {
            return v == null ? 0 : v is string s ? (long)double.Parse(s, CultureInfo.InvariantCulture) : Convert.ToInt64(v);
        }

        static bool Flag(object v)
        {
            return v is bool b ? b : v is string s && bool.TryParse(s, out bool x) && x;
        }

        static List<object> List(object v)
        {
            return v as List<object> ?? new List<object>();
        }

        static object Copy(object v)
        {
            if (v is Dictionary<string, object> d) {
                return d.ToDictionary(x => x.Key, x => Copy(x.Value));
            }
            return v is List<object> l ? l.Select(Copy).ToList() : v;
        }

        static Dictionary<string, object> JsonData(Dictionary<string, object> p)
        {
            return (Dictionary<string, object>)Server.Parse(Text(Get(p, "jsonData")));
        }

        public static object queryAsync(Server s, Dictionary<string, object> p)
        {
            string where = Text(Get(p, "whereClauses"));
            var clauses = where == string.Empty ? null : (Dictionary<string, object>)Server.Parse(where);
            var rows = s.Query(Text(Get(p, "className")), clauses).Select(Copy).ToList();
            if (Text(Get(p, "className")) == "wheelOfFortune") {
                rows.ForEach(r => DrawRounds((Dictionary<string, object>)r));
            }
            return rows;
        }

        /// <summary>
        /// A wheel's three rounds, drawn at each load: maxCards - 1 cards from the row's pools and the chosen card
        /// ("player"). The first is the winner: the chosen card with the round's winChances percent, else a drawn card.
        /// </summary>
        static void DrawRounds(Dictionary<string, object> wheel)
        {
            var pool = new[] { "common", "uncommon", "rare" }.SelectMany(k => List(Get(wheel, k))).Distinct().ToList();
            var chances = List(Get(wheel, "winChances"));
            string[] rounds = { "firstRound", "secondRound", "thirdRound" };
            for (int i = 0; i < rounds.Length; i++) {
                var cards = pool.OrderBy(c => Random.Shared.Next()).Take((int)Num(Get(wheel, "maxCards")) - 1).ToList();
                cards.Insert(Random.Shared.Next(100) < Num(chances[i]) ? 0 : Random.Shared.Next(1, cards.Count + 1), "player");
                wheel[rounds[i]] = cards;
            }
        }

        public static object createAsync(Server s, Dictionary<string, object> p)
        {
            var row = s.Insert(Text(Get(p, "className")), JsonData(p));
            return new Dictionary<string, object> { { "objectId", row["objectId"] }, { "createdAt", row["createdAt"] } };
        }

        /// <summary>Merges the fields into the row with that objectId; a row not found is created under that id.</summary>
        public static object saveAsync(Server s, Dictionary<string, object> p)
        {
            string className = Text(Get(p, "className"));
            var fields = JsonData(p);
            string id = Server.Id(Get(fields, "objectId"));
            var row = s.Find(className, id) ?? s.Insert(className, new Dictionary<string, object>());
            foreach (var f in fields) {
                if (f.Key != "objectId" && f.Key != "createdAt") {
                    row[f.Key] = f.Value;
                }
            }
            if (!string.IsNullOrEmpty(id)) {
                row["objectId"] = id;
            }
            row["updatedAt"] = Server.Now();
            return new Dictionary<string, object> { { "updatedAt", row["updatedAt"] } };
        }

        public static object deleteAsync(Server s, Dictionary<string, object> p)
        {
            string id = Text(Get(p, "objectId"));
            s.Rows(Text(Get(p, "className"))).RemoveAll(r => (string)r["objectId"] == id);
            return new Dictionary<string, object>();
        }

        /// <summary>
        /// Card-meta ids for one store item: a card pack gives itemValue cards drawn from its cardIds (or from
        /// every active card allowed in packs), without repeats while the pool lasts; an extraCardPackId adds that pack.
        /// </summary>
        public static object getCardPacks(Server s, Dictionary<string, object> p)
        {
            string id = Text(Get(p, "cardPackId"));
            return PackCards(s, s.Find("inAppStore", id) ?? throw new Exception("unknown card pack " + id));
        }

        static List<object> PackCards(Server s, Dictionary<string, object> pack)
        {
            var pool = List(Get(pack, "cardIds")).Select(Text).ToList();
            if (pool.Count == 0) {
                pool = s.Rows("cards").Where(c => Flag(Get(c, "isActive")) && !Flag(Get(c, "excludeFromCardPack")))
                    .Select(c => (string)c["objectId"]).ToList();
            }
            var picks = new List<object>();
            var left = new List<string>();
            long count = Num(Get(pack, "storeType")) == 0 ? Num(Get(pack, "itemValue")) : 0;
            for (int i = 0; i < count && pool.Count > 0; i++) {
                if (left.Count == 0) {
                    left.AddRange(pool);
                }
                int k = Random.Shared.Next(left.Count);
                picks.Add(left[k]);
                left.RemoveAt(k);
            }
            var extra = s.Find("inAppStore", Server.Id(Get(pack, "extraCardPackId")));
            if (extra != null && extra != pack) {
                picks.AddRange(PackCards(s, extra));
            }
            return picks;
        }

        /// <summary>
        /// Accepts a payment only when the payment provider has reported it as verified (a row in "verifiedPayments"
        /// with that payment_id); the billing stand-in never pays, so nothing is recorded there by the game.
        /// </summary>
        public static object validateFacebookPurchase(Server s, Dictionary<string, object> p)
        {
            string id = Text(Get(p, "payment_id"));
            if (!s.Rows("verifiedPayments").Any(r => Text(Get(r, "payment_id")) == id)) {
                throw new Exception("payment " + id + " could not be verified");
            }
            return new Dictionary<string, object> { { "verified", true } };
        }

        /// <summary>Message type 1 = prize to claim, 2 = account problem (contact us), 100 = message of the day, else plain.</summary>
        public static object GetCustomerServiceMessage(Server s, Dictionary<string, object> p)
        {
            long type = Num(Get(p, "messageType"));
            int action = type == 1 || type == 2 ? (int)type : 3;
            string message = Text(Get(p, type == 100 ? "messageOfTheDay" : "message"));
            string[] buttons = { string.Empty, "Claim", "Contact Us", "OK" };
            return new Dictionary<string, object> {
                { "message", message }, { "buttonText", buttons[action] }, { "actionType", action }, { "disableGame", false }
            };
        }

        /// <summary>
        /// Charges the cost against the player's gold and clears the player's quest progress of that season
        /// (stars, wins, losses, rewards received), returning the cleared playerQuests rows and the gold left.
        /// </summary>
        public static object resetSeason(Server s, Dictionary<string, object> p)
        {
            string playerId = Text(Get(p, "playerObjectId"));
            var player = s.Find("player", playerId) ?? throw new Exception("unknown player " + playerId);
            long cost = Num(Get(p, "cost")), gold = Num(Get(player, "gold")), season = Num(Get(p, "seasonIdx"));
            if (gold < cost) {
                return new Dictionary<string, object> { { "result", "You need " + (cost - gold) + " more gold to reset this season." } };
            }
            player["gold"] = gold - cost;
            player["updatedAt"] = Server.Now();
            var quests = s.Query("playerQuests", new Dictionary<string, object> { { "playerId", playerId } })
                .Where(q => s.Find("QuestMap", Server.Id(Get(q, "questId"))) is var m && m != null && Num(Get(m, "season")) == season).ToList();
            foreach (var q in quests) {
                q["numStars"] = q["numWins"] = q["numLoses"] = 0L;
                q["rewardsArray"] = new List<object>();
                q["updatedAt"] = Server.Now();
            }
            return new Dictionary<string, object> { { "values", quests }, { "gold", gold - cost } };
        }

        /// <summary>Queues the push message for the player unless they turned notifications off.</summary>
        public static object PushNotification_BattleMessage(Server s, Dictionary<string, object> p)
        {
            string playerId = Text(Get(p, "playerId"));
            bool sent = s.Find("player", playerId) is var player && player != null && !Flag(Get(player, "isNotificationOff"));
            if (sent) {
                s.Insert("pushNotifications", new Dictionary<string, object> {
                    { "playerId", Server.Pointer("player", playerId) }, { "title", Text(Get(p, "title")) }, { "msg", Text(Get(p, "msg")) }
                });
            }
            return new Dictionary<string, object> { { "sent", sent } };
        }

        /// <summary>Adds the caller's Facebook id to the pending list of each new friend who plays, so they see the caller too.</summary>
        public static object Cloud_SyncFBFriends(Server s, Dictionary<string, object> p)
        {
            string me = Text(Get(p, "fbId"));
            int synced = 0;
            foreach (object fbId in List(Get(p, "fbIds"))) {
                foreach (var friend in s.Query("player", new Dictionary<string, object> { { "facebookId", Text(fbId) } })) {
                    foreach (var list in s.Query("friendsLists", new Dictionary<string, object> { { "playerId", friend["objectId"] } })) {
                        var pending = List(Get(list, "pendingFbIds"));
                        if (!pending.Contains(me) && !List(Get(list, "fbIds")).Contains(me)) {
                            pending.Add(me);
                            list["pendingFbIds"] = pending;
                            list["updatedAt"] = Server.Now();
                            synced++;
                        }
                    }
                }
            }
            return new Dictionary<string, object> { { "synced", synced } };
        }

        /// <summary>Other players (NPCs too) with an avatar: the nearest in level and deck power, or only stronger decks.</summary>
        public static object loadPVPUsers(Server s, Dictionary<string, object> p)
        {
            long power = Num(Get(p, "power")), level = Num(Get(p, "level"));
            bool stronger = Flag(Get(p, "getStronger"));
            var players = Opponents(s, Text(Get(p, "user_id"))).Where(r => !stronger || Num(Get(r, "DeckPower")) > power);
            players = stronger ? players.OrderBy(r => Num(Get(r, "DeckPower")))
                : players.OrderBy(r => Math.Abs(Num(Get(r, "level")) - level)).ThenBy(r => Math.Abs(Num(Get(r, "DeckPower")) - power));
            return players.Take(5).Select(r => {
                var row = OpponentRow(r, stronger ? Bonus(r, power) : 0);
                row["userID"] = r["objectId"];
                return (object)row;
            }).ToList();
        }

        static IEnumerable<Dictionary<string, object>> Opponents(Server s, string me)
        {
            return s.Rows("player").Where(r => (string)r["objectId"] != me
                && Server.Id(Get(r, "avatarCardMetaId")) != null && Server.Id(Get(r, "avatarCardId")) != null);
        }

        /// <summary>Extra reward for beating a stronger deck: one per 20 points of deck power above the player's.</summary>
        static long Bonus(Dictionary<string, object> player, long power)
        {
            return Math.Max(1, (Num(Get(player, "DeckPower")) - power) / 20);
        }

        static Dictionary<string, object> OpponentRow(Dictionary<string, object> r, long bonus)
        {
            return new Dictionary<string, object> {
                { "cardID", Server.Id(Get(r, "avatarCardMetaId")) }, { "level", Num(Get(r, "level")) }, { "username", Text(Get(r, "username")) },
                { "avatarID", Server.Id(Get(r, "avatarCardId")) }, { "deckPower", Num(Get(r, "DeckPower")) }, { "difficulty", bonus > 0 ? 1 : 0 },
                { "extraGold", bonus }, { "extraXP", bonus * 2 }, { "extraSilver", bonus * 10 }
            };
        }

        public static object tmt_GetPVPOpponentData(Server s, Dictionary<string, object> p)
        {
            string id = Text(Get(p, "playerId"));
            var player = s.Find("player", id) ?? throw new Exception("unknown player " + id);
            return new Dictionary<string, object> {
                { "PlayerCards", s.Query("playerCards", new Dictionary<string, object> { { "playerId", id }, { "inDeck", true } }) },
                { "Player", new Dictionary<string, object> {
                    { "objectId", id }, { "avatarCardMetaId", Get(player, "avatarCardMetaId") }, { "avatarCardId", Get(player, "avatarCardId") },
                    { "level", Num(Get(player, "level")) } } }
            };
        }

        /// <summary>The player's last 20 finished battles, newest first, as attacker or target; a tournament id > 0 keeps that tournament's.</summary>
        public static object loadRecentPVPHistory(Server s, Dictionary<string, object> p)
        {
            string me = Text(Get(p, "user_id"));
            long tour = Num(Get(p, "tournament_id"));
            return s.Rows("PVPHistory")
                .Where(h => Flag(Get(h, "isComplete")) && (Server.Id(Get(h, "userId")) == me || Server.Id(Get(h, "enemyId")) == me)
                    && (tour <= 0 || Num(Get(h, "tourId")) == tour))
                .OrderByDescending(h => Server.DateOf(Get(h, "timeCompleted")) ?? DateTime.MinValue).Take(20)
                .Select(h => (object)new Dictionary<string, object> {
                    { "objectId", h["objectId"] }, { "attackerWon", Flag(Get(h, "userWon")) },
                    { "attackerId", Server.Id(Get(h, "userId")) }, { "attackerMetaId", Server.Id(Get(h, "playerCardMetaId")) },
                    { "attackerName", Text(Get(h, "userName")) }, { "attackerPlayerCardId", Server.Id(Get(h, "attackerPlayerCardId")) },
                    { "targetId", Server.Id(Get(h, "enemyId")) }, { "targetMetaId", Server.Id(Get(h, "cardMetaId")) },
                    { "targetName", Text(Get(h, "enemyName")) }, { "targetPlayerCardId", Server.Id(Get(h, "avatarCardId")) },
                    { "bragMessage", Text(Get(h, "bragMessage")) }, { "stolenCard", Server.Id(Get(h, "stolenCard")) },
                    { "stolenCardMeta", Server.Id(Get(h, "stolenCardMeta")) }, { "isNPC", Flag(Get(h, "isNPC")) },
                    { "timeCompleted", Get(h, "timeCompleted") }, { "tourID", Num(Get(h, "tourId")) }
                }).ToList();
        }
    }
}
