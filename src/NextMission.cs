/*
 * Picks the quest a player should go to next, then either updates the quest map or loads the quest
 * scene. A tap runs FindNextQuest from season 1. The search scans episodes, locations and
 * sub-locations for the first quest that has never been played or holds few reward cards, raising
 * that card limit pass by pass and then moving to the next season. setNextQuest writes the chosen
 * position onto the player record, and the tap handler reads it back to refresh the map. Start
 * must run before any tap, because it caches the server data and the player that the search uses.
 */
using UnityEngine;
using Undead.HiddenObjects;
using Undead.UI.UIPanels;

public class NextMission : MonoBehaviour
{
	private ServerData srvr;
	private PlayerData player;
	/// <summary>
	/// Stays null when the scene has no "Scripts" object; OnMouseDown then loads the quest scene
	/// instead of updating the map.
	/// </summary>
	private Quests q;
	void Start()
	{
		srvr = ServerData.Instance;
		player = srvr.my_player;
		Util.aspectPos(gameObject,false,true);
		GameObject obj = GameObject.Find ("Scripts");
		if(obj != null)
		{
			q = obj.GetComponent<Quests>();
		}
	}
	void Update ()
	{
	}
	/// <summary>
	/// The search runs in passes by reward count. Pass 0 covers episodes up to the first lock index
	/// and looks for 0 cards. Pass 1 goes up to the second lock index for 0 or 1 cards, and pass 2
	/// covers every episode for up to 2 cards. Pass 3 moves to the next season or falls back. Each
	/// pass returns on its first match, so earlier episodes win over later ones.
	/// </summary>
	void FindNextQuest(int seasonIdx, int rewardNum)
	{
        srvr.my_player.seasonIdx = seasonIdx;
		PlayerQuestData	questData;
		string curQuestObjectId;
		// Lock indices are clamped to the last episode. For example, a lock index of 7 in a season
		// of 5 episodes gives min(7, 4) = 4, so the loops stay inside the list.
		int lockEpisodeIdx1 = System.Math.Min(Values.questEpisodeLockIdx1, srvr.seasonsDict[seasonIdx].myEpisodes.Count -1);
		int lockEpisodeIdx2 = System.Math.Min(Values.questEpisodeLockIdx2, srvr.seasonsDict[seasonIdx].myEpisodes.Count -1);
		if (rewardNum == 0)
		{
			for (int e = 0; e <= lockEpisodeIdx1; e++)
			{
				for (int l = 0; l < srvr.seasonsDict[seasonIdx].myEpisodes[e].locationsList.Count; l++)
				{
					for (int sl=0; sl<srvr.seasonsDict[seasonIdx].myEpisodes[e].locationsList[l].subLocations.Count; sl++)
					{
						curQuestObjectId = srvr.seasonsDict[seasonIdx].myEpisodes[e].locationsList[l].subLocations[sl].questMapObjectId;
						if (player.questsDict.ContainsKey(curQuestObjectId))
						{
							questData = player.questsDict[curQuestObjectId];
							if (questData.rewardsArray.Count == rewardNum)
							{
                                // found a quest with 0 cards!
                                setNextQuest(seasonIdx, e, l, sl, curQuestObjectId);
								return;
							}
						}
						else
						{
							// quest has never been played
                            // found a quest with 0 cards!
                            setNextQuest(seasonIdx, e, l, sl, curQuestObjectId);
							return;
						}
					}
				}
			}
			FindNextQuest(seasonIdx, rewardNum + 1);
		}
		else if (rewardNum == 1)
		{
			for (int e = 0; e <= lockEpisodeIdx2; e++)
			{
				// The reward loop sits outside the location loops, so within one episode every
				// quest with 0 cards is tried before any quest with 1 card.
				for (int r=0; r <= rewardNum; r++)
				{
					for (int l = 0; l < srvr.seasonsDict[seasonIdx].myEpisodes[e].locationsList.Count; l++)
					{
						for (int sl=0; sl<srvr.seasonsDict[seasonIdx].myEpisodes[e].locationsList[l].subLocations.Count; sl++)
						{
							curQuestObjectId = srvr.seasonsDict[seasonIdx].myEpisodes[e].locationsList[l].subLocations[sl].questMapObjectId;
							if (player.questsDict.ContainsKey(curQuestObjectId))
							{
								questData = player.questsDict[curQuestObjectId];
								if (questData.rewardsArray.Count == r)
								{
                                    setNextQuest(seasonIdx, e, l, sl, curQuestObjectId);
                                    return;
								}
							}
							else
							{
                                // quest has never been played
                                // found a quest with 0 cards!
                                setNextQuest(seasonIdx, e, l, sl, curQuestObjectId);
								return;
							}
						}
					}
				}
			}
			FindNextQuest(seasonIdx, rewardNum + 1);

		}
		else if (rewardNum == 2)
		{
			for (int e = 0; e < srvr.seasonsDict[seasonIdx].myEpisodes.Count; e++)
			{
				for (int r=0; r <= rewardNum; r++)
				{
					for (int l = 0; l < srvr.seasonsDict[seasonIdx].myEpisodes[e].locationsList.Count; l++)
					{
						for (int sl=0; sl<srvr.seasonsDict[seasonIdx].myEpisodes[e].locationsList[l].subLocations.Count; sl++)
						{
							curQuestObjectId = srvr.seasonsDict[seasonIdx].myEpisodes[e].locationsList[l].subLocations[sl].questMapObjectId;
							if (player.questsDict.ContainsKey(curQuestObjectId))
							{
								questData = player.questsDict[curQuestObjectId];
								if (questData.rewardsArray.Count == r)
								{
                                    setNextQuest(seasonIdx, e, l, sl, curQuestObjectId);
									return;
								}
							}
							else
							{
                                // quest has never been played
                                // found a quest with 0 cards!
                                setNextQuest(seasonIdx, e, l, sl, curQuestObjectId);
								return;
							}
						}
					}
				}
			}
			FindNextQuest(seasonIdx, rewardNum + 1);
		}
		else
		{
			// A season index below seasonsDict.Count minus eventSeasonCountOffset moves on to the
			// next season, starting again at pass 0; seasons past that bound are never searched.
			if (seasonIdx < (srvr.seasonsDict.Count - srvr.eventSeasonCountOffset))
			{
				FindNextQuest(seasonIdx + 1, 0);
			}
			else
			{
				// just start on the last episode last location and leave it at that.
				if (rewardNum == 3)
				{
					int e = srvr.seasonsDict[seasonIdx].myEpisodes.Count - 1;
					int l = srvr.seasonsDict[seasonIdx].myEpisodes[e].locationsList.Count - 1;
					int sl = 0;
					curQuestObjectId = srvr.seasonsDict[seasonIdx].myEpisodes[e].locationsList[l].subLocations[sl].questMapObjectId;
					setNextQuest(seasonIdx, e, l, sl, curQuestObjectId);
				}
			}
		}
	}
					  
