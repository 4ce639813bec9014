/*
 * Holds one player notification's data, such as an attack result with attacker details and card or
 * avatar references, and can delete that notification on the server by its ID.
 */
using System;

public class NotificationMeta{

    public string notificationID;
    public int type;

    public string playerID;
    public string attackerID;
    public string attackerName;
    public bool playerWon;
    public string message;

    public string cardDataID;
    public string cardMetaID;

    public CardData cardData;
    public CardMeta cardMeta;

    public DateTime createdAt;
    public string attackerAvatarID;
    public string attackerAltAvatarID;
    public int attackerLevel;

    public string enemyAvatarMetaId;
    public string enemyAvatarCardId;

    public int level;

    public void DeleteNotification()
    {
        // Without an ID there is no record to address, so nothing is sent.
        if(!string.IsNullOrEmpty(this.notificationID))
        {
            RestObject ro = new RestObject("playerNotification", this.notificationID);
            // Runs asynchronously, so this method returns before the callback; a failure is only
            // logged.
            ro.DeleteAsync((success, error) =>
                {
                    if(success)
                    {
                        UnityEngine.Debug.Log("DELETED NOTIFICATION");
                    }
                    else
                    {
                        UnityEngine.Debug.Log(error);
                    }
                });
        }
    }
}
