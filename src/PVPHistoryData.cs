/*
 * Records one PVP battle as seen by the local player. It is created empty and then filled by
 * loadData from a server history record. loadData also uses the ServerData player id to work out
 * which side the local player was on. Deck lists, rewards and the extra gold, XP and silver keep
 * their defaults here.
 */
using System.Collections.Generic;
using System;

public class PVPHistoryData
{
    public string objectId;
    public string attackerObjectId;
    public string attackerMetaId;
    public string attackerName;
    public string attackerPlayerCardId;
    public string targetObjectId;
    public string targetPlayerCardId;
    public string targetName;
    public string targetMetaId;
    public int targetLevel;
    public string enemyNotificationId;
    public int battleTypeId;
    public string bragMessage;
    public bool attackerWon = false;
    public bool playerIsAttacker = false;

    public bool isNPC;
    public bool hasRematched = false;

    public List<string> playerDeckIds = new List<string>();
    public List<string> playerDeckMetaIds = new List<string>();
    public List<string> enemyDeckIds = new List<string>();
    public List<string> enemyDeckMetaIds = new List<string>();
    public List<CardData> enemyDeckCardData = new List<CardData>();
    public List<int> rewards = new List<int>();
    public string stolenCardID;
    public string stolenCardMetaID;
    public int tourId = 0;
    public int extraGold = 0;
    public int extraXP = 0;
    public int extraSilver = 0;
    public CardData enemyCardData = new CardData();
    public CardData stolenCard = new CardData();

    public DateTime opponentLastAttacked = new DateTime();
    public int points = 1;

    public PVPHistoryData()
    {
    }

    /// <summary>
    /// Reads every key directly, with no ContainsKey checks. playerIsAttacker is true only when the
    /// record's attackerId equals srvr.my_player.playerObjectId; in every other case the player is
    /// treated as the target.
    /// </summary>
    public void loadData(RestObject pvpHistory, ServerData srvr)
    {
        attackerWon = pvpHistory.Get<bool>("attackerWon");
        attackerObjectId = pvpHistory.Get<string>("attackerId");
        attackerMetaId = pvpHistory.Get<string>("attackerMetaId");
        targetObjectId = pvpHistory.Get<string>("targetId");
        targetMetaId = pvpHistory.Get<string>("targetMetaId");
        attackerName = pvpHistory.Get<string>("attackerName");
        targetName = pvpHistory.Get<string>("targetName");

        if (attackerObjectId == srvr.my_player.playerObjectId)
        {
            playerIsAttacker = true;
        }
        else
        {
            playerIsAttacker = false;
        }
        targetPlayerCardId = pvpHistory.Get<string>("targetPlayerCardId");
        attackerPlayerCardId = pvpHistory.Get<string>("attackerPlayerCardId");
        bragMessage = pvpHistory.Get<string>("bragMessage");
        // A null or empty brag message is replaced with a fixed default line.
        if (string.IsNullOrEmpty(bragMessage))
        {
            bragMessage = "What a Battle!";
        }

        // Only the two id fields of the existing stolenCard object are filled; its other fields
        // keep the values CardData gives them.
        stolenCard.cardDataObjectId = pvpHistory.Get<string>("stolenCard");
        stolenCard.cardMetaId = pvpHistory.Get<string>("stolenCardMeta");
        isNPC = pvpHistory.Get<bool>("isNPC");
        opponentLastAttacked = pvpHistory.Get<DateTime>("timeCompleted");
        tourId = pvpHistory.Get<int>("tourID");
        // A tour id of 0 becomes -1.
        if (tourId == 0)
            tourId = -1;
    }
}