	void OnMouseDown()
	{
		Debug.Log ("NextMission OnMouseDown");
		if (q != null)
		{
			// The map is redirected only in the map or popup state. The episode lock is refreshed
			// for the season just chosen before the episode view updates, and the popup opens only
			// while no lock-building animation is running.
			if (q.state == Quests.s_map || q.state == Quests.s_popup)
			{
				FindNextQuest(1, 0);
				Util.resetTouch();
                q.episodeLockIdx = srvr.getLockEpisodeIdx(player.seasonIdx);
				q.updateEpisode(srvr.my_player.episodeIdx, false);
				if (q.animLockBuildObj == null)
				{
					q.showPopupOfCurrentQuest();
				}
			}
		}
		else
		{
			// With no Quests component, the choice is stored on the player, touch and input axes
			// are reset, and the quest scene is loaded.
			FindNextQuest(1, 0);
			Util.resetTouch();
			Input.ResetInputAxes();
			Util.loadScene(Values.scenes[Values.scn_quests]);
		}
	}

    /// <summary>
    /// Sets the next quest to play.
    /// </summary>
    /// <param name="seasonIdx"></param>
    /// <param name="episodeIdx"></param>
    /// <param name="locationIdx"></param>
    /// <param name="subLocationIdx"></param>
    /// <param name="suggestedQuestMapObjectId"></param>
    void setNextQuest(int seasonIdx, int episodeIdx, int locationIdx, int subLocationIdx, string suggestedQuestMapObjectId)
    {
        // OnMouseDown reads these fields back through player.seasonIdx and
        // srvr.my_player.episodeIdx; player was taken from srvr.my_player in Start.
        player.seasonIdx = seasonIdx;
        player.episodeIdx = episodeIdx;
        player.locationIdx = locationIdx;
        player.subLocationIdx = subLocationIdx;
        player.suggestedQuestMapObjectId = suggestedQuestMapObjectId;
    }
}
