/*
 * Keeps the in-app store state that other code reads after asynchronous backend calls.
 * LoadStoreData queries active "inAppStore" objects and turns each complete one into a StoreData
 * in storeData. GetCardPackRewards calls the "getCardPacks" cloud function and fills
 * cardPackRewardIds. SavePurchaseHistory writes one "purchaseHistory" record. None of these
 * methods returns its result to the caller: the callbacks set storeLoaded or hasCardPackRewards,
 * so callers must wait for those flags before reading the lists.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Facebook.MiniJSON;

public class StoreServerData
{
	/// <summary>
	/// Rebuilt by each successful LoadStoreData callback; until then it keeps whatever the previous
	/// load put there.
	/// </summary>
	public List<StoreData> storeData = new List<StoreData> ();
	/// <summary>
	/// Is false from the start of a GetCardPackRewards call until that call's callback succeeds,
	/// and stays false if it fails.
	/// </summary>
	public bool hasCardPackRewards = false;
	public List<string> cardPackRewardIds = new List<string>();

	/// <summary>
	/// Set only after a successful store query and never cleared here, so after a later reload it
	/// stays true.
	/// </summary>
	public bool storeLoaded = false;
	public float storeLoadingTime;

	/// <summary>
	/// Combines the given sale outcome with a snapshot of the current player's level, name, ids and
	/// card total, then saves the record in the background.
	/// </summary>
	public void SavePurchaseHistory(bool _success, string _packId, string _packDesc, string _errorMesg, string _receipt)
	{
		// get player
		PlayerData player = ServerData.Instance.my_player;
		
		RestObject purchaseHistory = new RestObject("purchaseHistory");
		purchaseHistory["saleSuccess"]  = _success;
		purchaseHistory["playerLevel"]  = player.level;
		purchaseHistory["packId"]  = _packId;
		purchaseHistory["packDesc"]  = _packDesc;
		// Written as a pointer built from the "player" class and playerObjectId, not as the plain
		// id string used for facebookId.
		purchaseHistory["playerId"]  = RestObject.CreatePointer("player", player.playerObjectId);
		purchaseHistory["playerName"]  = player.username;
		purchaseHistory["facebookId"]  = player.fb_id;
		purchaseHistory["totalPlayerCards"]  = player.GetCardTotal();
		purchaseHistory["errorMsg"]  = _errorMesg;
		purchaseHistory["receipt"]  = _receipt;
		
		// Runs fire-and-forget: the outcome is only logged and nothing is reported to the caller.
		purchaseHistory.SaveAsync(delegate (bool success, string error) {
			if (success) {
				Debug.Log("Saved Purchase History");
			} else {
				Debug.Log(error);
			}
		});
    }

	public void GetCardPackRewards(string cardPackId, string playerId)
	{
		// Reset before the request so a caller polling the flag cannot mistake an earlier result
		// for this one.
		hasCardPackRewards = false;
		Dictionary<string , object> parameters = new Dictionary<string, object> ();
		parameters.Add ("playerId", playerId);
		parameters.Add ("cardPackId", cardPackId);
		
		// Global CloudData
		ServerData server = ServerData.Instance;
		// The global cloud parameters are added to the same dictionary, so they travel with
		// playerId and cardPackId.
		server.addCloudGlobalParameters(parameters);
		
		RestAPI.CallFunctionAsync ("getCardPacks", parameters, delegate(bool success, string jsonData, string error) {
			if (success){
				
				// The response is expected to be a JSON array whose elements are strings, since
				// each one is cast with (string).
				List<object> ids = Json.Deserialize(jsonData) as List<object>;
				// Cleared only on success, so after a failed call the previous ids remain while
				// hasCardPackRewards is false.
				cardPackRewardIds.Clear();
				
				for (int i = 0; i < ids.Count; i++) {
					string id = (string)ids[i];
					cardPackRewardIds.Add(id);
				}
				
				hasCardPackRewards = true;
			} else {
				Debug.Log (error);
			}
		});
	}

	public void LoadStoreData()
	{
		try {
            ServerData server = ServerData.Instance;
            // Taken before the query so that the callback can measure the round trip, e.g. a start
            // at 12.0 and a callback at 13.5 give a storeLoadingTime of 1.5.
            float startTime = server.runningTime;

            RestObject store = new RestObject("inAppStore");

			// The server filter already asks for isActive true, and each result is checked again
			// before it is used.
			store.FindAsync(new Dictionary<string, object> { {"isActive", true} }
			    , delegate(bool success, List<RestObject> results, string error) {                
					if (success){

						// The list is cleared only inside the success branch, so a failed query
						// leaves the old store entries untouched.
						storeData.Clear();
						
						foreach(RestObject result in results) {
							
							// Entries missing a required key (priceType, packDesc, packId,
							// packName, price, type, storeType) hit continue, so only that entry
							// is skipped and later results are still read.
							if(result.ContainsKey("isActive") && result.Get<bool>("isActive")) {
								
								// A fresh StoreData is made for each result and added only at the
								// end, so a skipped entry never leaves a partial item in
								// storeData.
								StoreData data = new StoreData();
								data.objectId = result.ObjectId;
								
								if(result.ContainsKey("priceType")) {
									data.priceType = (storePriceTypes)result.Get<int>("priceType");
								}
								else {
									continue;
								}
								
								// moneyType, onSale, itemValue and isFeatured are read without a
								// ContainsKey check, unlike the optional keys.
								data.moneyType = result.Get<string>("moneyType");
								
								data.onSale = result.Get<bool>("onSale");					
								// The sale fields are read only for entries on sale; otherwise
								// they keep StoreData's defaults.
								if(data.onSale) {
									if(result.ContainsKey("salePrice")) {
										data.salePrice = result.Get<float>("salePrice");
									}
									if(result.ContainsKey("saleTime")) {
										data.saleTime   = result.Get<DateTime>("saleTime");
									}
									if(result.ContainsKey("salePackDesc")) {
										data.saleDesc = result.Get<string>("salePackDesc");
									}
									if(result.ContainsKey("saleItemValue")) {
										data.saleItemValue = result.Get<int>("saleItemValue");
									}
									
								}
								
								if(result.ContainsKey("packDesc")) {
									data.packDesc = result.Get<string>("packDesc");
								}
								else {
									continue;
								}
								
								if(result.ContainsKey("packId")) {
									data.packId = result.Get<string>("packId");
								}
								else {
									continue;
								}
								
								if(result.ContainsKey("packName")) {
									data.packName = result.Get<string>("packName");
								}
								else {
									continue;
								}
								
								if(result.ContainsKey("platform")) {
									data.platform = result.Get<int>("platform");
								}
								
								if(result.ContainsKey("price")) {
									data.price = result.Get<float>("price");
								}
								else {
									continue;
								}
								
								if(result.ContainsKey("type")) {
									// Both type and storeType are stored as storePackType, cast
									// from their integer values.
									data.type = (storePackType)result.Get<int>("type");
								}
								else {
									continue;
								}
								if(result.ContainsKey("storeType")) {
									data.storeType = (storePackType)result.Get<int>("storeType");
								}
								else {
									continue;
								}
								
								data.itemValue = result.Get<int>("itemValue");
								
								if(result.ContainsKey("packBundleName")) {
									data.bundleName = result.Get<string>("packBundleName");
								}				
								
								if(result.ContainsKey("cardIds")) {
									// Each card id is stored with ToString, so numeric ids become
									// strings too.
									List<object> ids = result.Get<List<object>>("cardIds");
									foreach(object id in ids)
									{
										data.cardIds.Add(id.ToString());
									}
								}
								
								data.isFeatured = result.Get<bool>("isFeatured");
								
								if(result.ContainsKey("commonPowerUps")) {
									data.commonPowerUps = result.Get<int>("commonPowerUps");
								}
								
								if(result.ContainsKey("elitePowerUps")) {
									data.elitePowerUps = result.Get<int>("elitePowerUps");
								}
								
								if(result.ContainsKey("locksInCardPack")) {
									data.locksInCardPack = result.Get<int>("locksInCardPack");
								}
								
								if(result.ContainsKey("facebookProductURL")) {
									data.facebookProductURL = result.Get<string>("facebookProductURL");
								}
								
								if(result.ContainsKey("extraCardPackId")) {
									// A present key holds a referenced object, and only its
									// ObjectId is kept; when the key is absent the field is set
									// explicitly to an empty string.
									data.extraCardPackId = result.Get<RestObject>("extraCardPackId").ObjectId;
								}
								else {
									data.extraCardPackId = string.Empty;
								}
								
								if(result.ContainsKey("bestValue")) {
									data.bestValue = result.Get<bool>("bestValue");
								}
								else {
									data.bestValue = false;
								}
								
								// add
								storeData.Add(data);
							}					
						}

						// Set after the loop even if every result was skipped, so a loaded store
						// can have an empty list.
						storeLoaded = true;
                        // The elapsed time is stored on ServerData, not in this class's own
                        // storeLoadingTime field.
                        server.storeLoadingTime = server.runningTime - startTime;
							
					}
					else {
						Debug.Log(error);
					}
			});
		}
		catch(Exception e) {
            // On an exception the query is treated as a possible connection problem: connectivity
            // is checked and storeLoaded is left unchanged.
            ServerData.Instance.CheckInternetConnected();

			Debug.Log(e.ToString());
		}
		
	}
}
