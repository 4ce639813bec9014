/*
 * Holds the ids and card lists for a fortune wheel: three rounds and three rarity tiers, all empty
 * by default.
 */
using UnityEngine;
using System.Collections.Generic;

public class WheelOfFortuneMeta
{
    public string positionId;
    public int maxCards = 0;
	public string historyId;
	public string objectId;
	public List<string> firstRound = new List<string> ();
	public List<string> secondRound = new List<string> ();
	public List<string> thirdRound = new List<string> ();

	public List<string> common = new List<string> ();
	public List<string> uncommon = new List<string> ();
	public List<string> rare = new List<string> ();
}
