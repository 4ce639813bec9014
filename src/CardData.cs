/*
 * Holds one card a player owns and copies it to and from a "playerCards" record on the server.
 * loadFromServerObject fills the fields from a fetched RestObject and marks the card valid.
 * assignData and assignDataToDeck build a new local card from a CardMeta and leave it invalid
 * until saveToServerObject succeeds. On success the save stores the returned object id and may add
 * the card to a CardDataList. The cardMeta property looks up the definition in ServerData by
 * cardMetaId and caches it, and IsStealable checks lockedUntil against the server clock.
 */
using System;
using UnityEngine;



public class CardData {
	public int level;
	public int stage;
	public int attack;
	public int defense;
	public int numConsumable;
	public bool isValid;
	public string name;
	public int rarity;
	public bool inDeck;
	public string deckName;
	public bool isEvolving;
	public bool isEnhancing;
	public DateTime evolveDate;
	public DateTime enhanceDate;
	public DateTime updatedAt;
	public bool justEvolved;
	public bool justEnhanced;
	public DateTime lockedUntil;
	public bool isNew;
	public string cardDataObjectId;
	public string playerObjectId;
	public string cardMetaId;
	public string facebookId;
	public string facebookName;
	public bool doneUpdatingFriendContent;
	public int deckPower;
	public int difficulty;
	public int extraGold;
	public int extraXP;
	public int extraSilver;
	public DateTime timeStamp;
	private CardMeta m_cardMeta;
	public bool isStealable = true;
	public int points = 1;
	
	public CardData() {}
		


	public CardMeta cardMeta
	{
		// The lookup runs only while the cache is null, so one successful lookup is reused from
		// then on.
		get
		{
			if (m_cardMeta != null)
				return m_cardMeta;
			else
			{
				m_cardMeta = findCardDefFromId(cardMetaId);
				return m_cardMeta;
			}
		}
		set
		{
			// assignData and assignDataToDeck fill this cache directly, so a new card never needs
			// a lookup.
			m_cardMeta = value;
		} 
	}
		
	/// <summary>
	/// Reading cardMeta here starts the lazy lookup if nothing is cached yet.
	/// </summary>
	private void loadName()
	{
		name = cardMeta.name;
	}
		private	CardMeta findCardDefFromId(string cdId)
	{
			return ServerData.Instance.cardsMetaList[cdId];
	}
	
		
		
	/// <summary>
	/// If a key is missing, name, level, stage, attack, defense, rarity, evolveDate, cardMetaId and
	/// playerObjectId keep their old values. The other fields fall back to false, empty, zero or
	/// DateTime.MinValue.
	/// </summary>
	public void loadFromServerObject(RestObject p)
	{
		if(p.ContainsKey("name")){
			name = p.Get<string>("name");
		}
		if(p.ContainsKey("level")){
			level = p.Get<int>("level");
		}
		if(p.ContainsKey("stage"))
		{
			stage = p.Get<int>("stage");
		}
		if(p.ContainsKey("attack"))
		{
			attack = p.Get<int>("attack");
		}
		if(p.ContainsKey("defense"))
		{
			defense =p.Get<int>("defense");
		}
		if(p.ContainsKey("rarity"))
		{
			rarity = p.Get<int>("rarity");
		}
		
		cardDataObjectId = p.ObjectId;
		if(p.ContainsKey("cardsId"))
		{
			// Only the pointer's object id is kept. m_cardMeta is left as it is, so a definition
			// cached earlier is still returned.
			RestObject cardPointer = p.Get<RestObject>("cardsId");
			cardMetaId = cardPointer.ObjectId;
		}
		
		Util.logR("card instance objectid: " + cardDataObjectId);
		Util.logR("card def object id: " + cardMetaId);
		Util.logR("finding card def for" + cardMetaId);
		
		if(p.ContainsKey("playerId"))
		{
			RestObject playerIdPointer = p.Get<RestObject>("playerId");
			playerObjectId = playerIdPointer.ObjectId;
		}
		if(p.ContainsKey("inDeck"))
		{
			inDeck = p.Get<bool>("inDeck");
			}
		else
		{
			inDeck = false;
		}
   
		if(p.ContainsKey("deckName"))
		{
			deckName = p.Get<string>("deckName");
		}
		else
		{
			deckName = string.Empty;
		}
		
		if(p.ContainsKey("isEvolving"))
		{
			isEvolving = p.Get<bool>("isEvolving");
		}
		else
		{
			isEvolving = false;
		}
		if(p.ContainsKey("evolveDate"))
		{
			evolveDate = p.Get<DateTime>("evolveDate");
		}
		if(p.ContainsKey("enhanceDate"))
		{
			enhanceDate = p.Get<DateTime>("enhanceDate");
		}
		else
		{
			enhanceDate = DateTime.MinValue;
		}
		if(p.ContainsKey("numConsumable"))
		{
			numConsumable = p.Get<int>("numConsumable");
		}
		else
		{
			numConsumable  = 0;
		}
		if(p.ContainsKey("lockedUntil"))
		{
			lockedUntil = p.Get<DateTime>("lockedUntil");
		}
		else
		{
			lockedUntil = DateTime.MinValue;
		}
		if(p.ContainsKey("isNew"))
		{
			isNew = p.Get<bool>("isNew");
		}
		else
		{
			isNew = false;
		}
		// If the record has no UpdatedAt, local time is used instead.
		updatedAt =  p.UpdatedAt??DateTime.Now;
		// A missing date becomes DateTime.MinValue, which is year 1, so isEnhancing is false. Any
		// date with a year after 1901 counts as an enhancement in progress.
		if(enhanceDate.Year <= 1901)
			isEnhancing = false;
		else
			isEnhancing = true;
		isValid = true;
	}

	
	
