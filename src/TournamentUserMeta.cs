/*
 * Holds one player's tournament record: LoadTournamentUser fills it from a server row,
 * SaveToServer writes part of it back, and WriteToDebug dumps it to the Unity log. Loading copies
 * only the keys the row has, so absent keys keep their earlier values, and by default it also
 * flags the shared server data as registered for the tournament.
 */
using UnityEngine;
using System.Collections.Generic;
using System;


public class TournamentUserMeta
{
	public string userObjectID;
	public int tourId;
	public string userName;
	public int totalWins;
	public int totalLosses;
	public int battleRank;
	public bool gotReward;
	public string rewardId;
	public int deckId;
	public string lb_id;
	public int maxScore;

	public List<string> targetIds = new List<string>();
	public List<string> attackedByIds = new List<string>();
	public List<string> blackListedPlayerIds = new List<string>();

	public int branchFactor;

	public TournamentUserMeta()
	{
	}


	/// <summary>
	/// The three id lists are appended to, not cleared, so loading into the same instance twice
	/// repeats their entries; each element is cast to string, which throws if the row holds a
	/// non-string value.
	/// </summary>
	public void LoadTournamentUser(RestObject p, ServerData srvr , bool setRegister = true)
	{
		userObjectID = p.ObjectId;

		if(setRegister)
		{
			srvr.tourServerData.isRegisteredForTournament = true;
		}

		if (p.ContainsKey("tourId"))
		{
			tourId = p.Get<int>("tourId");
		}

		if (p.ContainsKey("userName"))
		{
			userName = p.Get<string>("userName");
		}

		if (p.ContainsKey("totalWins"))
		{
			totalWins = p.Get<int>("totalWins");
		}

		if (p.ContainsKey("totalLosses"))
		{
			totalLosses = p.Get<int>("totalLosses");
		}

		if (p.ContainsKey("battleRank"))
		{
			battleRank = p.Get<int>("battleRank");
		}

		if (p.ContainsKey("gotReward"))
		{
			gotReward = p.Get<bool>("gotReward");
		}

		if (p.ContainsKey("rewardId"))
		{
			rewardId = p.Get<string>("rewardId");
		}

		if (p.ContainsKey("deckId"))
		{
			deckId = p.Get<int>("deckId");
		}

		if (p.ContainsKey("targetIds"))
		{
			List<object> tempIds = p.Get<List<object>>("targetIds");
			for (int i = 0; i < tempIds.Count; i++)
			{
				string _id = (string)tempIds[i];
				targetIds.Add(_id);
			}
		}

		if (p.ContainsKey("attackedByIds"))
		{
			List<object> tempAttackedIds = p.Get<List<object>>("attackedByIds");
			for (int i = 0; i < tempAttackedIds.Count; i++)
			{
				string _id = (string)tempAttackedIds[i];
				attackedByIds.Add(_id);
			}
		}

		// The server key is spelled with a lowercase l, unlike the field.
		if (p.ContainsKey("blacklistedPlayerIds"))
		{
			List<object> tempBlackIds = p.Get<List<object>>("blacklistedPlayerIds");
			for (int i = 0; i < tempBlackIds.Count; i++)
			{
				string _id = (string)tempBlackIds[i];
				blackListedPlayerIds.Add(_id);
			}
		}
	}


	/// <summary>
	/// The rewardId argument hides the field of the same name, so the server gets the argument and
	/// the given rank, gotReward comes from the field, and neither local field is updated.
	/// </summary>
	public void SaveToServer(string rewardId, int rank)
	{
		RestObject tourData  = new RestObject( "tournaments_users" , userObjectID);

		tourData["gotReward"] =  gotReward; 
		tourData["rewardId"] =  rewardId; 
		tourData["battleRank"] =  rank; 

		// The save finishes later; on success the object id is copied back from the saved row, on
		// failure the error is only logged.
		tourData.SaveAsync((bool success, string error) => {
			if(success)
			{
				userObjectID = tourData.ObjectId;
			}
			else
			{
				Debug.Log(error);
			}
		});
	}

	//Debug Stuff

	public void WriteToDebug()
	{
		Debug.Log (this.userObjectID);
		Debug.Log (this.tourId);
		Debug.Log (this.userName);
		Debug.Log (this.totalWins);
		Debug.Log (this.totalLosses);
		Debug.Log (this.battleRank);
		Debug.Log (this.gotReward);
		Debug.Log (this.rewardId);
		Debug.Log (this.deckId);

		Debug.Log("TargetIDS Count:" + this.targetIds.Count);
		foreach(string str in this.targetIds)
		{
			Debug.Log(str);
		}

		Debug.Log("AttackedBy IDS Count:" + this.attackedByIds.Count);
		foreach(string str in this.attackedByIds)
		{
			Debug.Log(str);
		}

		Debug.Log("Blacklisted IDS Count:" + blackListedPlayerIds.Count);
		foreach(string str in blackListedPlayerIds)
		{
			Debug.Log(str);
		}
	}
}
