/*
 * Holds card-collection metadata read from server records, plus a list wrapper that groups those
 * entries. CollectionMetaList stores CollectionsMeta items in a list and exposes adding, counting,
 * clearing and non-generic enumeration. Each CollectionsMeta is filled by LoadFieldsFromServer,
 * which copies one RestObject into its fields. CheckUnlockStatus compares the entry's unlock level
 * with the current player's level in ServerData.Instance.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CollectionMetaList : IEnumerable
{
	public bool isLoading;
	public bool isValid;

    public List<CollectionsMeta> cardCollections = new List<CollectionsMeta>();

    public void AddCardCollection(CollectionsMeta cC) {
        cardCollections.Add (cC);
    }
		/// <summary>
		/// The enumerator is non-generic, so a foreach over this list yields each element as
		/// object, and callers must cast it to CollectionsMeta.
		/// </summary>
		public IEnumerator GetEnumerator() {
			return cardCollections.GetEnumerator();

		}
		public int Count() {
			return cardCollections.Count;
		}
		public void Clear() {
			cardCollections.Clear ();
		}
  
      
}

public class CollectionsMeta
{
    public string name;
    public string objectID;
    public Sprite img;
    public int unlockLevel;
    public int unlockSeason;
    public int totalCards; // max 5
    /// <summary>
    /// Holds up to five card object ids, in slots filled from the keys card1 to card5; a slot stays
    /// null when its key is absent.
    /// </summary>
    public string[] cards = new string[5];
    public bool[] unlockStatus = new bool[5];
    public string rewardCard;
    public int rewardXP;
    public int rewardGold;
    public int rewardSilver;

    public bool isUnlocked = false;
    public float collectedPercentage;

    public bool isLimited;
    public DateTime expiredAt;

    void Start()
    {
        isUnlocked = CheckUnlockStatus();
        Debug.Log (isUnlocked);
    }

    /// <summary>
    /// Equality counts as unlocked: a level 5 player against unlockLevel 5 returns true. An
    /// unlockLevel of 0, the value set when the server sends none, unlocks for any level of zero or
    /// more.
    /// </summary>
    public bool CheckUnlockStatus()
    {
        int userLevel = ServerData.Instance.my_player.level;

        Debug.Log (userLevel + " " + unlockLevel);
        if (userLevel >= unlockLevel)
        {
            return true;
        }
        return false;
    }

    public void LoadFieldsFromServer(RestObject p)
    {

        // A null record leaves every field as it was.
        if (p != null)
        {
			objectID = p.ObjectId;
            if (p.ContainsKey("name"))
            {
                name = p.Get<string>("name");
            }
            // Slot i reads the key "card" + (i + 1), so index 0 maps to card1 and index 4 maps to
            // card5. Each present key is read as a RestObject, and only its ObjectId is kept.
            for (int i = 0; i < cards.Length; i++)
            {
                string card = "card" + (i + 1).ToString();
                if (p.ContainsKey(card))
                {
                    RestObject c = p.Get<RestObject>(card);
                    cards[i] = c.ObjectId;
                    if (cards[i] == null)
                        Debug.Log ("OBJECTID AVAILABLE");
                }
            }

            // Counts the non-null slots: with only card1 and card3 present, totalCards is 2. Slots
            // are not cleared first, so ids left by an earlier call still count.
            totalCards = 0;
            for (int j = 0; j < cards.Length; j++) {
                if (cards[j] != null)
                    totalCards++;
            }

            // When reward_card is absent, rewardCard keeps its previous value, while the numeric
            // rewards below reset to 0.
            if (p.ContainsKey("reward_card"))
            {
                RestObject rc = p.Get<RestObject>("reward_card");
                rewardCard = rc.ObjectId;
            }

            if (p.ContainsKey("reward_xp"))
            {
                rewardXP = p.Get<int>("reward_xp");
            }
            else
            {
                rewardXP = 0;
            }
            if (p.ContainsKey("reward_gold"))
            {
                rewardGold = p.Get<int>("reward_gold");
            }
            else
            {
                rewardGold = 0;
            }
            if (p.ContainsKey("reward_silver"))
            {
                rewardSilver = p.Get<int>("reward_silver");
            }
            else
            {
                rewardSilver = 0;
            }
            if (p.ContainsKey("unlock_level"))
            {
                unlockLevel = p.Get<int>("unlock_level");
            }
            else
            {
                unlockLevel = 0;
            }
            if (p.ContainsKey("unlock_season"))
            {
                unlockSeason = p.Get<int>("unlock_season");
            }
            else
            {
                unlockSeason = 0;
            }
            if (p.ContainsKey("isLimited"))
            {
                isLimited = p.Get<bool>("isLimited");
            } else {
                isLimited = false;
            }
            if (p.ContainsKey("expiredAt"))
            {
                expiredAt = p.Get<DateTime>("expiredAt");
            }
            else {
                // DateTime.MinValue marks a collection that the server sent with no expiry date.
                expiredAt = DateTime.MinValue;
            }
			
        }
        
    }
}
