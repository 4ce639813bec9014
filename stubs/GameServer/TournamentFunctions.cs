// Stands in for the game's backend server: the tournament cloud functions (tmt_*), answered from the
// tournament_master, tournament_awards and tournaments_users rows of the server's store.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public static partial class CloudFunctions
    {
        static Dictionary<string, object> Tournament(Server s, long tourId)
        {
            return s.Rows("tournament_master").FirstOrDefault(t => Num(Get(t, "tourId")) == tourId);
        }

        /// <summary>The tournament's entries, best first: most wins, then fewest losses.</summary>
        static List<Dictionary<string, object>> Ranking(Server s, long tourId)
        {
            return s.Rows("tournaments_users").Where(u => Num(Get(u, "tourId")) == tourId)
                .OrderByDescending(u => Num(Get(u, "totalWins"))).ThenBy(u => Num(Get(u, "totalLosses"))).ToList();
        }

        static string UserOf(Dictionary<string, object> entry)
        {
            return Server.Id(Get(entry, "playerId"));
        }

        static Dictionary<string, object> Entry(Server s, long tourId, string userId)
        {
            return Ranking(s, tourId).FirstOrDefault(u => UserOf(u) == userId);
        }

        /// <summary>A leaderboard row; rank is 0-based (the client adds 1).</summary>
        static object LeaderRow(Dictionary<string, object> u, int rank)
        {
            return new Dictionary<string, object> {
                { "rank", rank }, { "username", Text(Get(u, "userName")) }, { "totalWins", Num(Get(u, "totalWins")) },
                { "totalLosses", Num(Get(u, "totalLosses")) }, { "userId", UserOf(u) }
            };
        }

        static Dictionary<string, object> NewEntry(long tourId, string playerId, string name, long wins, long losses)
        {
            return new Dictionary<string, object> {
                { "tourId", tourId }, { "playerId", Server.Pointer("player", playerId) }, { "userName", name }, { "totalWins", wins },
                { "totalLosses", losses }, { "battleRank", 0L }, { "gotReward", false }, { "rewardId", string.Empty }, { "deckId", 1L },
                { "targetIds", new List<object>() }, { "attackedByIds", new List<object>() }, { "blacklistedPlayerIds", new List<object>() }
            };
        }

        static void AddId(Dictionary<string, object> row, string key, string id)
        {
            var ids = List(Get(row, key));
            if (!ids.Contains(id)) {
                ids.Add(id);
            }
            row[key] = ids;
        }

        /// <summary>
        /// The active tournament (isActive, registration open), the player's entry in it (null when not registered),
        /// the ended tournaments with the player's entries in them, and the award tiers of all of these.
        /// </summary>
        public static object tmt_GetCurrentTournament(Server s, Dictionary<string, object> p)
        {
            string me = Text(Get(p, "user_id"));
            DateTime now = DateTime.UtcNow;
            var active = s.Rows("tournament_master")
                .Where(t => Flag(Get(t, "isActive")) && (Server.DateOf(Get(t, "regStartDate")) ?? Server.DateOf(Get(t, "startDate"))) <= now)
                .OrderByDescending(t => Server.DateOf(Get(t, "startDate"))).FirstOrDefault();
            var past = s.Rows("tournament_master").Where(t => t != active && Server.DateOf(Get(t, "endDate")) < now).ToList();
            var pastIds = past.Select(t => Num(Get(t, "tourId"))).ToList();
            var awardSets = past.Append(active).Where(t => t != null).Select(t => Num(Get(t, "awardSetId"))).ToList();
            return new Dictionary<string, object> {
                { "activeTournament", active },
                { "userInfo", active == null ? null : Entry(s, Num(Get(active, "tourId")), me) },
                { "pastTournaments", past },
                { "pastUserInfo", s.Rows("tournaments_users").Where(u => UserOf(u) == me && pastIds.Contains(Num(Get(u, "tourId")))).ToList() },
                { "tournamentAward", s.Rows("tournament_awards").Where(a => awardSets.Contains(Num(Get(a, "setId")))).ToList() }
            };
        }

        /// <summary>Enters the player when the tournament is running, not full, and the player can pay the fees, which are charged.</summary>
        public static object tmt_RegisterForTournament(Server s, Dictionary<string, object> p)
        {
            string me = Text(Get(p, "user_id"));
            long tourId = Num(Get(p, "tournamentId"));
            var tour = Tournament(s, tourId);
            var player = s.Find("player", me);
            long limit = Num(Get(tour, "userLimit"));
            string error = tour == null || player == null ? "Tournament or player not found."
                : Server.DateOf(Get(tour, "endDate")) < DateTime.UtcNow ? "This tournament is over."
                : Entry(s, tourId, me) != null ? "You are already registered for this tournament."
                : limit > 0 && Ranking(s, tourId).Count >= limit ? "This tournament is full."
                : Num(Get(player, "gold")) < Num(Get(tour, "goldFee")) || Num(Get(player, "silver")) < Num(Get(tour, "silverFee"))
                    ? "You do not have enough to pay the entry fee." : null;
            if (error == null) {
                player["gold"] = Num(Get(player, "gold")) - Num(Get(tour, "goldFee"));
                player["silver"] = Num(Get(player, "silver")) - Num(Get(tour, "silverFee"));
                player["updatedAt"] = Server.Now();
                s.Insert("tournaments_users", NewEntry(tourId, me, Text(Get(p, "username")), 0, 0));
            }
            return new Dictionary<string, object> {
                { "registered", error == null }, { "message", error ?? "You are registered for " + Text(Get(tour, "title")) + "!" },
                { "canDeductCurrency", error == null }
            };
        }

        /// <summary>
        /// Other entrants of the tournament not on the player's blacklist (the blacklist is dropped, and blacklistEmpty
        /// set, once it covers everyone): nearest in wins, or only stronger decks, which are worth 2 points.
        /// </summary>
        public static object tmt_GetPVPList(Server s, Dictionary<string, object> p)
        {
            long power = Num(Get(p, "deckPower")), wins = Num(Get(p, "totalWins"));
            bool stronger = Flag(Get(p, "getStronger"));
            var entries = Ranking(s, Num(Get(p, "tournamentId")));
            Func<Dictionary<string, object>, Dictionary<string, object>> entryOf = pl => entries.FirstOrDefault(u => UserOf(u) == (string)pl["objectId"]);
            var black = List(Get(p, "blacklistedPlayerIds")).Select(Text).ToList();
            var entrants = Opponents(s, Text(Get(p, "playerId"))).Where(pl => entryOf(pl) != null).ToList();
            bool reset = black.Count > 0 && entrants.All(pl => black.Contains((string)pl["objectId"]));
            return entrants.Where(pl => (reset || !black.Contains((string)pl["objectId"])) && (!stronger || Num(Get(pl, "DeckPower")) > power))
                .OrderBy(pl => stronger ? Num(Get(pl, "DeckPower")) : Math.Abs(Num(Get(entryOf(pl), "totalWins")) - wins)).Take(5)
                .Select(pl => {
                    var row = OpponentRow(pl, stronger ? Bonus(pl, power) : 0);
                    row["userId"] = pl["objectId"];
                    row["point"] = stronger ? 2 : 1;
                    row["blacklistEmpty"] = reset;
                    return (object)row;
                }).ToList();
        }

        /// <summary>Records a tournament battle: a win adds its points and blacklists the target, a loss adds one loss.</summary>
        public static object tmt_UpdateUser(Server s, Dictionary<string, object> p)
        {
            string me = Text(Get(p, "user_id")), target = Text(Get(p, "targetId"));
            long tourId = Num(Get(p, "tournamentId"));
            var u = Entry(s, tourId, me);
            if (u == null) {
                return new Dictionary<string, object> { { "updated", false }, { "message", "You are not registered for this tournament." } };
            }
            if (Flag(Get(p, "didWin"))) {
                u["totalWins"] = Num(Get(u, "totalWins")) + Math.Max(1, Num(Get(p, "points")));
                AddId(u, "targetIds", target);
                AddId(u, "blacklistedPlayerIds", target);
            } else if (Flag(Get(p, "canUpdateLosses"))) {
                u["totalLosses"] = Num(Get(u, "totalLosses")) + 1;
            }
            var targetEntry = Entry(s, tourId, target);
            if (targetEntry != null) {
                AddId(targetEntry, "attackedByIds", me);
            }
            u["updatedAt"] = Server.Now();
            return new Dictionary<string, object> {
                { "updated", true }, { "message", string.Empty }, { "totalWins", Num(Get(u, "totalWins")) }, { "totalLosses", Num(Get(u, "totalLosses")) }
            };
        }

        public static object tmt_GetLeaderboard(Server s, Dictionary<string, object> p)
        {
            var ranking = Ranking(s, Num(Get(p, "tournamentId")));
            long limit = Num(Get(p, "limit"));
            return ranking.Take(limit > 0 ? (int)limit : ranking.Count).Select(LeaderRow).ToList();
        }

        /// <summary>The player's 1-based place; a player without an entry gets the place their wins would reach.</summary>
        public static object tmt_GetRank(Server s, Dictionary<string, object> p)
        {
            var ranking = Ranking(s, Num(Get(p, "tournamentId")));
            string me = Text(Get(p, "user_id"));
            int i = ranking.FindIndex(u => UserOf(u) == me);
            return i >= 0 ? i + 1 : ranking.Count(u => Num(Get(u, "totalWins")) > Num(Get(p, "totalWins"))) + 1;
        }

        /// <summary>1-based place and wins of each given player; 0 for one without an entry.</summary>
        public static object tmt_GetRankFromIds(Server s, Dictionary<string, object> p)
        {
            var ranking = Ranking(s, Num(Get(p, "tournamentId")));
            return List(Get(p, "userIds")).Select(Text).Select(id => {
                int i = ranking.FindIndex(u => UserOf(u) == id);
                return (object)new Dictionary<string, object> {
                    { "userId", id }, { "score", i >= 0 ? Num(Get(ranking[i], "totalWins")) : 0 }, { "rank", i + 1 }
                };
            }).ToList();
        }

        /// <summary>The player's own row (when entered) and up to 5 rows above it, nearest first; and 5 below.</summary>
        public static object tmt_GetLeaderboardAroundPlayer(Server s, Dictionary<string, object> p)
        {
            var ranking = Ranking(s, Num(Get(p, "tourId")));
            string me = Text(Get(p, "userId"));
            int i = ranking.FindIndex(u => UserOf(u) == me);
            int at = i >= 0 ? i : ranking.Count(u => Num(Get(u, "totalWins")) > Num(Get(p, "totalWins")));
            int first = Math.Max(0, at - 5), below = i >= 0 ? i + 1 : at;
            return new Dictionary<string, object> {
                { "topHalf", Enumerable.Range(first, below - first).Reverse().Select(k => LeaderRow(ranking[k], k)).ToList() },
                { "bottomHalf", Enumerable.Range(below, Math.Min(5, ranking.Count - below)).Select(k => LeaderRow(ranking[k], k)).ToList() }
            };
        }

        public static object tmt_UpdateLosses(Server s, Dictionary<string, object> p)
        {
            var u = Entry(s, Num(Get(p, "tourId")), Text(Get(p, "playerId"))) ?? throw new Exception("not registered for this tournament");
            u["totalLosses"] = Num(Get(p, "totalLosses"));
            u["updatedAt"] = Server.Now();
            return new Dictionary<string, object> { { "totalLosses", u["totalLosses"] } };
        }

        /// <summary>Test helper of the game: enters one random player not yet in the tournament, with a random record.</summary>
        public static object Test_AddRandomPlayersToTournament(Server s, Dictionary<string, object> p)
        {
            long tourId = Num(Get(p, "tourId"));
            var free = s.Rows("player").Where(pl => Entry(s, tourId, (string)pl["objectId"]) == null).ToList();
            if (free.Count == 0) {
                throw new Exception("every player is already in tournament " + tourId);
            }
            var pick = free[Random.Shared.Next(free.Count)];
            return s.Insert("tournaments_users",
                NewEntry(tourId, (string)pick["objectId"], Text(Get(pick, "username")), Random.Shared.Next(0, 11), Random.Shared.Next(0, 6)));
        }
    }
}
