/*
 * Holds the data for one quest on the map, filled from a server record by loadFromServerObject.
 * Missing whole-number fields become -1, except xp_req, which becomes 1. Missing text fields
 * become empty strings, and missing rewards come from the Values quest constants. The video store
 * links stay null when absent, and VideoPopupObj relies on that null to decide whether to show its
 * popup. isValid is set only once every field has been read.
 */
using System;
using System.Collections.Generic;

public class SubLocationMeta
{
    public int season;
    public int episode;
    public string season_label;
    public string episode_name;
    public int number;
    public int gameTypeID;
    public int difficulty;
    public int xp_req;
    public int pattern;
    public List<string> opponentMetaIdList = new List<string>();
    public List<string> rewardsList = new List<string>();

    public string pveOpponent;
    public string subLocationID;
    public string subLocationName;

    public string locationID;
    public string locationName;

    public int rewardGold;
    public int rewardSilver;
    public int rewardXP;
    public string questMapObjectId;

    public bool isValid;
    public Uri bgImgUrl;
    public string bgImgName;
    public string v_amazonURL;
    public string v_googleURL;
    public string v_itunesURL;
    public string v_showtimeURL;
    public string v_videoDescription;
    public bool locked = false;
    public int completedRewards = 0;
    public int stars = 0;

    public List<int> battleDifficulty;
    public Uri episodeImgURL;
    public string map_id;
    public DateTime eventEndDate;
    public DateTime episodeUnlockDate;
    public string miscellaneousData;

    /// <summary>
    /// The record's own ObjectId becomes questMapObjectId.
    /// </summary>
    public void loadFromServerObject(RestObject p)
    {
        questMapObjectId = p.ObjectId;
        if (p.ContainsKey("pattern"))
        {
            pattern = p.Get<int>("pattern");
        }
        else
        {
            pattern = -1;
        }
        if (p.ContainsKey("season"))
        {
            season = p.Get<int>("season");
        }
        else
        {
            season = -1;
        }
        if (p.ContainsKey("season_label"))
        {
            season_label = p.Get<string>("season_label");
        }
        else
        {
            season_label = string.Empty;
        }
        if (p.ContainsKey("Episode"))
        {
            episode = p.Get<int>("Episode");
        }
        else
        {
            episode = -1;
        }
        if (p.ContainsKey("episode_name"))
        {
            episode_name = p.Get<string>("episode_name");
        }
        else
        {
            episode_name = string.Empty;
        }
        if (p.ContainsKey("Quest_No"))
        {
            number = p.Get<int>("Quest_No");
        }
        else
        {
            number = -1;
        }
        if (p.ContainsKey("minigame"))
        {
            gameTypeID = p.Get<int>("minigame");
        }
        else
        {
            gameTypeID = -1;
        }
        if (p.ContainsKey("xp_req"))
        {
            xp_req = p.Get<int>("xp_req");
        }
        else
        {
            xp_req = 1;
        }
        if (p.ContainsKey("difficulty"))
        {
            difficulty = p.Get<int>("difficulty");
        }
        else
        {
            difficulty = -1;
        }

        // sub_locations is read with no ContainsKey check, unlike the fields above it.
        subLocationID = p.Get<RestObject>("sub_locations").ObjectId;

        // Reads opponent1 to opponent4 and keeps each non-empty ObjectId in order. The list is
        // appended to and never cleared, so a second call on the same object would add the ids
        // again.
        for (int i = 1; i < 5; i++)
        {
            if (p.ContainsKey("opponent"+i))
            {
                string opponentID = String.Empty;
                opponentID = p.Get<RestObject>("opponent" + i).ObjectId;
                if (opponentID != String.Empty)
                {
                    opponentMetaIdList.Add(opponentID);
                }
            }
        }
        // Same pattern for reward1 to reward3, adding their ObjectIds to rewardsList.
        for (int i = 1; i < 4; i++)
        {
            if (p.ContainsKey("reward" + i))
            {
                string rewardID = String.Empty;
                rewardID = p.Get<RestObject>("reward" + i).ObjectId;
                if (rewardID != String.Empty)
                {
                    rewardsList.Add(rewardID);
                }
            }
        }
        
       

        // Missing reward amounts fall back to Values.questWinGold, Values.questWinSilver and
        // Values.questPVPXP.
        if (p.ContainsKey("rewardGold")) {
			rewardGold = p.Get<int>("rewardGold");
		} else  {
			rewardGold = Values.questWinGold;
		}
		if (p.ContainsKey("rewardSilver")) {
			rewardSilver = p.Get<int>("rewardSilver");
		} else {
			rewardSilver = Values.questWinSilver;
		}
		if (p.ContainsKey("rewardXP"))
        {
            rewardXP = p.Get<int>("rewardXP");
        }
        else {
            rewardXP = Values.questPVPXP;
        }
        // Each video link is set only when its key is present, so it can keep null or an earlier
        // value.
        if (p.ContainsKey("videoURLAmazon")) {
            v_amazonURL = p.Get<string>("videoURLAmazon");
        }
        if (p.ContainsKey("videoURLGoogle")) {
            v_googleURL = p.Get<string>("videoURLGoogle");
        }
        if (p.ContainsKey("videoURLItunes")) {
            v_itunesURL = p.Get<string>("videoURLItunes");
        }
        if (p.ContainsKey("videoURLShowtime")) {
            v_showtimeURL = p.Get<string>("videoURLShowtime");
        } if (p.ContainsKey("videoURLDescription")) {
            v_videoDescription = p.Get<string>("videoURLDescription");
        }
        if (p.ContainsKey("map_id")) {
            map_id = p.Get<string>("map_id");
        }

        // The list is rebuilt on every call. Each element is parsed through its ToString text, so
        // a boxed number 3 becomes "3" and then 3.
        battleDifficulty = new List<int>();
        if (p.ContainsKey("battleDifficulty")) {
            List<object> l = p.Get<List<object>>("battleDifficulty");
            for(int i = 0; i < l.Count; i++) {
                battleDifficulty.Add(int.Parse(l[i].ToString()));
            }
        }

        if (p.ContainsKey("episodeImg"))
        {
            episodeImgURL = p.Get<Uri>("episodeImg");
        }
        // DateTime.MinValue stands for "no date" for both the event end date and the episode
        // unlock date.
        if (p.ContainsKey("eventEndDate")) {
            eventEndDate = p.Get<DateTime>("eventEndDate");
        } else {
            eventEndDate = DateTime.MinValue;
        }
        if (p.ContainsKey("episodeUnlockDate")) {
            episodeUnlockDate = p.Get<DateTime>("episodeUnlockDate");
        } else {
            episodeUnlockDate = DateTime.MinValue;
        }

        if (p.ContainsKey("miscellaneousData")) {
            miscellaneousData = p.Get<string>("miscellaneousData");
        } else {
            miscellaneousData = string.Empty;
        }

        isValid = true;
    }
}
