/*
 * Mirrors a playerCollections server record that links a card collection to the current player.
 * The load step reads the record id and collection pointer, and the save step creates or updates
 * the record, then keeps the returned id.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerCollectionData 
{


    public string objectId;
    public string collectionId;
    public List<int> rewardsArray; //track rewards the player has gotten for these collections

    public PlayerCollectionData()
    {

    }

    public void loadFromServerObject(RestObject p)
    {
        objectId = p.ObjectId;
        if (p.ContainsKey("card_collectionId"))
        {
            collectionId = p.Get<RestObject>("card_collectionId").ObjectId;
        }
        else
        {
            // A missing pointer leaves an empty string rather than null.
            collectionId = string.Empty;
        }
    }


    public void saveOrCreateNewEntry(string collectionId)
    {

        RestObject colData = null;

        // An empty objectId means create a new record; once a save succeeds, later calls update
        // that record.
        if (string.IsNullOrEmpty(objectId))
        {
            colData = new RestObject("playerCollections");
        }
        else
        {
            colData = new RestObject("playerCollections", objectId);
        }

        colData.Add("card_collectionId", RestObject.CreatePointer("card_collection", collectionId));
        colData.Add("playerId", RestObject.CreatePointer("player", ServerData.Instance.my_player.playerObjectId));

        colData.SaveAsync((bool success, string error) =>
        {
            if (success)
            {
                // Set inside the async callback, so objectId changes only after a save reports
                // success.
                this.objectId = colData.ObjectId;
            }
            else
            {
                Debug.Log(error);
            }
            return;

        });

    }
	
}
