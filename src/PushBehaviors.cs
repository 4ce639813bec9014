/*
 * Sends one battle push notification each time another script sets the static pushPVPMsg flag.
 * Update checks the flag every frame and clears it before sending. Push_PVPMessage builds a title
 * and message from the shared ServerData PVP opponent record and passes them to a remote function.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PushBehaviors : MonoBehaviour
{
    public static bool hasKey;
    public static bool pushPVPMsg;

    void Awake()
    {
    }

    void Start()
    {

    }

    void Update()
    {
        if (PushBehaviors.pushPVPMsg)
        {
            // Cleared before the setting check, so a raised flag is used up even when pushes are
            // off.
            PushBehaviors.pushPVPMsg = false;
            if (Values.pushAndroid_on)
            {
                Push_PVPMessage();
            }
        }
    }

#region PUSH_NOTIFICATIONS

    void Push_PVPMessage()
    {
        Debug.Log("<color=#ffa500ff> Sending Push Notification </color>");

        PVPHistoryData _data = ServerData.Instance.pvpServerData.pvpOpponentData;
        string _title = string.Empty;
        string _message = $"You were attacked by {ServerData.Instance.my_player.username}";

        // When attackerWon is true, the receiving player lost, so the title reads as a defeat.
        if (ServerData.Instance.pvpServerData.pvpOpponentData.attackerWon)
        {
            _title = "DEFEATED!";
            _message += " and lost the fight.";
        }
        else
        {
            _title = "VICTORY!";
            _message += " and won the fight!";
        }

        if (ServerData.Instance.pvpServerData.pvpOpponentData.bragMessage != null &&
     ServerData.Instance.pvpServerData.pvpOpponentData.bragMessage != string.Empty
            )
        {
            // A non-empty brag message replaces the title, but the message text stays as built.
            _title = _data.bragMessage.ToUpper();
        }

        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("playerId", ServerData.Instance.pvpServerData.pvpOpponentData.targetObjectId);
        data.Add("title", _title);
        data.Add("msg", _message);

        RestAPI.CallFunctionAsync("PushNotification_BattleMessage", data, (bool success, string jsonData, string error) =>
        {
            if (success)
            {
            }
            else
            {
                // Only failures are logged, and a success callback does nothing.
                Debug.Log(error);
            }
        });
    }
#endregion

}
