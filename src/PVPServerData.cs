/*
 * Keeps the client-side state for player-versus-player battles and friend lists, and reads and
 * writes it through asynchronous RestObject queries and RestAPI cloud functions. A battle runs in
 * order: PopulatePVPList fills the candidate lists, ValidatePVPBattle calls GetPVPOpponentData to
 * load the opponent's deck and move currentPVPState to pvp_newHistory, CreateNewPVPHistory saves a
 * PVPHistory row and moves to pvp_begin, and UpdatePVPHistory records the outcome on that row. The
 * friend methods read and update the player's friendsLists row, merging game friends, stored
 * Facebook ids and pending Facebook ids into pvpFriendsData. Nothing returns data; callbacks
 * change the shared fields here and set flags on PVPMain_Canvas, Values, Rematch_panel and
 * ServerData.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Facebook;
using Facebook.Unity;
using Facebook.MiniJSON;

public class PVPServerData
{

	//-----------------------------------     pvp data
	public int currentPVPState;
	/// <summary>
	/// State codes that currentPVPState is compared against. pvp_inactive has no initializer, so it
	/// is 0. These are ordinary mutable instance fields, not constants, so changing one changes
	/// what that state means for every method here.
	/// </summary>
	public int pvp_inactive;
	public int pvp_newHistory = 1;
	public int pvp_pause = 2;
	public int pvp_begin = 3;
	public int pvp_notQualified = 5;
	/// <summary>
	/// Newest entries first. PopulateRecentList replaces this list, UpdatePVPHistory inserts at
	/// index 0, and SearchForPlayerByName reads it to get attack timestamps.
	/// </summary>
	public List<PVPHistoryData> pvpHistoryData = new List<PVPHistoryData>();
	/// <summary>
	/// Built by PopulateFriendsList. UpdateFriendsList inserts new friends at the front, and
	/// UpdatePVPHistory updates timeStamp on the entry for the opponent just fought.
	/// </summary>
	public List<CardData> pvpFriendsData = new List<CardData>();

	/// <summary>
	/// PopulatePVPList fills exactly one of these two lists per call, depending on getStronger.
	/// </summary>
	public List<CardData> pvpNewPlayerData = new List<CardData> ();
	public List<CardData> pvpStrongerPlayerData = new List<CardData>();

	/// <summary>
	/// Holds the most recent match from SearchForPlayerByName. A failed or empty search leaves the
	/// previous value in place.
	/// </summary>
	public CardData pvpSearchResult = new CardData();
	/// <summary>
	/// The battle in progress. GetPVPOpponentData replaces it, CreateNewPVPHistory adds the
	/// player's deck and the saved objectId, and UpdatePVPHistory reads all of it.
	/// </summary>
	public PVPHistoryData pvpOpponentData = new PVPHistoryData();

	/// <summary>
	/// UpdatePVPHistory assigns pvpOpponentData to this field before inserting it into
	/// pvpHistoryData.
	/// </summary>
	PVPHistoryData newHistory = new PVPHistoryData();
	bool isQualifiedForBattle;
	/// <summary>
	/// ValidatePVPBattle sets this to an empty string.
	/// </summary>
	public string isQualifiedMessage;
	bool doneValidating;
	bool notQualified;

	//
	//Battle Shield
	//
	public void UpdateShield(double addedTime){
		Debug.Log("UpdateShield");
		// Writes ShieldedUntil on the chosen victim's server object as current server time plus
		// addedTime seconds. For example, 3600 gives one hour after the server clock. The save
		// result is only logged.
		var victim = ServerData.Instance.my_player.chosenVictim.victimPO;		
		victim["ShieldedUntil"] = RestObject.CreateDate(ServerData.Instance.GetCurrentServerTime().AddSeconds(addedTime));
		victim.SaveAsync((bool success, string error)=> {
			if(success){
				Debug.Log("Added Time");
			} else {
				Debug.Log(error);
			}
		});
	}

	//
	//Search For Players
	//
	public void SearchForPlayerByName(string _name){
		// A search for the player's own name, in any letter case, is reported as not found without
		// querying the server.
		if(_name.ToLower() == ServerData.Instance.my_player.canonName){
			PVPMain_Canvas.noFoundPlayer = true;
			return;			
		}

		bool found = false;
		string searchName = _name.ToLower ();
		// Looks up players whose canonName equals the lowercased input. The loop checks the name
		// again and ignores NPCs; if there are several matches, the last one decides both found
		// and pvpSearchResult.
		var playerQuery = new RestObject("player");
		playerQuery.FindAsync(new Dictionary<string, object>() {
			{"canonName", searchName  }
		}, (bool success, List<RestObject> results, string error)=> {
			if(success){
				foreach(var po in results){
					if(po.Get<string>("canonName")==searchName){
						bool isNPC = false;
						if(po.ContainsKey("isNPC")){
							isNPC = po.Get<bool>("isNPC");
						}
						if(!isNPC){
							var newCard = new CardData();
							newCard.cardMetaId = po.Get<RestObject>("avatarCardMetaId").ObjectId;
							newCard.level = po.Get<int>("level");
							newCard.playerObjectId = po.ObjectId;
							newCard.name = po.Get<string>("username");
							newCard.cardDataObjectId = po.Get<RestObject>("avatarCardId").ObjectId;
							// Takes lastAttacked from the player row first. A matching entry in
							// the local history then overrides it with opponentLastAttacked, which
							// can be newer than the server value.
							if(po.ContainsKey("lastAttacked")){
								newCard.timeStamp = po.Get<DateTime>("lastAttacked");
							}
							foreach(var pvp in pvpHistoryData){
								if(pvp.targetObjectId == po.ObjectId){
									newCard.timeStamp = pvp.opponentLastAttacked;
									break;
								}
							}
							pvpSearchResult = newCard;
							found = true;
						} else {
							found = false;
						}
					}
				}
				// Sets one of two static flags on PVPMain_Canvas. If the query fails, neither flag
				// is set.
				if(!found){
					PVPMain_Canvas.noFoundPlayer = true;
				} else {
					PVPMain_Canvas.foundPlayer = true;
				}				
			} else {
				Debug.Log(error);
			}
		});
	}

	//
	//Friends List
	//
	public void UpdateFriendsList(PVPMain_Canvas pvpMain_Canvas, string _targetId, string _targetName, string _targetCardMetaId, string _targetCardId){
		// Adds the friend to the front of the local list and raises Rematch_panel.friendAdded
		// before the server update begins, so the UI shows the friend even if the save later
		// fails.
		var card = new CardData();
		card.cardMetaId = _targetCardMetaId;
		card.playerObjectId = _targetId;
		card.name = _targetName;
		card.cardDataObjectId = _targetCardId;
		pvpFriendsData.Insert(0, card);
		Rematch_panel.friendAdded = true;
		bool pvpMain_CanvasNotNull = pvpMain_Canvas != null;
		
		var friendListQuery = new RestObject("friendsLists");
		friendListQuery.FindAsync(
			new Dictionary<string, object>() {
				{"playerId", RestObject.CreatePointer("player", ServerData.Instance.my_player.playerObjectId)}
			}, (bool success, List<RestObject> results, string error) => {
				if(success){
					// Appends the same friend to four arrays. The arrays must stay index-aligned
					// because PopulateFriendsList reads them by a shared index. Every friendsLists
					// row returned for the player gets the entry.
					foreach(var list in results){
						list.AddToList("friendNames", _targetName);
						list.AddToList("friendIds", _targetId);
						list.AddToList("friendAvatarMetaIds", _targetCardMetaId);
						list.AddToList("friendAvatarCardIds", _targetCardId);
						
						list.SaveAsync((bool success2, string error2) => {
							if (success2){
								Debug.Log("<color=#ffa500ff>UpdateFriendsList with saved!</color>");
							}
							else {
								Debug.Log(error2);
							}	
						});						
					}
					// Clears friendsLoaded as soon as the saves are started, not when they finish,
					// so the canvas will load the list again.
					if(pvpMain_CanvasNotNull){
						pvpMain_Canvas.friendsLoaded = false;
					}
				} else {
					Debug.Log(error);
				}
			}
		);
	}

	//---------------------------------------------------     Validate PVP

	//
	//Validate Battle
	//
	public void ValidatePVPBattle(string _enemyId, string _enemyName, string _enemyCardId, int tourId = -1, int points = 1, CardData cardData = null){
		// Collects the player's id, the target id, the deck's card meta ids and tourId, then loads
		// the opponent through GetPVPOpponentData. A tourId of -1 means the battle is not part of
		// a tournament.
		var srvr = ServerData.Instance;
		var data = srvr.my_player;
		// Resets the state so that other code can tell when the new opponent data has arrived,
		// which is when the state becomes pvp_newHistory.
		currentPVPState = pvp_inactive;
		var isQualifiedForBattle = false;
		var playerCards = new List<string>();
		var parameters = new Dictionary<string, object>();
		parameters.Add("userId", data.playerObjectId);
		parameters.Add("targetId", _enemyId);

		foreach(KeyValuePair<string, CardData> entry in data.myDeck.Cards){
			var card = entry.Value;
			playerCards.Add(card.cardMetaId);
		}

		parameters.Add("playerCards", playerCards);
		parameters.Add("tourId", tourId);
		srvr.addCloudGlobalParameters(parameters);

		isQualifiedForBattle = true;
		isQualifiedMessage = string.Empty;
		GetPVPOpponentData(_enemyId, _enemyName, _enemyCardId, tourId, srvr, points, cardData);
		// Set right after the asynchronous fetch starts, before its callback runs, so this flag
		// does not mean the opponent data has loaded.
		doneValidating = true;
	}

	public void GetPVPOpponentData(string _enemyId, string _enemyName, string _enemyCardId, int tourId, ServerData srvr, int point = 1, CardData cardData = null){
		CardData data = new CardData();
		data.playerObjectId = _enemyId;
		data.name = _enemyName;
		data.cardDataObjectId = _enemyCardId;

		// Creating a new object discards the deck lists and ids from any earlier battle, so later
		// steps start empty. The extra reward values come from the list card that was passed in,
		// if there is one.
		pvpOpponentData = new PVPHistoryData();
		pvpOpponentData.points = point;

		if(cardData != null){
			pvpOpponentData.extraGold = cardData.extraGold;
			pvpOpponentData.extraSilver = cardData.extraSilver;
			pvpOpponentData.extraXP = cardData.extraXP;
		}

		Dictionary<string, object> parms = new Dictionary<string, object>();
		parms["playerId"] = _enemyId;
		srvr.addCloudGlobalParameters(parms);
		// The cloud function's JSON must contain a PlayerCards array and a Player object. If
		// either is missing, the callback throws before the state changes.
		RestAPI.CallFunctionAsync("tmt_GetPVPOpponentData", parms, (bool success, string jsonData, string error) => {
			if(success){
				Debug.Log(jsonData);

				Dictionary<string, object> jsonObj = Json.Deserialize(jsonData) as Dictionary<string, object>;
				List<object> enemyDeckCardsList = jsonObj["PlayerCards"] as List<object>;

				// For each enemy card, adds entries at the same index to three parallel lists: the
				// card's objectId, its CardData and its meta id.
				foreach(object card in enemyDeckCardsList){
					Dictionary<string, object> cardObj = card as Dictionary<string, object>;
					RestObject cardRO = new RestObject(cardObj);
					pvpOpponentData.enemyDeckIds.Add(cardRO.ObjectId);

					CardData newCard = new CardData();
					newCard.loadFromServerObject(cardRO);

					pvpOpponentData.enemyDeckCardData.Add(newCard);					
					pvpOpponentData.enemyDeckMetaIds.Add(newCard.cardMetaId);					
					
				}

				// Target id and name come from the caller's arguments. Level and avatar ids come
				// from the returned Player object.
				pvpOpponentData.targetObjectId = data.playerObjectId;
				pvpOpponentData.battleTypeId = Values.gt_pvpBattle;
				pvpOpponentData.targetName = data.name;
				pvpOpponentData.tourId = tourId;

				RestObject player = new RestObject(jsonObj["Player"] as Dictionary<string, object>);
				Debug.Log(player.ToString());

				pvpOpponentData.targetMetaId = player.Get<RestObject>("avatarCardMetaId").ObjectId;
				pvpOpponentData.targetPlayerCardId = player.Get<RestObject>("avatarCardId").ObjectId;

				pvpOpponentData.targetLevel = player.Get<int>("level");

				// Only a successful load moves the state forward. On failure it stays pvp_inactive
				// and the error is logged.
				currentPVPState = pvp_newHistory;
			} else {
				Debug.LogError(error);
			}
		});
	}

	//Now we can update the history list
	public void CreateNewPVPHistory(){
		// Call this only after currentPVPState reaches pvp_newHistory; otherwise the target fields
		// of pvpOpponentData are still empty.
		var srvr = ServerData.Instance;

		// Appends the current deck to the player deck lists. These lists are only emptied when
		// GetPVPOpponentData creates a new object, so calling this twice for one opponent adds the
		// deck twice.
		foreach(KeyValuePair<string, CardData> entry in srvr.my_player.myDeck.Cards){
			var card = entry.Value;
			pvpOpponentData.playerDeckIds.Add(card.cardMetaId);
			pvpOpponentData.playerDeckMetaIds.Add(card.cardDataObjectId);
		}

		//Create the new object
		RestObject newHistory = new RestObject("PVPHistory") {
			{ "userId", RestObject.CreatePointer("player", srvr.my_player.playerObjectId) },
			{ "playerCardMetaId", RestObject.CreatePointer("cards", srvr.my_player.avatarCardMetaID) },
			{ "userName", srvr.my_player.username },
			{ "playerDeckIds", pvpOpponentData.playerDeckIds },
			{ "playerDeckMetaIds", pvpOpponentData.playerDeckMetaIds },
			{ "attackerPlayerCardId", srvr.my_player.avatarCardID },
			{ "enemyId", RestObject.CreatePointer("player", pvpOpponentData.targetObjectId) },
			{ "cardMetaId", RestObject.CreatePointer("cards", pvpOpponentData.targetMetaId) },
			{ "enemyName", pvpOpponentData.targetName },
			{ "enemyDeckIds", pvpOpponentData.enemyDeckIds },
			{ "enemyDeckMetaIds", pvpOpponentData.enemyDeckMetaIds },
			{ "avatarCardId", pvpOpponentData.targetPlayerCardId },
			{ "userWon", false },
			{ "battleTypeId", pvpOpponentData.battleTypeId },
			{ "isComplete", false },
			{ "enemyNotified", false },
			{ "enemyNotificationId", string.Empty },
			{ "isNPC", false }
		};
		// The tourId field is written only for tournament battles. With the default of -1 the row
		// has no tourId.
		if(pvpOpponentData.tourId > -1){
			newHistory["tourId"] = pvpOpponentData.tourId;
		}

		Debug.Log(newHistory.ToString());
		
		// The saved objectId is what UpdatePVPHistory uses to find this row later. Success moves
		// the state to pvp_begin; failure moves it back to pvp_inactive.
		newHistory.SaveAsync((bool success, string error) => {
			if(success){
				pvpOpponentData.objectId = newHistory.ObjectId;
				currentPVPState = pvp_begin;
			} else {
				Debug.Log("<color=#ffa500ff>Unable to Create New PVPHistory</color> " + error);
				currentPVPState = pvp_inactive;
			}
		});
	}

	public void UpdatePVPHistory(bool _didWin){
		var srvr = ServerData.Instance;
		pvpOpponentData.attackerWon = _didWin;
		
		// Reads the server time once, so the local history entry, the row's timeCompleted, the
		// victim's lastAttacked and the friend timeStamp all use the same value.
		DateTime timeCompleted = srvr.GetCurrentServerTime();

		newHistory = new PVPHistoryData();
		newHistory = pvpOpponentData;
		newHistory.opponentLastAttacked = timeCompleted;
		newHistory.attackerMetaId = pvpOpponentData.targetMetaId;
		newHistory.targetName = pvpOpponentData.targetName;
		newHistory.playerIsAttacker = true;
		
		// Inserts at the front so SearchForPlayerByName and the history list see the battle right
		// away, before the server update finishes.
		pvpHistoryData.Insert(0, newHistory);


		//should remove the battle noti out of thier notification list
		if(newHistory.attackerWon){
			List<NotificationMeta> removeListOfNotis = new List<NotificationMeta>();
			foreach(NotificationMeta noti in srvr.my_player.listOfNotis){
				if(noti.type == Values.n_PVPBattle || noti.type == Values.n_stolenCard || noti.type == Values.n_BotBattle){
					if(noti.attackerID == newHistory.targetObjectId){
						removeListOfNotis.Add(noti);
						noti.DeleteNotification();
					}
				}
			}

			if(removeListOfNotis.Count > 0){
				foreach(NotificationMeta targetedNotis in removeListOfNotis){
					if(srvr.my_player.listOfNotis.Contains(targetedNotis)){
						srvr.my_player.listOfNotis.Remove(targetedNotis);
					}				
				}
			}
		}

		// For a tournament battle, sends the result with the opponent's point value. After a win,
		// the opponent's id is added to the blacklist.
		if(pvpOpponentData.tourId > -1){
			srvr.tourServerData.Cloud_updateTournamentBattle(pvpOpponentData.targetObjectId, _didWin, pvpOpponentData.points);
			if(_didWin){
				srvr.tourServerData.tourUserMeta.blackListedPlayerIds.Add(pvpOpponentData.targetObjectId);
			}
		}

		//Find the history object 
		var pvpHistoryQuery = new RestObject("PVPHistory");
		// Relies on the row created by CreateNewPVPHistory being found by its objectId; results[0]
		// is read without a count check.
		pvpHistoryQuery.FindAsync(
			new Dictionary<string, object>() {
				{"objectId", pvpOpponentData.objectId}
			}, (bool success, List<RestObject> results, string error) => {
				if(success){
					Debug.Log("<color=#ffa500ff>Updating PVPHistory </color>");		
					RestObject obj = results[0];						
					obj["userWon"] = pvpOpponentData.attackerWon;								
					obj["isComplete"] = true;		
					obj["timeCompleted"] = RestObject.CreateDate(timeCompleted);								
					obj["bragMessage"] = pvpOpponentData.bragMessage;	
					
					// Stolen card pointers are written only when both the card id and the meta id
					// are set.
					if(pvpOpponentData.stolenCard.cardDataObjectId != null && pvpOpponentData.stolenCard.cardMetaId != null){
						obj["stolenCard"] = RestObject.CreatePointer("playerCards", pvpOpponentData.stolenCard.cardDataObjectId);
						obj["stolenCardMeta"] = RestObject.CreatePointer("cards", pvpOpponentData.stolenCard.cardMetaId);
					}
					
					// The follow-up steps depend on this save succeeding: the push flag, the
					// victim's lastAttacked update, the friend timeStamp and both refresh flags.
					// If the save fails, only the error is logged.
					obj.SaveAsync((bool success2, string error2) => {
						if(success2){
							PushBehaviors.pushPVPMsg = true;
							
							var victimQuery = new RestObject("player");
							victimQuery.FindAsync(
								new Dictionary<string, object>() {
									{"objectId", pvpOpponentData.targetObjectId}
								}, (bool success3, List<RestObject> results3, string error3) => {
									if(success3){
										RestObject victim = results3[0];
										victim["lastAttacked"] = RestObject.CreateDate(timeCompleted);
										victim.SaveAsync((bool success4, string error4) => {
											if(!success4){
												Debug.Log(error4);
											}
										});
									} else {
										Debug.Log(error3);
									}
								}
							);
							
							foreach(CardData friendData in pvpFriendsData){
								if(friendData.playerObjectId == pvpOpponentData.targetObjectId){
									friendData.timeStamp = timeCompleted;
								}
							}
							
							Values.pvp_historyRefresh = true;
							Values.tourRecentRefresh = true;
							
						} else {
							Debug.Log(error2);
						}
					});
									
				} else {
					Debug.Log(error);
				}	
			}
		);
	}

	//
	//PVP List
	//
	public void PopulatePVPList(PVPMain_Canvas pvpMain_Canvas, bool getStronger = false){
		// Switches the canvas to loading and replaces only the list selected by getStronger, so
		// the other list keeps its earlier contents.
		pvpMain_Canvas.serverDataState = pvpMain_Canvas.sd_loading;
		if(!getStronger){
			pvpNewPlayerData = new List<CardData>();
		} else {
			pvpStrongerPlayerData = new List<CardData>();
		}
		int count = 0;
		
		
		var srvr = ServerData.Instance;

		Debug.Log("<color=#ffa500ff>PopulatePVPList </color>");
		var details = new Dictionary<string, object>();
		details.Add("user_id", srvr.my_player.playerObjectId);
		details.Add("power", srvr.my_player.totalDeckPower);
		details.Add("level", srvr.my_player.level);
		details.Add("getStronger", getStronger);
		srvr.addCloudGlobalParameters(details);
		
		CardData newCard = new CardData();
		
		// Sends the player's id, deck power, level and getStronger to the loadPVPUsers cloud
		// function, which is expected to return a JSON array of player objects.
		RestAPI.CallFunctionAsync("loadPVPUsers", details, (bool success, string jsonData, string error) => {
			// For the normal list, the canvas returns to sd_done even if the call failed. For the
			// stronger list, the state is left unchanged here.
			if(!getStronger){
				pvpMain_Canvas.serverDataState = pvpMain_Canvas.sd_done;
			}
			if(success){
				List<object> pvpPlayers = Json.Deserialize(jsonData) as List<object>;
				for(int i=0; i < pvpPlayers.Count; i++){
					Dictionary<string, object> pvpPlayerData = pvpPlayers[i] as Dictionary<string, object>;
					newCard = new CardData();
					// The keys cardID, level, userID, username and avatarID must be present, or
					// the lookup throws. Numbers pass through ToString before int.Parse, so a
					// parsed value of 12 becomes "12" and then 12.
					newCard.cardMetaId = pvpPlayerData["cardID"].ToString();
					string lvl = pvpPlayerData["level"].ToString();
					newCard.level = int.Parse(lvl);
					newCard.playerObjectId = pvpPlayerData["userID"].ToString();
					newCard.name = pvpPlayerData["username"].ToString();
					// deckPower stays at its CardData default when the key is missing. The extra
					// rewards and difficulty are set to 0 explicitly.
					if(pvpPlayerData.ContainsKey("deckPower")){
						newCard.deckPower = int.Parse(pvpPlayerData["deckPower"].ToString());	
					}
					if(pvpPlayerData.ContainsKey("extraGold")){
						newCard.extraGold = int.Parse(pvpPlayerData["extraGold"].ToString());
					} else {
						newCard.extraGold = 0;
					}

					if(pvpPlayerData.ContainsKey("extraXP")){
						newCard.extraXP = int.Parse(pvpPlayerData["extraXP"].ToString());
					} else {
						newCard.extraXP = 0;
					}

					if(pvpPlayerData.ContainsKey("extraSilver")){
						newCard.extraSilver = int.Parse(pvpPlayerData["extraSilver"].ToString());
					} else {
						newCard.extraSilver = 0;
					}

					if(pvpPlayerData.ContainsKey("difficulty")){
						newCard.difficulty = int.Parse(pvpPlayerData["difficulty"].ToString());
					} else {
						newCard.difficulty = 0;
					}

					string cardIDString = pvpPlayerData["avatarID"].ToString();

					newCard.cardDataObjectId = cardIDString;
					
					if(!getStronger){
						pvpNewPlayerData.Add(newCard);
					} else {
						pvpStrongerPlayerData.Add(newCard);
					}
					count++;
				}
				if(!getStronger){
					foreach(var card in pvpNewPlayerData){
						Debug.Log(card.name + " " + card.deckPower + " " + card.extraGold + " " + card.extraXP + " " + card.extraSilver );
					}
				} else {
					foreach(var card in pvpStrongerPlayerData){
						Debug.Log(card.name + " " + card.deckPower + " " + card.extraGold + " " + card.extraXP + " " + card.extraSilver);
					}
				}
				// The loaded flag for the chosen list is set only when the call succeeds.
				if(!getStronger){
					pvpMain_Canvas.pvpLoaded = true;
				} else {
					pvpMain_Canvas.strongerLoaded = true;
				}
			}

			else {
				Debug.Log("<color=#ffa500ff>No Results</color> " + error);
			}
		});
	}

	//
	//history
	//
	public void PopulateRecentList(System.Action callback, int tournamentID){
		// Empties the history at once, so readers see an empty list until the cloud call returns.
		pvpHistoryData = new List<PVPHistoryData>();
		var srvr = ServerData.Instance;
		Debug.Log("<color=#ffa500ff>PopulateRecentList </color>");
		var details = new Dictionary<string, object>();
		details.Add("user_id", srvr.my_player.playerObjectId);
		details.Add("tournament_id", tournamentID);
		srvr.addCloudGlobalParameters(details);
		
		RestAPI.CallFunctionAsync("loadRecentPVPHistory", details, (bool success, string jsonData, string error) => {
			if(success){				
				Values.pvp_historyRefresh = false;
				List<object> pvpHistories = Json.Deserialize(jsonData) as List<object>;
				List<PVPHistoryData> historyData = new List<PVPHistoryData>();
				List<string> myTargetIds = new List<string>();
				
				for(int i=0; i < pvpHistories.Count; i++){
					RestObject history = new RestObject(pvpHistories[i] as Dictionary<string, object>);
					
					var pvpHistD = new PVPHistoryData();
					// UpdateOpponent sends its own query and fills the opponent's name and avatar
					// later. Those fields can still be missing when callback runs.
					pvpHistD.loadData(history, srvr);
					
					UpdateOpponent(pvpHistD);
					// Collects every player this user attacked so the next loop can mark rows that
					// were answered.
					myTargetIds.Add(pvpHistD.targetObjectId);
					historyData.Add(pvpHistD);
				}

				pvpHistoryData = historyData;

				// Marks a row as rematched when its attacker also appears as a target in some row.
				// For example, if X attacked the player in one row and the player attacked X in
				// another, the row X attacked in gets hasRematched.
				for(int i=0; i<pvpHistoryData.Count; i++){
					for(int j=0; j<myTargetIds.Count; j++){
						if(pvpHistoryData[i].attackerObjectId == myTargetIds[j]){
							pvpHistoryData[i].hasRematched = true;
						}
					}
				}
				
			} else {
				Debug.Log("<color=#ffa500ff>No Results</color> " + error);
			}

			// Invoked whether the call succeeded or failed, so the caller is always notified.
			callback.Invoke();
		});
	}

	//
	//Helper Methods
	//
	void UpdateOpponent(PVPHistoryData data){
		// Picks the other party in the battle: the target if the player attacked, otherwise the
		// attacker. The query result is written back into the same history object.
		string targetId = string.Empty;
		if(data.playerIsAttacker){
			targetId = data.targetObjectId;
		} else {
			targetId = data.attackerObjectId;
		}
		var playerQuery = new RestObject("player");
		playerQuery.FindAsync(
			new Dictionary<string, object>() {
				{"objectId", targetId }
			}, (bool success, List<RestObject> results, string error) => {
				if(success){
					if(results.Count > 0){
						RestObject po = results[0];
						if(data.playerIsAttacker){
							data.targetMetaId = po.Get<RestObject>("avatarCardMetaId").ObjectId;
							data.targetPlayerCardId = po.Get<RestObject>("avatarCardId").ObjectId;
							data.targetName = po.Get<string>("username");
						} else {
							data.attackerMetaId = po.Get<RestObject>("avatarCardMetaId").ObjectId;
							data.attackerPlayerCardId = po.Get<RestObject>("avatarCardId").ObjectId;
							data.attackerName = po.Get<string>("username");
						}
					}
				} else {
					Debug.Log(error);
				}
		});
	}

	//
	//Friends List
	//
	public void PopulateFriendsList(ServerData srvr, PVPMain_Canvas pvpMain_Canvas){
		
		// pvpMain_Canvas may be null. In that case only the ServerData flags report the result.
		var fromMainCanvas = false;
		if(pvpMain_Canvas != null){
			pvpMain_Canvas.serverDataState = pvpMain_Canvas.sd_loading;
			fromMainCanvas = true;
		}
		var server = ServerData.Instance;
		float startTime = srvr.runningTime;
		
		// Replaced immediately and cleared again when the results arrive, so friends appended
		// elsewhere during the query are dropped.
		pvpFriendsData = new List<CardData> ();
		RestObject friendsListQuery = new RestObject("friendsLists");
		friendsListQuery.FindAsync(
			new Dictionary<string, object>() { 
			{"playerId", RestObject.CreatePointer("player", srvr.my_player.playerObjectId)}
		}, (bool success, List<RestObject> results, string error) => {
			if(success){
				pvpFriendsData.Clear();
				if(results.Count >= 1){
					foreach(RestObject result in results){
						// Uses only the row whose playerId is this player. The first such row
						// returns early, which skips the timing and the flag block at the end of
						// the callback.
						if(result.Get<RestObject>("playerId").ObjectId == srvr.my_player.playerObjectId){
							Debug.Log("<color=#ffa500ff>Found Friends List</color>");
							
							
							//===========================  create list of game friends
							List<object> friendNames = result.Get<List<object>>("friendNames");
							List<object> friendIds = result.Get<List<object>>("friendIds");
						    List<object> friendAvatarMetaIds = result.Get<List<object>>("friendAvatarMetaIds");
							List<object> friendAvatarCardIds = result.Get<List<object>>("friendAvatarCardIds");
							
							// The four arrays are read by the same index; entries with a null
							// friend id are skipped. UpdateFriends then refreshes each card's name
							// and avatar in the background.
							for(int i=0; i<friendIds.Count; i++){
								if(friendIds[i] != null){
									var newCard = new CardData();
									newCard.cardMetaId = friendAvatarMetaIds[i].ToString();
									newCard.playerObjectId = friendIds[i].ToString();
									newCard.name = friendNames[i].ToString();
									newCard.cardDataObjectId = friendAvatarCardIds[i].ToString();
									UpdateFriends(newCard);
									pvpFriendsData.Add(newCard);
								}
							}
							
							//================ Pull in Facebook Friends and refresh their playerCard
							List<object> fbFriendsIds = result.Get<List<object>>("fbIds");
							
							if ( ( fbFriendsIds == null ) ) {
								fbFriendsIds = new List<object>();
							}
							
							// Removing each stored id from a copy of the local Facebook friend
							// list leaves only friends not yet stored. For example, local [a, b,
							// c] and stored [a] leave [b, c].
							List<string> newFriendsList = new List<string>(srvr.my_player.fb_friendsList);
							for(int i = 0; i < fbFriendsIds.Count; i++) {
								newFriendsList.Remove(fbFriendsIds[i].ToString());
								
								var newCard = new CardData();
								newCard.facebookId = fbFriendsIds[i].ToString();
								GetFBFriendData(newCard);
								pvpFriendsData.Add(newCard);	
							}
							// New friends are added to fbIds, get a notification once their player
							// is found, are saved to the row and are sent to SyncFBFriends.
							if ( newFriendsList.Count > 0 ) {
								for(int i = 0; i < newFriendsList.Count; i++) {
									fbFriendsIds.Add(newFriendsList[i]);
									Debug.Log("Oh goody... we got a new FB friend!!!");
									var newCard = new CardData();
									newCard.facebookId = newFriendsList[i];
									GetFBFriendData(newCard, SetupNewFriendNotification);
									pvpFriendsData.Add(newCard);							
								}
								result["fbIds"] = fbFriendsIds;
								result.SaveAsync((bool saveSuccess, string saveError) => {
									if (saveSuccess) {
										Debug.Log("Updated FB friends list successfully");
									} else {
										Debug.LogError("Failed updating FB friends list: "+saveError);
									}
								});
								SyncFBFriends(newFriendsList);
							}
							
							//================ Look to see if there's new friends
							Debug.Log("Parsing pending fb ids");
							
							List<object> pendingFriendsIds = result.Get<List<object>>("pendingFbIds");
							if ( ( pendingFriendsIds == null ) ) {
								pendingFriendsIds = new List<object>();
							}
							
							if ( pendingFriendsIds.Count > 0 ) {
								Debug.Log("Sorting through pending fb friends");
								for(int i = 0; i < pendingFriendsIds.Count; i++) {
									// Pending ids that are already stored are skipped. The rest
									// are added with a notification, and then the pending list is
									// saved as empty.
									if ( !fbFriendsIds.Contains(pendingFriendsIds[i]) ) {
										fbFriendsIds.Add(pendingFriendsIds[i]);
										var newCard = new CardData();
										newCard.facebookId = pendingFriendsIds[i].ToString();
										GetFBFriendData(newCard, SetupNewFriendNotification);
										pvpFriendsData.Add(newCard);
									}
								}
								pendingFriendsIds.Clear();
								result["fbIds"] = fbFriendsIds;
								result["pendingFbIds"] = pendingFriendsIds;
								result.SaveAsync((bool saveSuccess, string saveError) => {
									if (saveSuccess) {
										Debug.Log("Updated FB and Pending FB friends lists successfully");
									} else {
										Debug.LogError("Failed Updating FB and Pending FB friends lists: "+saveError);
									}
								});
							} else {
								Debug.Log("No new pending FB Friends");
							}
							
							// Reverses the combined list, so entries added last (pending and newly
							// found Facebook friends) come first.
							pvpFriendsData.Reverse();
							
							srvr.friendListLoaded = true;
							if(fromMainCanvas){
								pvpMain_Canvas.friendsLoaded = true;
								pvpMain_Canvas.serverDataState = pvpMain_Canvas.sd_done;
							}							
							return;
						}
					}
				} else {
					// Set only when the query returns no rows. A row list with no entry for this
					// player falls through without setting it.
					srvr.noFriendListFound = true;
				}
				server.friendListLoadingTime = (float)server.runningTime - startTime;
			} else{
				Debug.Log(error);
			}

			// Reached on query failure, on no rows, or when no row belongs to this player, so the
			// canvas is always released from the loading state.
			if(fromMainCanvas){
				pvpMain_Canvas.friendsLoaded = true;
				pvpMain_Canvas.serverDataState = pvpMain_Canvas.sd_done;
			}
		});
	}

	public void UpdateFriends(CardData data){
		Debug.Log("Updating Friend Avatar and Image for: "+data.name);
		// Stays false until the player query returns, whether it succeeds or fails, so callers can
		// wait on it.
		data.doneUpdatingFriendContent = false;
		
		RestObject query = new RestObject("player");
		query.FindAsync(
			new Dictionary<string, object>() {
			{ "objectId", data.playerObjectId }
		}, (bool success, List<RestObject> results, string error) => {
			if(success){
				RestObject po = results[0];
				
				data.name = po.Get<string>("username");
				var metaId = po.Get<RestObject>("avatarCardMetaId").ObjectId;
				var cardId = po.Get<RestObject>("avatarCardId").ObjectId;
				// Always replaces the name. Avatar ids are replaced only when both new values are
				// non-empty, so a player without an avatar keeps the stored ids.
				if(metaId != null && metaId != string.Empty && cardId != null && cardId != string.Empty){
					data.cardMetaId = metaId;
					data.cardDataObjectId = cardId;
				}
			} else {
				Debug.LogError(error);
			}
			data.doneUpdatingFriendContent = true;			
		});
	}

   /// <summary>
   /// Finds the player by Facebook id and fills the card. callback runs only when a player is
   /// found; doneUpdatingFriendContent is set true in every case.
   /// </summary>
   private void GetFBFriendData(CardData data, Action<CardData> callback = null) {
		Debug.Log ("Getting FB Friend Data");
		RestObject query = new RestObject("player");
		data.doneUpdatingFriendContent = false;
		query.FindAsync(
			new Dictionary<string, object>() {
			{ "facebookId", data.facebookId }
		}, (bool success, List<RestObject> results, string error) => {
			if(success){
				if(results.Count > 0){
					RestObject po = results[0];
					data.playerObjectId = po.ObjectId;
					data.name = po.Get<string>("username");
					data.facebookName = po.Get<string>("facebookName");
					
					var metaId = po.Get<RestObject>("avatarCardMetaId").ObjectId;
					var cardId = po.Get<RestObject>("avatarCardId").ObjectId;
					if(metaId != null && metaId != string.Empty && cardId != null && cardId != string.Empty){
						data.cardMetaId = metaId;
						data.cardDataObjectId = cardId;
					}
					if (callback != null) {
						callback(data);
					}
				}
			} else {
				Debug.LogError(error);
			}
			data.doneUpdatingFriendContent = true;
		});
	}

	/// <summary>
	/// Sends a new-friend notification to the current player about the friend, including the
	/// friend's player id, username and avatar ids.
	/// </summary>
	void SetupNewFriendNotification(CardData data) {
		Debug.Log ("CREATING NOTIFICATION FOR NEW FACEBOOK FRIEND");
		
		ServerData.Instance.CreateNoti(
				ServerData.Instance.my_player.playerObjectId,
				Values.n_newFriend,
				"<color=red>"+data.facebookName+"</color>, has joined the Demimonde. Fight them now!",
				data.playerObjectId,
				data.name,	//	username, not real name or fb name
				false,
				data.cardDataObjectId,
				data.cardMetaId
		);
	}
	
	//
	//Create Friends List
	//
	public void CreateFriendsList(){
		// Creates the player's friendsLists row with one shared empty array for each list.
		// pendingFbIds is not written, and PopulateFriendsList treats a missing list as empty.
		Debug.Log("<color=#ffa500ff>CreateFriendsList</color>");
		var empty = new string[0];
		RestObject list = new RestObject("friendsLists");
		list["playerId"] = RestObject.CreatePointer("player", ServerData.Instance.my_player.playerObjectId);
		list["friendNames"] = empty;
		list["friendIds"] = empty;
		list["friendAvatarMetaIds"] = empty;
		list["friendAvatarCardIds"] = empty;
		list["fbIds"] = empty;
		list.SaveAsync((bool success, string error) => {
			if(success){
				Debug.Log("<color=#ffa500ff>friend list created</color>");
			} else {
				Debug.Log(error);
			}
		});
	}
	
	/// <summary>
	/// Sends the player's Facebook id and the newly found friend ids to the Cloud_SyncFBFriends
	/// function. The result is only logged.
	/// </summary>
	private void SyncFBFriends(List<string> newFriends) {
		Debug.Log("SyncFBFriends");
		var parameters = new Dictionary<string, object>();
		parameters.Add("fbId", ServerData.Instance.my_player.fb_id);
		parameters.Add("fbIds", newFriends);
		ServerData.Instance.addCloudGlobalParameters(parameters);
		Debug.Log("Calling Cloud_SyncFBFriends");
		RestAPI.CallFunctionAsync("Cloud_SyncFBFriends", parameters, (bool success, string result, string error) => {
			if(success){
				Debug.Log("Friends Synced");
			} else {
				Debug.LogError("There was an error: "+error);
			}
		});
	}
}
