/*
 * Loads and updates a player's tournament data through named cloud functions called with
 * RestAPI.CallFunctionAsync, and keeps the parsed results in public fields and lists.
 * Cloud_getCurrentTournament stores the ServerData and player references that every other request
 * reads, so it has to run before any of them. Each request builds a parameter dictionary, adds the
 * shared global parameters through ServerData, and handles its reply in an asynchronous callback.
 * The callbacks set done flags, refill lists, or update counters that other code reads later.
 * TournamentMeta holds one tournament's settings and its award list; it is filled from a
 * RestObject and from a raw award array.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Facebook.MiniJSON;

public class TourServerData {

	/// <summary>
	/// Both references are assigned only in Cloud_getCurrentTournament; every other request method
	/// reads them to build its parameters.
	/// </summary>
	PlayerData my_player;
	ServerData srvr;

	/// <summary>
	/// These completion flags are set to true inside the response callbacks, and this class only
	/// ever sets them to true.
	/// </summary>
	public bool doneLoadingTournament = false;
	private bool doneRegistering = false, doneUpdatingBattle = false;
    public bool isRegisteredForTournament = false;
	public bool battleUpdated;
    public bool doneGettingLB = false;
    public bool doneFindingRank = false;
    public bool doneGettingPlayerLB = false;

    /// <summary>
    /// Set to null when the server reports no active tournament, and created again on a later load
    /// that returns one.
    /// </summary>
    public TournamentMeta tourMeta = new TournamentMeta();
    public TournamentUserMeta tourUserMeta = new TournamentUserMeta();

    /// <summary>
    /// Filled from the pastTournaments array on each load; each entry can also receive awards whose
    /// set id matches its awardSetId.
    /// </summary>
    public List<TournamentMeta> pastTourMeta = new List<TournamentMeta>();
    public List<TournamentUserMeta> pastTourUserMeta = new List<TournamentUserMeta>();

    /// <summary>
    /// Both opponent lists are filled by Cloud_getTourPVPList, and its getStronger argument picks
    /// which one is cleared and filled.
    /// </summary>
    public List<CardData> tourPVPList = new List<CardData>();
    public List<CardData> strongerTourPVPList = new List<CardData>();

    public List<LeaderMeta> leaderboard = new List<LeaderMeta>();
	/// <summary>
	/// Filled by Cloud_getLeaderboardAroundPlayer from the topHalf and bottomHalf arrays of the
	/// reply.
	/// </summary>
	public List<LeaderMeta> abovePlayer = new List<LeaderMeta>();
	public List<LeaderMeta> belowPlayer = new List<LeaderMeta>();

	/// <summary>
	/// Cloud_getRanksFromIds appends to this list and does not clear it first.
	/// </summary>
	public List<LeaderMeta> friendsRanks = new List<LeaderMeta>();

    List<PVPHistoryData> pvpHistoryData = new List<PVPHistoryData>();
    public string registeredMessage = string.Empty;
    public string battleUpdatedMessage = string.Empty;
    /// <summary>
    /// Stays -1 until Cloud_getRank finds a rank in the cached leaderboard or gets one from the
    /// server.
    /// </summary>
    public int playerRank = -1;

    /// <summary>
    /// Fetches the active tournament, the player's entry in it, past tournaments, the player's past
    /// entries and awards in one request, then spreads the awards over the current and past
    /// tournaments.
    /// </summary>
    public void Cloud_getCurrentTournament(ServerData srvr)
    {
        // Later requests use these stored references, so this method must run before any of them.
        this.srvr = srvr;
        my_player = srvr.my_player;
        // Used with runningTime in the callback to record how long the request took; for example,
        // a start of 10.0 and a reply at 12.5 store 2.5.
        float startTime = srvr.runningTime;

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("user_id", my_player.playerObjectId);
        srvr.addCloudGlobalParameters(parameters);

        RestAPI.CallFunctionAsync("tmt_GetCurrentTournament", parameters, (bool success, string jsonData, string error) =>
        {
            // The flag is set before the success check, so it also turns true when the request
            // fails.
            doneLoadingTournament = true;
            srvr.tournamentLoadingTime = srvr.runningTime - startTime;
            if (success)
            {
                Dictionary<string, object> _data = Json.Deserialize(jsonData) as Dictionary<string, object>;
                // An empty reply object skips every section and leaves all stored data as it was.
                if (_data.Count > 0)
                {
                    RestObject attrs = null;
                    List<object> awardAttrs;
                    List<object> pastTourAttrs;
                    List<object> pastUserAttrs;
                    RestObject userAttrs = null;

                    //TOURNAMENT
                    if (_data.ContainsKey("activeTournament"))
                    {
                  
                        if (_data["activeTournament"] != null)
                        {
                            attrs = new RestObject(_data["activeTournament"] as Dictionary<string, object>);
                        }
                        else
                        {
                            // A null activeTournament clears the current tournament, and the award
                            // step below then treats every award as belonging to a past
                            // tournament.
                            tourMeta = null;
                        }
                        if (attrs != null)
                        {
                            // Recreated here because an earlier reply may have set it to null.
                            if (tourMeta == null)
                            {
                                tourMeta = new TournamentMeta();
                            }
                            tourMeta.LoadTournamentMeta(attrs);
                        }
                    }
                    else
                    {
                        Debug.Log("NO TOURNAMENT FOUND");
                    }

                    //TOURNAMENT USER
                    if (_data.ContainsKey("userInfo"))
                    {
                        if (_data["userInfo"] != null)
                        {
                            userAttrs = new RestObject(_data["userInfo"] as Dictionary<string, object>);
                        }
                        else
                        {
                            tourUserMeta = null;
                        }

                        if (userAttrs != null)
                        {
                            if (tourUserMeta == null)
                            {
                                tourUserMeta = new TournamentUserMeta();
                            }
                            // The true argument marks this as the current entry; past entries
                            // below pass false.
                            tourUserMeta.LoadTournamentUser(userAttrs, srvr,true);
                        }

                        Debug.Log("CHECKED TOUR USER");
                    }
                    else
                    {
                        Debug.Log("NO USER FOUND");
                    }

                    //GET PAST TOURNAMENTS
                    if (_data.ContainsKey("pastTournaments"))
                    {
                        pastTourAttrs = _data["pastTournaments"] as List<object>;
                        // The list is rebuilt only when the key is present, so a reply without it
                        // keeps the previous past tournaments.
                        pastTourMeta.Clear();
                        for (int i = 0; i < pastTourAttrs.Count; i++)
                        {
                            RestObject pastattrs = new RestObject(pastTourAttrs[i] as Dictionary<string, object>);
                            TournamentMeta pastTournament = new TournamentMeta();
                            pastTournament.LoadTournamentMeta(pastattrs);
                            pastTourMeta.Add(pastTournament);
                        }
                    }
                    else
                    {
                         Debug.Log("NO PAST TOURNAMENT");
                    }

                    //GET PAST USER INFO
                    if (_data.ContainsKey("pastUserInfo"))
                    {
                        pastUserAttrs = _data["pastUserInfo"] as List<object>;
                        pastTourUserMeta.Clear();
                        for (int i = 0; i < pastUserAttrs.Count; i++)
                        {
                            RestObject puserattrs = new RestObject(pastUserAttrs[i] as Dictionary<string, object>);
                            TournamentUserMeta pastUserMeta = new TournamentUserMeta();
                            pastUserMeta.LoadTournamentUser(puserattrs, srvr, false);
                            pastTourUserMeta.Add(pastUserMeta);
                        }
                    }
                    else
                    {
                        Debug.Log("NO PAST USER INFO");
                    }

                    //GET AWARD
                    List<TournamentAwardMeta> latestAwardList = new List<TournamentAwardMeta>();
                    if (_data.ContainsKey("tournamentAward"))
                    {
                        awardAttrs = _data["tournamentAward"] as List<object>;
                        // LoadTournamentAward clears the list before filling it, so an empty award
                        // array leaves the current tournament's previous awards in place.
                        if(awardAttrs.Count > 0 && tourMeta != null)
                        {
                            tourMeta.LoadTournamentAward(awardAttrs);
                        }

                        // Awards whose setId differs from the current awardSetId are moved out;
                        // for example, with awardSetId 7 and awards of set 7, 7 and 3, the two
                        // set-7 awards stay and the set-3 award moves to latestAwardList.
                        if (tourMeta != null)
                        {
                            foreach (TournamentAwardMeta award in tourMeta.awardList)
                            {
                                if (award.setId != tourMeta.awardSetId)
                                {
                                    latestAwardList.Add(award);
                                }
                            }

                            // The moves are done in a second loop because removing items from
                            // awardList while it is being enumerated would throw.
                            foreach(TournamentAwardMeta award in latestAwardList)
                            {
                                tourMeta.awardList.Remove(award);
                            }
                        }
                        else if (awardAttrs.Count > 0)
                        {
                            // With no current tournament, a temporary TournamentMeta only parses
                            // the array, so that every award becomes a candidate for the past
                            // tournaments.
                            TournamentMeta awardHolder = new TournamentMeta();
                            awardHolder.LoadTournamentAward(awardAttrs);
                            latestAwardList.AddRange(awardHolder.awardList);
                        }

                        // Each moved award is added to every past tournament whose awardSetId
                        // equals its setId; an award that matches none of them is dropped.
                        foreach (TournamentMeta pastTour in pastTourMeta)
                        {
                            for(int i = 0; i < latestAwardList.Count; i++)
                            {
                                if(pastTour.awardSetId == latestAwardList[i].setId)
                                {
                                    pastTour.awardList.Add(latestAwardList[i]);
                                }
                            }
                        }
                    }
                    else
                    {
                        Debug.Log("NO AWARD FOUND");
                    }

                    Debug.Log("DONE RETRIEVING ALL TOURNAMENT RECORD");
                }
            }
            else
            {
                Debug.Log(error);
            }
        });
    }

    /// <summary>
    /// Sends a registration request for the current tournament, including its fees and leaderboard
    /// settings, and calls callback after the reply whether it succeeded or failed.
    /// </summary>
    public void Cloud_registerForTournament(System.Action callback)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        // Uses the fields stored by Cloud_getCurrentTournament, and tourMeta must be non-null
        // here.
        parameters.Add("user_id",my_player.playerObjectId);
        parameters.Add("tournamentId", tourMeta.tourId);
        parameters.Add("username", my_player.username);
        parameters.Add("goldFee", tourMeta.goldFee);
        parameters.Add("silverFee", tourMeta.silverFee);
        parameters.Add("lb_id", tourMeta.lb_id);
        parameters.Add("maxScore", tourMeta.maxScore);
        parameters.Add("branchFactor", tourMeta.branchFactor);
        srvr.addCloudGlobalParameters(parameters);

        RestAPI.CallFunctionAsync("tmt_RegisterForTournament", parameters, (bool success, string jsonData, string error) => 
        {
            if (success)
            {
                Debug.Log(jsonData);
                Dictionary<string, object> _data = Json.Deserialize(jsonData) as Dictionary<string, object>;
                bool status = false;
                bool resourceStatus = false;
                string msg = string.Empty;
                // Each field is updated only when its key is present, so a reply without
                // "registered" leaves isRegisteredForTournament unchanged.
                if (_data.ContainsKey("registered"))
                {
                    status = (bool)_data["registered"];
                    isRegisteredForTournament = status;
                }
                if (_data.ContainsKey("message"))
                {
                    msg = (string)_data["message"];
                    registeredMessage = msg;
                }
                if (_data.ContainsKey("canDeductCurrency"))
                {
                    resourceStatus = (bool)_data["canDeductCurrency"];
                }
            }
            else
            {
                Debug.Log(error);
            }
            callback ();
        });
    }

    /// <summary>
    /// Requests tournament opponents and turns each returned entry into a CardData in either the
    /// normal or the stronger list, while moving tourScene through its loading and done states.
    /// </summary>
    public void Cloud_getTourPVPList(TournamentScene tourScene, bool getStronger = false)
    {
        Debug.Log("Cloud_getTourPVPList");

        // Only the list chosen by getStronger is cleared, so the other list keeps its earlier
        // opponents.
        if (!getStronger)
        {
            tourPVPList.Clear();
        }
        else
        {
            strongerTourPVPList.Clear();
        }

        if(tourScene != null)
        {
            tourScene.serverDataState = tourScene.sd_loading;
        }

        int _totalWins = 0;
        int _totalLosses = 0;
        List<string> _blackListedPLayerIds = new List<string>();

        // Without a tournament entry the request is sent with zero wins, zero losses and an empty
        // blacklist.
        if (srvr.tourServerData.tourUserMeta != null)
        {
            _totalWins = srvr.tourServerData.tourUserMeta.totalWins;
            _totalLosses = srvr.tourServerData.tourUserMeta.totalLosses;
            _blackListedPLayerIds = srvr.tourServerData.tourUserMeta.blackListedPlayerIds;
        }

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("playerId", my_player.playerObjectId);
        parameters.Add("tournamentId",srvr.tourServerData.tourMeta.tourId);
        parameters.Add("deckPower", my_player.totalDeckPower);
        parameters.Add("totalWins", _totalWins);
        parameters.Add("totalLosses", _totalLosses);
        parameters.Add("blacklistedPlayerIds", _blackListedPLayerIds);
        parameters.Add("getStronger", getStronger);
        srvr.addCloudGlobalParameters(parameters);

        RestAPI.CallFunctionAsync("tmt_GetPVPList", parameters, (bool success, string jsonData, string error) =>
        {
            if (success)
            {
                Debug.Log("Cloud_getTourPVPList: " + jsonData);
                // The reply is a JSON array, with one object per opponent.
                List<object> _attrs = Json.Deserialize(jsonData) as List<object>;
                bool blacklistEmpty = false;

                if (_attrs.Count > 0)
                {
                    Debug.Log("Result found " + _attrs.Count);
                    for (int i = 0; i < _attrs.Count; i++)
                    {
                        Dictionary<string, object> _data = _attrs[i] as Dictionary<string, object>;
                        CardData card = new CardData();

                        if (_data.ContainsKey("cardID"))
                        {
                            card.cardMetaId = (string)_data["cardID"];
                        }
                        if (_data.ContainsKey("level"))
                        {
                            // Numbers are read through ToString and int.Parse, so the code does
                            // not depend on which numeric type the JSON parser boxed the value as.
                            card.level = int.Parse(_data["level"].ToString());
                        }
                        if (_data.ContainsKey("userId"))
                        {
                            card.playerObjectId = (string)_data["userId"];
                        }
                        if (_data.ContainsKey("username"))
                        {
                            card.name = (string)_data["username"];
                        }
                        if (_data.ContainsKey("avatarID"))
                        {
                            // The avatar id is stored in cardDataObjectId.
                            card.cardDataObjectId = (string)_data["avatarID"];
                        }
                        if (_data.ContainsKey("blacklistEmpty"))
                        {
                            // Read from every entry, so the last entry that carries the key
                            // decides the value.
                            blacklistEmpty = (bool)_data["blacklistEmpty"];
                        }
                        // Missing numeric fields are set to 0 on the new card.
                        if (_data.ContainsKey("deckPower"))
                        {
                            card.deckPower = int.Parse(_data["deckPower"].ToString());
                        }
                        else
                        {
                            card.deckPower = 0;
                        }
                        if (_data.ContainsKey("point"))
                        {
                            card.points = int.Parse(_data["point"].ToString());
                        }
                        else
                        {
						    card.points = 0;
						}
						
						if (_data.ContainsKey("difficulty"))
                        {
                            card.difficulty = int.Parse(_data["difficulty"].ToString());
                        }
                        else
                        {
						    card.difficulty = 0;
						}
						
						if (_data.ContainsKey("extraGold"))
                        {
                            card.extraGold = int.Parse(_data["extraGold"].ToString());
                        }
                        else
                        {
						    card.extraGold = 0;
						}
						
						if (_data.ContainsKey("extraXP"))
                        {
                            card.extraXP = int.Parse(_data["extraXP"].ToString());
                        }
                        else
                        {
						    card.extraXP = 0;
						}
						
						if (_data.ContainsKey("extraSilver"))
                        {
                            card.extraSilver = int.Parse(_data["extraSilver"].ToString());
                        }
                        else
                        {
						    card.extraSilver = 0;
						}

                        if (getStronger)
                        {
                            strongerTourPVPList.Add(card);
                        }
                        else
                        {
                            tourPVPList.Add(card);
                        }
                    }

                    // When the server reports the blacklist as empty, the local blacklist is
                    // replaced with a new empty list so later requests send none.
                    if (blacklistEmpty && tourUserMeta != null)
                    {
                        tourUserMeta.blackListedPlayerIds = new List<string>();
                    }

                    if (!getStronger)
                    {
                        foreach (CardData card in tourPVPList)
                        {
                            Debug.Log(card.name + " " + card.level + " " + card.deckPower + " " + card.points + " " + card.difficulty);
                        }
                    }
                    else
                    {
                        foreach (CardData card in strongerTourPVPList)
                        {
                            Debug.Log(card.name + " " + card.level + " " + card.deckPower + " " + card.points + " " + card.difficulty);
                        }
                    }
                }
            }
            else
            {
                srvr.CheckInternetConnected();
                Debug.Log(error);
            }

            // The scene is marked done and loaded even after a failed request, so it leaves the
            // loading state either way.
            if (tourScene != null)
            {
                tourScene.serverDataState = tourScene.sd_done;
                if (!getStronger)
                {
                    tourScene.tournamentLoaded = true;
                }
                else
                {
                    tourScene.strongerLoaded = true;
                }
            }
        });
    }

    /// <summary>
    /// Reports the result of a tournament battle against targetId with a point value, and then
    /// copies the server's win and loss totals into tourUserMeta.
    /// </summary>
    public void Cloud_updateTournamentBattle(string targetId, bool playerWon, int point = 1)
    {
        Debug.Log("Point Update: " + point);
        int _pointToBe = 1;

        // Any value of -1 or below is replaced by 1, while 0 passes through; for example, point 0
        // sends 0 and point -5 sends 1.
        if(point > -1)
        {
            _pointToBe = point;
        }
        else
        {
            _pointToBe = 1;
        }

        // The local counters change before the request is sent; a successful reply that contains
        // totals then overwrites them with the server's values.
        if (playerWon && tourUserMeta != null)
        {
            tourUserMeta.totalWins++;
            tourUserMeta.totalLosses--;
        }

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("user_id", my_player.playerObjectId);
        // The tournament settings are read through ServerData.Instance rather than the stored srvr
        // reference.
        parameters.Add("tournamentId", ServerData.Instance.tourServerData.tourMeta.tourId);
        parameters.Add("isTournament", true);
        parameters.Add("didWin", playerWon);
        parameters.Add("targetId", targetId);
        parameters.Add("canUpdateLosses", true);
        parameters.Add("lb_id", ServerData.Instance.tourServerData.tourMeta.lb_id);
        parameters.Add("maxScore", ServerData.Instance.tourServerData.tourMeta.maxScore);
        parameters.Add("branchFactor", ServerData.Instance.tourServerData.tourMeta.branchFactor);
        parameters.Add("points", _pointToBe);
        srvr.addCloudGlobalParameters(parameters);

        RestAPI.CallFunctionAsync("tmt_UpdateUser", parameters, (bool success, string jsonData, string error) =>
        {
            doneUpdatingBattle = true;
            if (success)
            {
                Dictionary<string, object> _data = Json.Deserialize(jsonData) as Dictionary<string, object>;

                // Like the other fields, battleUpdated keeps its previous value when the key is
                // missing.
                if (_data.ContainsKey("updated"))
                {
                    battleUpdated = (bool)_data["updated"];
                }
                if (_data.ContainsKey("message"))
                {
                    battleUpdatedMessage = (string)_data["message"];
                }
                if(tourUserMeta != null)
                {
                    if (_data.ContainsKey("totalWins"))
                    {
                        tourUserMeta.totalWins = int.Parse(_data["totalWins"].ToString());
                    }
                    if (_data.ContainsKey("totalLosses"))
                    {
                        tourUserMeta.totalLosses = int.Parse(_data["totalLosses"].ToString());
                    }
                }

                Debug.Log("Updated Wins: " + tourUserMeta.totalWins);
                Debug.Log("Updated Losses: " + tourUserMeta.totalLosses);
            }
            else
            {
                srvr.CheckInternetConnected();
                Debug.Log(error);
            }
        });
    }

    /// <summary>
    /// Fetches up to limit leaderboard entries for tournamentId into leaderboard, and runs callback
    /// only after a successful reply.
    /// </summary>
    public void Cloud_getLeaderboard(int limit, int tournamentId, System.Action callback, int score = - 1)
    {
        // A new list replaces the old one before the request, so leaderboard stays empty until the
        // reply has been parsed.
        leaderboard = new List<LeaderMeta>();
		
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("user_id", my_player.playerObjectId);
        parameters.Add("score", score);
		parameters.Add("limit", limit);
		parameters.Add("tournamentId", tournamentId);
		srvr.addCloudGlobalParameters(parameters);

		RestAPI.CallFunctionAsync("tmt_GetLeaderboard", parameters, (bool success, string jsonData, string error) =>
		{
			doneGettingLB = true;

			if (success)
			{
				List<object> _attrs = Json.Deserialize(jsonData) as List<object>;
				
				for (int i = 0; i < _attrs.Count; i++)
				{
					Dictionary<string, object> _data = _attrs[i] as Dictionary<string, object>;
				
					LeaderMeta lbmeta = new LeaderMeta();
				
					if (_data.ContainsKey("rank"))
					{
	                    // One is added to each stored rank, so an entry the server reports as rank
	                    // 0 is stored as 1.
	                    lbmeta.rank = int.Parse(_data["rank"].ToString()) + 1;
					}
					if (_data.ContainsKey("username"))
					{
						lbmeta.username = (string)_data["username"];
					}
                    if (_data.ContainsKey("totalWins"))
                    {
                        lbmeta.totalWins = int.Parse(_data["totalWins"].ToString());
                    }
                    if (_data.ContainsKey("totalLosses"))
                    {
                        lbmeta.totalLosses = int.Parse(_data["totalLosses"].ToString());
                    }
					if (_data.ContainsKey("userId"))
					{
						lbmeta.userId = (string)_data["userId"];
					}
					
					leaderboard.Add (lbmeta);	
				}
				doneGettingLB = true;
				if (callback != null)
					callback ();
			}
			else
			{
				Debug.Log(error);
			}
		});
	}

    /// <summary>
    /// Resolves playerRank for tournamentId, first from the cached leaderboard and otherwise
    /// through a server request that needs the tournament's leaderboard settings.
    /// </summary>
    public void Cloud_getRank(int score, int tournamentId)
    {
        bool bps = false;
        // A match in the cached leaderboard sets the rank and the done flag and skips the request;
        // these ranks already include the +1 added when the leaderboard was parsed.
        if (leaderboard.Count > 0)
        {
            foreach (LeaderMeta meta in leaderboard)
            {
                if (meta.userId == my_player.playerObjectId)
                {
                    playerRank = meta.rank;
                    bps = true;
                    doneFindingRank = true;
                    break;
                }
            }
        }
        if (!bps)
        {
            string lb_id = string.Empty;
            int maxScore = 0, branchFactor = 0;
            bool bps2 = false;

            // The leaderboard id, max score and branch factor come from the current tournament
            // when its id matches, and otherwise from the first past tournament with that id.
            if(ServerData.Instance.tourServerData.tourMeta != null)
            {
                if(ServerData.Instance.tourServerData.tourMeta.tourId == tournamentId)
                {
                    lb_id = ServerData.Instance.tourServerData.tourMeta.lb_id;
                    maxScore = ServerData.Instance.tourServerData.tourMeta.maxScore;
                    branchFactor = ServerData.Instance.tourServerData.tourMeta.branchFactor;
                    bps2 = true;
                }
                else
                {
                    foreach(TournamentMeta tourMeta in ServerData.Instance.tourServerData.pastTourMeta)
                    {
                        if(tourMeta.tourId == tournamentId)
                        {
                            lb_id = tourMeta.lb_id;
                            maxScore = tourMeta.maxScore;
                            branchFactor = tourMeta.branchFactor;
                            bps2 = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                foreach (TournamentMeta tourMeta in ServerData.Instance.tourServerData.pastTourMeta)
                {
                    if (tourMeta.tourId == tournamentId)
                    {
                        lb_id = tourMeta.lb_id;
                        maxScore = tourMeta.maxScore;
                        branchFactor = tourMeta.branchFactor;
                        bps2 = true;
                        break;
                    }
                }
            }

            if(bps2)
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("user_id", my_player.playerObjectId);
                parameters.Add("tournamentId", tournamentId);
                // The score argument is sent under the key totalWins.
                parameters.Add("totalWins", score);
                parameters.Add("lb_id", lb_id);
                parameters.Add("maxScore", maxScore);
                parameters.Add("branchFactor", branchFactor);
                srvr.addCloudGlobalParameters(parameters);
                RestAPI.CallFunctionAsync("tmt_GetRank", parameters, (bool success, string jsonData, string error) =>
                {
                    doneFindingRank = true;

                    if (success)
                    {
                        // The reply body is a plain integer, stored as it comes with no +1 added.
                        int r = Convert.ToInt32(jsonData);
                        playerRank = r;
                    }
                    else
                    {
                        srvr.CheckInternetConnected();
                        Debug.Log(error);
                    }
                });
            }
            else
            {
                // When no known tournament has this id, no request is made; the flag is still set,
                // and playerRank keeps its previous value, which is -1 if it was never resolved.
                doneFindingRank = true;
            }
        }
    }

    /// <summary>
    /// Fetches ranks for the given player ids and appends one LeaderMeta per returned entry to
    /// friendsRanks.
    /// </summary>
    public void Cloud_getRanksFromIds(List<string> playerIds, int tournamentId, string lb_id, int maxScore, int branchFactor)
	{
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("userIds", playerIds);
		parameters.Add("tournamentId", tournamentId);
        parameters.Add("lb_id", lb_id);
        parameters.Add("maxScore", maxScore);
        parameters.Add("branchFactor", branchFactor);
        srvr.addCloudGlobalParameters(parameters);

		RestAPI.CallFunctionAsync("tmt_GetRankFromIds", parameters, (bool success, string jsonData, string error) =>
		{
			if (success)
			{
				List<object> _attrs = Json.Deserialize(jsonData) as List<object>;
				
				for (int i = 0; i < _attrs.Count; i++)
				{
				    Dictionary<string, object> _entry = _attrs[i] as Dictionary<string, object>;
				    LeaderMeta frM = new LeaderMeta();
					if (_entry.ContainsKey("userId"))
					{
						frM.userId = _entry["userId"].ToString();
					}
					if (_entry.ContainsKey("score"))
					{
						// The returned score is stored in totalWins, and the rank is stored
						// without the +1 that leaderboard parsing adds.
						frM.totalWins = int.Parse(_entry["score"].ToString());
					}
					if (_entry.ContainsKey("rank"))
					{
						frM.rank = int.Parse(_entry["rank"].ToString());
					}
					friendsRanks.Add(frM);
				}
			}
			else
			{
                srvr.CheckInternetConnected();
                Debug.Log(error);
			}
		});
	}

    /// <summary>
    /// Fetches the leaderboard entries above and below the player for the current tournament into
    /// abovePlayer and belowPlayer.
    /// </summary>
    public void Cloud_getLeaderboardAroundPlayer()
    {
		// Both lists are replaced before the request, so they are empty until the reply has been
		// parsed.
		abovePlayer = new List<LeaderMeta>();
		belowPlayer = new List<LeaderMeta>();
		
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("userId", ServerData.Instance.my_player.playerObjectId);
		// Reads tourMeta and tourUserMeta without null checks, so both must be loaded before this
		// method is called.
		parameters.Add("tourId", ServerData.Instance.tourServerData.tourMeta.tourId);
		parameters.Add("totalWins", ServerData.Instance.tourServerData.tourUserMeta.totalWins);
		parameters.Add("totalLosses", ServerData.Instance.tourServerData.tourUserMeta.totalLosses);
		parameters.Add("lb_id", ServerData.Instance.tourServerData.tourMeta.lb_id);
		parameters.Add("maxScore", ServerData.Instance.tourServerData.tourMeta.maxScore);
		parameters.Add("branchFactor", ServerData.Instance.tourServerData.tourMeta.branchFactor);
		srvr.addCloudGlobalParameters(parameters);
		
		RestAPI.CallFunctionAsync("tmt_GetLeaderboardAroundPlayer", parameters, (bool success, string jsonData, string error) =>
		{
			doneGettingPlayerLB = true;
			
			if (success)
			{
				Debug.Log (jsonData);
				Dictionary<string, object> _data = Json.Deserialize(jsonData) as Dictionary<string, object>;
				
				if (_data.ContainsKey("topHalf"))
				{
					List<object> _attrs = _data["topHalf"] as List<object>;
					Debug.Log(_attrs.Count); 
					for (int i = 0; i < _attrs.Count; i++)
					{						
						Dictionary<string, object> _dt = _attrs[i] as Dictionary<string, object>;
					
						LeaderMeta lbmeta = new LeaderMeta();
						if (_dt.ContainsKey("rank"))
						{
							lbmeta.rank = int.Parse(_dt["rank"].ToString()) + 1;
						}
					
						if (_dt.ContainsKey("username"))
						{
							lbmeta.username = (string)_dt["username"];
						}
                        if (_dt.ContainsKey("totalWins"))
                        {
                            lbmeta.totalWins = int.Parse(_dt["totalWins"].ToString());
                        }
                        if (_dt.ContainsKey("totalLosses"))
                        {
                            lbmeta.totalLosses = int.Parse(_dt["totalLosses"].ToString());
                        }
					    if (_dt.ContainsKey("userId"))
					    {
						    lbmeta.userId = (string)_dt["userId"];
					    }
						
						abovePlayer.Add (lbmeta);	
					}
					
					// The top half is stored in reverse of the order received; for example,
					// entries arriving with ranks 5, 4, 3 end up as 3, 4, 5.
					abovePlayer.Reverse();
				}
				
				if (_data.ContainsKey("bottomHalf"))
				{
					List<object> _attrs = _data["bottomHalf"] as List<object>;
					Debug.Log (_attrs.Count); 
					for (int i = 0; i < _attrs.Count; i++)
					{						
						Dictionary<string, object> _dt = _attrs[i] as Dictionary<string, object>;
					
						LeaderMeta lbmeta = new LeaderMeta();
						if (_dt.ContainsKey("rank"))
						{
							lbmeta.rank = int.Parse(_dt["rank"].ToString()) + 1;
						}
					
						if (_dt.ContainsKey("username"))
						{
							lbmeta.username = (string)_dt["username"];
						}
                        if (_dt.ContainsKey("totalWins"))
                        {
                            lbmeta.totalWins = int.Parse(_dt["totalWins"].ToString());
                        }
                        if (_dt.ContainsKey("totalLosses"))
                        {
                            lbmeta.totalLosses = int.Parse(_dt["totalLosses"].ToString());
                        }
                        if (_dt.ContainsKey("userId"))
					    {
						    lbmeta.userId = (string)_dt["userId"];
					    }
						
						belowPlayer.Add (lbmeta);	
					}
				}
			}
			else
			{
                srvr.CheckInternetConnected();
                Debug.Log(error);
			}
		});
	}

    /// <summary>
    /// Adds one loss to the local entry and sends the new total to the server; it does nothing when
    /// there is no tournament entry.
    /// </summary>
    public void UpdateLosses()
    {
        if (tourUserMeta != null)
        {
            tourUserMeta.totalLosses++;

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("playerId", ServerData.Instance.my_player.playerObjectId);
            parameters.Add("tourId", tourMeta.tourId);
            // The new absolute count is sent, not an increment, so the server receives the value
            // already raised on the line above.
            parameters.Add("totalLosses", tourUserMeta.totalLosses);
            srvr.addCloudGlobalParameters(parameters);

            RestAPI.CallFunctionAsync("tmt_UpdateLosses", parameters, (bool success, string jsonData, string error) =>
            {
                if (success)
                {
                    Debug.Log(jsonData);
                }
                else
                {
                    srvr.CheckInternetConnected();
                    Debug.Log(error);
                }
            });
        }
    }
}

/// <summary>
/// Holds one tournament's settings and award list. LoadTournamentMeta fills it from a server
/// record, and LoadTournamentAward replaces its awards from a raw array.
/// </summary>
public class TournamentMeta
{
    public string tournamentObjectID;
    /// <summary>
    /// -1 until a record containing tourId has been loaded.
    /// </summary>
    public int tourId = -1;
    public DateTime startDate;
    public DateTime endDate;
    public DateTime regStartDate;
    public int goldFee;
    public int silverFee;
    public string description;
    public string title;
    public int type;
    public int userLimit;
    public bool isActive;
    public bool isOver;
    public int awardSetId;
    public string lb_id;
    public int maxScore;
    public int branchFactor;

    public List<TournamentAwardMeta> awardList = new List<TournamentAwardMeta>();

    public TournamentMeta()
    {
    }

    /// <summary>
    /// Copies each field whose key is present; missing dates become DateTime.MinValue, while other
    /// missing fields keep their previous values.
    /// </summary>
    public void LoadTournamentMeta(RestObject p)
    {
        tournamentObjectID = p.ObjectId;

        if (p.ContainsKey("tourId"))
        {
            tourId = p.Get<int>("tourId");
        }

        if (p.ContainsKey("startDate"))
        {
            startDate = p.Get<DateTime>("startDate");
        }
        else
        {
            startDate = DateTime.MinValue;
        }

        if (p.ContainsKey("endDate"))
        {
            endDate = p.Get<DateTime>("endDate");
        }
        else
        {
            endDate = DateTime.MinValue;
        }

        if (p.ContainsKey("regStartDate"))
        {
            regStartDate = p.Get<DateTime>("regStartDate");
        }
        else
        {
            regStartDate = DateTime.MinValue;
        }

        if (p.ContainsKey("goldFee"))
        {
            goldFee = p.Get<int>("goldFee");
        }

        if (p.ContainsKey("silverFee"))
        {
            silverFee = p.Get<int>("silverFee");
        }

        if (p.ContainsKey("description"))
        {
            description = p.Get<string>("description");
        }

        if (p.ContainsKey("title"))
        {
            title = p.Get<string>("title");
        }

        if (p.ContainsKey("type"))
        {
            type = p.Get<int>("type");
        }

        if (p.ContainsKey("userLimit"))
        {
            userLimit = p.Get<int>("userLimit");
        }

        if (p.ContainsKey("isActive"))
        {
            isActive = p.Get<bool>("isActive");
        }

        if (p.ContainsKey("isOver"))
        {
            isOver = p.Get<bool>("isOver");
        }

        if (p.ContainsKey("awardSetId"))
        {
            awardSetId = p.Get<int>("awardSetId");
        }

        if (p.ContainsKey("lb_id"))
        {
            lb_id = p.Get<string>("lb_id");
        }

        // The maxScore and branchFactor fields are read from the server keys lb_maxscore and
        // lb_branch_factor.
        if (p.ContainsKey("lb_maxscore"))
        {
            maxScore = p.Get<int>("lb_maxscore");

        }

        if (p.ContainsKey("lb_branch_factor"))
        {
            branchFactor = p.Get<int>("lb_branch_factor");
        }
    }

    /// <summary>
    /// Clears awardList, then adds one parsed TournamentAwardMeta per array element in the same
    /// order, so an empty array leaves the list empty.
    /// </summary>
    public void LoadTournamentAward(List<object> awards)
    {
        awardList.Clear();
        for (int i = 0; i < awards.Count; i++)
        {
            RestObject awardTable = new RestObject(awards[i] as Dictionary<string, object>);
            TournamentAwardMeta awardMeta = new TournamentAwardMeta();
            awardMeta.LoadAward(awardTable);
            awardList.Add(awardMeta);
        }
    }
}
