/*
 * Keeps CardData entries keyed by cardDataObjectId, ignoring repeat adds, with lookup by id or by
 * position. deleteCard also asks the card to delete itself on the server and drops it from the
 * current player's newCards, while RemoveCardFromDeck only removes the local entry.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CardDataList : IEnumerable
{
	public CardDataList(){}
	
	public bool isLoading;
	
	public bool isValid;
	
	public Dictionary<string, CardData> Cards = new Dictionary<string, CardData>();
	public void addCard(CardData c)
	{
		// When the id is already present, the card first stored under it is kept.
		if (!Cards.ContainsKey(c.cardDataObjectId)) 
		{
			Cards.Add(c.cardDataObjectId, c);
		}
	}
	

	public void deleteCard(CardData c)
	{
		CardData card;
		Cards.TryGetValue(c.cardDataObjectId, out card);
		
		if (card == null) 
		{
			Debug.Log("CARDINSTANCECOLLECTION: attempting to delete a card that isn't there");
			return;
		}
		
		// The server deletion is requested before the local entry is removed.
		card.deleteFromServer ();
		Cards.Remove (card.cardDataObjectId);
		
		if(ServerData.Instance.my_player.newCards.Contains(c))
		{
			ServerData.Instance.my_player.newCards.Remove(c);
		}
	}
	
	public CardData getCardbyID(string c)
	{
		if (Cards.ContainsKey (c))
			return Cards [c];

		return null;
	}
	
	public CardData getCard(int i)
	{
		// Counts i down per value, so i = 2 returns the third value in the dictionary's
		// enumeration order; a negative i or i >= Count returns null.
		foreach (CardData c in Cards.Values)
			if (i-- == 0)
				return c;
		return null;
	}
	
	public IEnumerator GetEnumerator()
	{
		// Enumerating yields KeyValuePair<string, CardData> entries, not bare CardData.
		return Cards.GetEnumerator();
	}

	public void Clear()
	{
		Cards.Clear();
	}
	
	public int Count
	{
		get {return Cards.Count;}
	}
	public void RemoveCardFromDeck(CardData c)
	{
		if (Cards.ContainsKey(c.cardDataObjectId))
		{
			Cards.Remove(c.cardDataObjectId);
		}
		else
		{
			Debug.Log("Card is not in deck");
		}
	}
}