	/// <summary>
	/// Makes a new card at level 1 and stage 1. isValid is false so that the first successful save
	/// adds it to the list.
	/// </summary>
	public void assignData(CardMeta cd, PlayerData ps)
	{
		cardMetaId = cd.objectID;
		m_cardMeta = cd;
		name = cd.name;
		attack = cd.attack;
		level = 1;
		defense = cd.defense;
		stage = 1;
		playerObjectId = ps.playerObjectId;
		rarity = cd.rarity;
		numConsumable = cd.numConsumable;
		isNew = true;

		isValid = false;
	}
	
	/// <summary>
	/// Same as assignData, except the card is marked in a deck. deckName is left unset here.
	/// </summary>
	public void assignDataToDeck(CardMeta cd, PlayerData ps)
	{
		cardMetaId = cd.objectID;
		m_cardMeta = cd;
		name = cd.name;
		attack = cd.attack;
		level = 1;
		defense = cd.defense;
		stage = 1;
		playerObjectId = ps.playerObjectId;
		rarity = cd.rarity;
		numConsumable = cd.numConsumable;
		isNew = true;
		inDeck = true;
		
		isValid = false;
	}


	public void deleteFromServer()
	{
		
		// The delete needs only the class and the object id. If it succeeds the card is marked
		// invalid; if it fails the error is logged.
		RestObject deleteCard =  new RestObject("playerCards", cardDataObjectId);
		deleteCard.DeleteAsync((bool success, string error) => {
			if(success)
			{
				isValid = false;
			}
			else{
				Debug.Log(error);
			}
		});
		
	}
	
	public void saveToServerObject(CardDataList c = null)
	{
		RestObject newCard;
		// If playerObjectId is empty, null or the text "null", or cardMetaId is any of those, the
		// record is saved without the playerId and cardsId pointers.
		if(!(!string.IsNullOrEmpty(playerObjectId) && playerObjectId != "null") ||
			(String.IsNullOrEmpty(cardMetaId)) || cardMetaId == "null")
		{
			newCard =  new RestObject("playerCards", cardDataObjectId) {			
				{ "level",  level},
		        { "stage" , stage }, 
				{ "attack" , attack},
				{ "defense" , defense} ,
				{ "rarity", rarity },
				{ "name" , name},
				{"inDeck" , inDeck} ,
				{"deckName", deckName},
				{"isEvolving", isEvolving},
				{"evolveDate", RestObject.CreateDate(evolveDate)},
				{"enhanceDate", RestObject.CreateDate(enhanceDate)},
				{"numConsumable", numConsumable},
				{"lockedUntil" , RestObject.CreateDate(lockedUntil)},
				{"isNew", isNew}
				
				
			};
		}
		else // no null playerid
		{
		   newCard=  new RestObject("playerCards", cardDataObjectId) {			
				{ "level",  level},
		        { "stage" , stage }, 
				{ "attack" , attack},
				{ "defense" , defense} ,
				{ "rarity", rarity },
				{ "playerId" ,  RestObject.CreatePointer("player", playerObjectId) },
				{"cardsId", RestObject.CreatePointer("cards", cardMetaId)},
				{ "name" , name},
				{"inDeck" , inDeck} ,
				{"deckName", deckName},
				{"isEvolving", isEvolving},
				{"evolveDate", RestObject.CreateDate(evolveDate)},
				{"enhanceDate", RestObject.CreateDate(enhanceDate)},
				{"numConsumable", numConsumable},
				{"lockedUntil" , RestObject.CreateDate(lockedUntil)},
				{"isNew", isNew}
				
				
			};
		}
		newCard.SaveAsync((bool success, string error) => {
			if(success)
			{
				// Keeps the object id reported after the save, so later saves and deletes use it.
				this.cardDataObjectId = newCard.ObjectId;
				// A card is added to c only on its first successful save, because isValid becomes
				// true right after.
				if(!isValid && c != null) //meaning this card not yet added
				{
					c.addCard(this);

				}
				isValid = true;
			}
			else{
				Debug.Log(error);
			}
		});
	}
	
	public void addToDeck(string deckname)
	{
		inDeck = true;
		deckName = deckname;
	}
	
	public void removeFromDeck()
	{
		inDeck = false;
		deckName = string.Empty;
	}
	
	public void writeDebugInfo()
	{
		Debug.Log("card instance, name: " + name);
		Debug.Log("card instance, level: " + level);
	}

	/// <summary>
	/// The local isStealable hides the field, and the field is never updated. Example: if
	/// lockedUntil is MinValue, its year is not above 2014, so the card is stealable. If
	/// lockedUntil is one hour past serverNow, the difference is negative, so it is not stealable.
	/// If the two are equal, the difference is zero, which is not above 0, so it is not stealable
	/// either.
	/// </summary>
	public bool IsStealable() {
		DateTime serverNow = ServerData.Instance.GetCurrentServerTime();
		bool isStealable = true;
		if (lockedUntil.Year > 2014) {
			if (serverNow.Subtract(lockedUntil).TotalSeconds > 0) {
				isStealable = true;
			} else {
				isStealable = false;
			}
		} else {
			isStealable = true;
		}
		return isStealable;
	}
	
	
	
}
