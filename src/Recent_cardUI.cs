/*
 * Shows one entry of the player's PvP battle history and lets them rematch or befriend the
 * opponent. AssignCardData uses playerIsAttacker to decide whether the opponent is the target or
 * the attacker. It then fills the image, symbol, text and win/loss label, and copies the
 * opponent's ids and name into the target fields that OnButtonAddFriend and YesNoFunction later
 * read. In the tournament scene the battle button is hidden for blacklisted opponents or after the
 * tournament end date. OnClick turns on the blocker and opens the rematch panel with YesNoFunction
 * as the confirm action.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

public class Recent_cardUI : MonoBehaviour {

    private PVPServerData pvpSrvr;
    public Text playerNameText;
    public Text victoryText;
    public Text timeStampText;


    public Image playerSelectImage;
    public Image playerSelectBorder;

    public Button battleButton;
    public Image symbolImage;
    private PVPHistoryData data;
    ServerData srvr;
    private Rematch_panel rematchPanel;
    public GameObject blocker;

    bool isShielded;

    string shieldTime;
    public GameObject shieldObject;
    public Text shieldTimerText;

    public Button addFriendButton;

    private GameSound sounds;

    PVPMain_Canvas pvpMain_Canvas;
    TournamentScene tournamentScene;
    int tourId;

    /// <summary>
    /// Static and shared by all entries, so the first instance whose Update sees it set clears it
    /// and opens the add-friend window with that instance's targetName.
    /// </summary>
    public static bool friendAdded;

    public AudioClip friendAddedClip;

    string targetId;
    string targetName;
    string targetCardMetaId;
    string targetPlayerCardId;

    void Start()
    {

        // A PVPServerData is created per entry; whichever canvas is found decides whether
        // pvpMain_Canvas or tournamentScene is set, and only one of them is.
        pvpSrvr = new PVPServerData();
        GameObject canvas = GameObject.Find ("PVPMain_Canvas");
        if(canvas != null) {
            pvpMain_Canvas = canvas.GetComponent<PVPMain_Canvas> ();
        } else {
            canvas = GameObject.Find ("Tournament_Canvas");
            tournamentScene = GameObject.Find ("Scripts").GetComponent<TournamentScene>();
        }

        blocker = canvas.transform.FindChild ("blocker").gameObject;

        // sounds stays null when there is no soundObj, which OnButtonAddFriend checks before
        // playing.
        if(GameObject.Find("soundObj") != null)
            sounds = GameObject.Find ("soundObj").GetComponent<GameSound>();
    }

    void Update()
    {
        if(friendAdded)
        {
            friendAdded = false;
            if(pvpMain_Canvas != null)
                pvpMain_Canvas.AddFriendWindow(targetName);
            else if(tournamentScene != null)
                tournamentScene.AddFriendWindow(targetName);
        }
    }

    void TurnOnShield()
    {
        
        // opponentLastAttacked is read as the shield end time. If it is already past, the battle
        // button is shown. Otherwise the button is hidden and the time left is shown as minutes
        // and seconds; for example, 4 minutes 5 seconds left shows "04:05".
        if (data.opponentLastAttacked < ServerData.Instance.GetCurrentServerTime())
        {
            isShielded = false;
            battleButton.gameObject.SetActive(true);
            shieldObject.SetActive(false);
        }
        else
        {
            TimeSpan initialShieldSpan = data.opponentLastAttacked.Subtract(ServerData.Instance.GetCurrentServerTime());
            battleButton.gameObject.SetActive(false);
            shieldObject.SetActive(true);
            shieldTimerText.text = initialShieldSpan.Minutes.ToString("00") + ":" + initialShieldSpan.Seconds.ToString("00");
        }
    }

    public void AssignCardData(PVPHistoryData _data, Rematch_panel _rematchPanel, bool hasBeenAttacked, int tourID = -1)
    {
        // Clearing the shared flag stops a pending add-friend request from an earlier assignment
        // from opening a window.
        friendAdded = false;

        srvr = ServerData.Instance;
        rematchPanel = _rematchPanel;
        data = _data;
        tourId = tourID;
        timeStampText.text = Util.CalculateTimeStamp(data.opponentLastAttacked);
        // The battle button and shield start in their default state on each call; the tournament
        // checks below may hide the button again.
        battleButton.gameObject.SetActive(true);
        shieldObject.SetActive(false);


        // In the attacker branch the opponent is the target, so attackerWon directly means the
        // player won.
        if (data.playerIsAttacker)
        {
            CardMeta cm = srvr.cardsMetaList[_data.targetMetaId];
            playerSelectBorder.gameObject.SetActive(false);
            cm.loadImageToSprite(null, playerSelectImage, 0, delegate 
            {
                if(playerSelectBorder != null)
                    playerSelectBorder.gameObject.SetActive((playerSelectBorder.sprite != null 
                        && !string.IsNullOrEmpty(playerSelectBorder.sprite.name)));
            }, false, playerSelectBorder);

            int type = cm.symbolType;
            Sprite sprite = Resources.Load<Sprite>("Sprites/Match3Symbols/i_" + Values.symbolNames[type - 1]);
            symbolImage.overrideSprite = sprite;
            symbolImage.color = Color.clear;

            string playerName = "you attacked <color=#C12B05ff>" + data.targetName + "</color>";
            playerNameText.text = playerName;
            if (data.attackerWon)
            {
                playerWon();
            }
            else
            {
                playerLost();
            }

            // Either check alone hides the button: a blacklisted opponent id, or a tournament end
            // date at or before the current server time.
            if(Application.loadedLevelName == Values.scenes[Values.scn_tournament])
            {
                if(ServerData.Instance.tourServerData.tourUserMeta.blackListedPlayerIds.Contains(data.targetObjectId))
                {
                    battleButton.gameObject.SetActive(false);
                }
                if(ServerData.Instance.tourServerData.tourMeta.endDate.CompareTo(ServerData.Instance.GetCurrentServerTime()) <= 0)
                {
                    battleButton.gameObject.SetActive(false);
                }
            }
            // These fields feed both the friend request and the rematch validation, so they must
            // always describe the opponent, not the player.
            targetId = _data.targetObjectId;
            targetName = _data.targetName;
            targetPlayerCardId = _data.targetPlayerCardId;
            targetCardMetaId = _data.targetMetaId;

        }
        else
        {
            CardMeta cm = srvr.cardsMetaList[_data.attackerMetaId];
            playerSelectBorder.gameObject.SetActive(false);
            cm.loadImageToSprite(null, playerSelectImage, 0, delegate 
            {
                if(playerSelectBorder != null)
                    playerSelectBorder.gameObject.SetActive((playerSelectBorder.sprite != null 
                        && !string.IsNullOrEmpty(playerSelectBorder.sprite.name)));
            }, false, playerSelectBorder);

            int type = cm.symbolType;
            Sprite sprite = Resources.Load<Sprite>("Sprites/Match3Symbols/i_" + Values.symbolNames[type - 1]);
            symbolImage.overrideSprite = sprite;
            symbolImage.color = Color.clear;

            string playerName = "you were attacked by <color=#C12B05ff>" + data.attackerName + "</color>";
            playerNameText.text = playerName;
            // In the defender branch the result is inverted: the player won when the attacker
            // lost, except that while PVPMain_Canvas.tutorialBlock is set the entry always shows a
            // loss.
            if(!PVPMain_Canvas.tutorialBlock)
            {
                if (data.attackerWon)
                {
                    playerLost();
                }
                else
                {
                    playerWon();
                }
            }
            else
            {
                playerLost();
            }
            
            if(Application.loadedLevelName == Values.scenes[Values.scn_tournament])
            {
                if(ServerData.Instance.tourServerData.tourUserMeta.blackListedPlayerIds.Contains(data.attackerObjectId))
                {
                    battleButton.gameObject.SetActive(false);
                }
                if(ServerData.Instance.tourServerData.tourMeta.endDate.CompareTo(ServerData.Instance.GetCurrentServerTime()) <= 0)
                {
                    battleButton.gameObject.SetActive(false);
                }
            }
            targetId = _data.attackerObjectId;
            targetName = _data.attackerName;
            targetCardMetaId = _data.attackerMetaId;
            targetPlayerCardId = _data.attackerPlayerCardId;
        }


        // The add-friend button starts visible on each call. It is hidden for players already
        // on the friends list.
        addFriendButton.gameObject.SetActive(true);
        foreach(CardData player in srvr.pvpServerData.pvpFriendsData)
        {
            if(targetId == player.playerObjectId)
            {
                addFriendButton.gameObject.SetActive(false);
            }
        }

        // NPC entries never show the add-friend button, even if they are missing from the friends
        // list.
        if(data.isNPC)
        {
            addFriendButton.gameObject.SetActive(false);
        }
    }


    public void OnButtonAddFriend()
    {
        if(sounds)
            sounds.PlaySound(friendAddedClip);
        Debug.Log("add friend");

        // The window opens straight away, before UpdateFriendsList is called; in the tournament
        // scene pvpMain_Canvas is null and is passed on as null.
        if(pvpMain_Canvas != null)
            pvpMain_Canvas.AddFriendWindow(targetName);
        else if(tournamentScene != null)
            tournamentScene.AddFriendWindow(targetName);
        srvr.pvpServerData.UpdateFriendsList(pvpMain_Canvas,targetId,targetName,targetCardMetaId, targetPlayerCardId);
    }

    private void playerWon()
    {
        victoryText.text ="you won";
        victoryText.color = Values.color_Inactive;
    }

    private void playerLost()
    {
        victoryText.text = "you lost";
        victoryText.color = Values.color_Fail;
    }

    public void OnClick()
    {

        UnityEngine.Events.UnityAction call = delegate
        {
            YesNoFunction();
        };


        blocker.SetActive(true);

        // When the history entry records a stolen card with a non-empty object id, its meta id is
        // passed so the rematch panel can show it; otherwise null is passed.
        if (data.stolenCard.cardDataObjectId != string.Empty)
        {
            rematchPanel.CreateRematchPanel(data, call, playerSelectImage, symbolImage, data.stolenCard.cardMetaId);
        }
        else
        {
            rematchPanel.CreateRematchPanel(data, call, playerSelectImage, symbolImage, null);
        }
    }

    void YesNoFunction()
    {
        Input.ResetInputAxes();
        Util.handleTouch();
        // The rematch validation uses the stored opponent ids with a fixed points value of 1 and
        // no CardData, unlike the card list, which passes the card's own points and data.
        srvr.pvpServerData.ValidatePVPBattle(targetId, targetName, targetPlayerCardId,tourId, 1, null);
    }
}
