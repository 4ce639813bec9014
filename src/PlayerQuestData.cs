/*
 * Holds one player's progress on a quest map and moves it to and from a server record.
 * loadFromServerObject fills the fields from a fetched record. saveOrCreateServerObject writes
 * them back and keeps the objectId returned by the first successful save.
 */
using System;
using System.Collections.Generic;
using SimpleJson;
using UnityEngine;

public class PlayerQuestData
{
  public string objectId;
  public string questMapId;
  public int numWins;
  public int numLoses;
  public int numAttempts;
  public int numStars;
  public List<string> rewardsArray;

  public PlayerQuestData()
  {
  }

  public void loadFromServerObject(RestObject p)
  {
    this.objectId = p.ObjectId;
    this.numWins = p.Get<int>("numWins");
    this.numLoses = p.Get<int>("numLoses");
    this.numAttempts = p.Get<int>("numAttempts");
    this.numStars = p.Get<int>("numStars");
    this.questMapId = p.Get<RestObject>("questId").ObjectId;
    // Replaced on every load, so a record without rewardsArray leaves an empty list rather than
    // rewards from an earlier load.
    this.rewardsArray = new List<string>();
    if (p.ContainsKey("rewardsArray"))
    {
      List<object> list = p.Get<List<object>>("rewardsArray");
      for (int index = 0; index < list.Count; ++index)
        this.rewardsArray.Add((string) list[index]);
    }
  }

  public void saveOrCreateServerObject(string questMapId)
  {
    // An empty objectId means no record exists yet, so the first save sets the attempt count to
    // one whatever it held.
    if (string.IsNullOrEmpty(this.objectId))
      this.numAttempts = 1;
    RestObject questData = new RestObject("playerQuests", this.objectId){ {
        "rewardsArray",
        (object) this.rewardsArray
      }, {
        "numWins",
        (object) this.numWins
      }, {
        "numLoses",
        (object) this.numLoses
      }, {
        "numStars",
        (object) this.numStars
      }, {
        "numAttempts",
        (object) this.numAttempts
      }, {
        "questId",
        (object) RestObject.CreatePointer("QuestMap", questMapId)
      }, {
        "playerId",
        (object) RestObject.CreatePointer("player", ServerData.Instance.my_player.playerObjectId)
      }
    };
    questData.SaveAsync((Action<bool, string>) ((success, error) =>
    {
      if (success)
      {
        // Keeping the server-assigned id makes the next call save to this record instead of
        // creating another.
        this.objectId = questData.ObjectId;
      }
      else
      {
        UnityEngine.Debug.Log((object) error);
      }
    }));
  }
}
