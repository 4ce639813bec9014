/*
 * Plain holder for a chosen victim's ids, level and NPC flag, plus its chosen card and server
 * objects.
 */
using UnityEngine;

public class ChosenVictimInfo
{
	
	public string name;	// name;
	public string victimID;
	public string avatarCardID;
	public string avatarMetaID;
	public string chosenCardDataID;
	public string chosenCardMetaID;
	
	public int level;		// level
	public bool isNPC;	// NPC?
	
	public CardData chosenCard;
	public RestObject victimPO;
	public RestObject chosenCardPO;
}
