/*
 * Controls one entry in the home screen's news feed. The create methods fill its headline and
 * message from a notification, an attack record or an invite, and store the action a tap should
 * run. The pointer and drag handlers decide whether a touch is a tap, a vertical scroll handed to
 * the main list's ScrollRect, or a horizontal swipe on the entry's own ScrollRect. They share that
 * decision through HomeScreenManager.staticDrag and isScrolling. Taps then open rematch or friend
 * panels, load scenes or claim invite gold, and the entry removes itself and its server
 * notification once acted on, unless the list is scrolling.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System;

public class NewsFeedManager : MonoBehaviour, IBeginDragHandler, IDragHandler,
IEndDragHandler , IPointerUpHandler
{
    /// <summary>
    /// Filled only by CreateNormalNewsFeed for types 19 and 20; other feed kinds leave it empty.
    /// </summary>
    public string cardDataObjectId = string.Empty;
    public Button newsFeedButton;
    public  Text newsFeedText;
    public  Text headlineText;
    public LayoutElement newsFeedLE;
    public Scrollbar scrollBar;
    /// <summary>
    /// Set only by CreateNormalNewsFeed; OnPointerUp compares it with Values.n_facebookReferral.
    /// </summary>
    public int newsFeedType;
    public GameObject whiteLineImage;
    ScrollRect scrollRect;
    ScrollRect mainScrollRect;

    /// <summary>
    /// True while the current drag has been judged vertical and is being forwarded to
    /// mainScrollRect.
    /// </summary>
    bool mainScrollingMode;
    bool runOnce = true;
    /// <summary>
    /// checkDrag lets OnDrag pick a direction only once per drag; OnEndDrag sets it back to true.
    /// </summary>
    bool checkDrag = true, staticDrag = true, canDoAction=true;
    Vector2 startPos,endPos;
    AttackerMeta attacker ;
    NotificationMeta notification;
    FacebookInviteMeta  fbInviteMeta;
    /// <summary>
    /// Run by OnPointerUp on a tap; it stays null for entries built without one, so tapping them
    /// does nothing.
    /// </summary>
    UnityAction action;
    /// <summary>
    /// Used inside rich-text color tags to tint names in the message.
    /// </summary>
    string newsFeedColor = "red";

    // Use this for initialization
    void Start () {
        newsFeedLE = gameObject.GetComponent<LayoutElement>();
        scrollRect = gameObject.GetComponent<ScrollRect>();
        // The main list's ScrollRect is expected three levels up the hierarchy; any other nesting
        // leaves this null.
        mainScrollRect = transform.parent.parent.parent.gameObject.GetComponent<ScrollRect>();
        // Kept off until OnDrag judges a drag horizontal, so the entry does not scroll on its own
        // before then.
        scrollRect.enabled = false;

    }

    // Update is called once per frame
    void Update () {
    }

    public void OnPointerUp(PointerEventData data)
    {
        Debug.Log("staticDrag :" + HomeScreenManager.staticDrag);


        // staticDrag stays true unless the pointer moved more than 15 pixels, so only taps run the
        // action.
        if (HomeScreenManager.staticDrag)
        {
            HomeScreenManager.isScrolling = false;

            if(action != null)
            {
                action();

                if (newsFeedType == Values.n_facebookReferral)
                {
                    Destroy(gameObject);
                }
            }
            
        }
    }

    public void OnBeginDrag(PointerEventData data)
    {
        startPos = data.position;



        // Every drag starts with the entry's own scroll disabled and the list marked as scrolling;
        // OnDrag then decides which ScrollRect gets the motion.
        scrollRect.enabled = false;
        HomeScreenManager.isScrolling = true;


    }

    public void OnDrag(PointerEventData data)
    {



        // Example: starting at (100,100) with the pointer now at (110,130) gives a distance of
        // about 31.6 and a vertical offset of 30, above 25, so the main list scrolls. At (128,110)
        // the distance is about 29.7, between 15 and 30, so the touch is no longer a tap but no
        // direction is chosen yet.
        if (Vector2.Distance(data.position, startPos) >= 30)
        {
            if (checkDrag)
            {
                if (data.position.y - startPos.y > 25 ||
                    data.position.y - startPos.y < -25)
                {
                    mainScrollRect.OnBeginDrag(data);
                    mainScrollingMode = true;
                }
                else
                {
                    scrollRect.enabled = true;
                    scrollRect.OnBeginDrag(data);
                }
                // Locks the chosen direction for the rest of this drag.
                checkDrag = false;

            }


            HomeScreenManager.staticDrag = false;
        }
        else if (Vector2.Distance(data.position, startPos) <= 15)
        {
            HomeScreenManager.isScrolling = false;
            HomeScreenManager.staticDrag = true;
        }
        else
        {
            HomeScreenManager.staticDrag = false;
        }

        // Forwards the motion to whichever ScrollRect the direction check picked; until a choice
        // is made it goes to the entry's own.
        if (mainScrollingMode)
        {
            mainScrollRect.OnDrag(data);
        }
        else
        {
            scrollRect.OnDrag(data);
        }
    }

    public void OnEndDrag(PointerEventData data)
    {
        checkDrag = true;

        if (HomeScreenManager.staticDrag)
        {
            HomeScreenManager.isScrolling = false;
        }
        else
        {
            HomeScreenManager.isScrolling = true;
        }

        Debug.Log("EndDrag staticDrag :" + HomeScreenManager.staticDrag);

        if (staticDrag)
        {
            canDoAction = true;
        }
        else
        {
            canDoAction = false;
        }

        // Set back to true so the next touch starts as a tap; this runs after isScrolling has been
        // set from the drag's final state.
        HomeScreenManager.staticDrag = true;

        // Ends the drag on the same ScrollRect that received it, and clears vertical mode for the
        // next drag.
        if (!mainScrollingMode)
        {
            scrollRect.OnEndDrag(data);
        }

        if (mainScrollingMode)
        {
            mainScrollRect.OnEndDrag(data);
            mainScrollingMode = false;
        }
    }



    /// <summary>
    /// Maps numeric news types to fixed headlines; types 19 and 20 also keep cardId, and any
    /// unlisted type gets an empty headline. Without an action, the message is styled as a centred
    /// red 20-point notice and any earlier action is kept.
    /// </summary>
    public void CreateNormalNewsFeed(string message, UnityAction action, int newsType = 0,string cardId = "" )
    {

        newsFeedType = newsType;


        switch (newsType)
        {
            case 3:
                headlineText.text = "evolution completed";
                break;
            case 4:
                headlineText.text = "enhancement completed";
                break;
            case 5:
                headlineText.text = "collection completed";
                break;
            case 6:
                headlineText.text = "next quest available";
                break;
            case 12:
                headlineText.text = "artifacts alert";
                break;
            case 13:
                headlineText.text = "energy shortage";
                break;
            case 14:
                headlineText.text = "claim your daily reward";
                break;
            case 15:
                headlineText.text = "card inventory alert";
                break;
            case 17:
                headlineText.text = "Facebook Referral";
                break;

            case 18:
                headlineText.text = "New Season Unlocked";
                break;
            case 19:
                headlineText.text = "Lock Expired";
                cardDataObjectId = cardId;
                break;
            case 20:
                headlineText.text = "New Facebook Friend";
                cardDataObjectId = cardId;
                break;

            default:
                headlineText.text = string.Empty;
                break;
        }

        newsFeedText.text = message;

        if (action != null)
        {
            this.action = action;
        }
        else
        {
            newsFeedText.alignment = TextAnchor.MiddleCenter;
            newsFeedText.color = Color.red;
                newsFeedText.fontSize = 20;

        }
    }

    /// <summary>
    /// Starts a PVP battle against the given opponent, charges Values.bp_pvpCost blood points and
    /// refreshes the top bar. If spending left the player exactly one below max, for example 4 of 5
    /// after spending from full, the refill countdown is started. Expects an object named
    /// TopBar_Canvas in the scene.
    /// </summary>
    public void Rematch(string enemyId, string enemyName, string enemyCardId)
    {
        Input.ResetInputAxes();
        Util.handleTouch(); // Handle touch quickly

        ServerData.Instance.pvpServerData.ValidatePVPBattle(enemyId, enemyName, enemyCardId, -1, 1, null);

        ServerData.Instance.my_player.SubtractBP(Values.bp_pvpCost);

        TopBar_Canvas topBar = GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>();;
        topBar.ChangeBP();
        if (ServerData.Instance.my_player.bloodPoints_current == ServerData.Instance.my_player.bloodPoints_max - 1)
        {
            topBar.TriggerBPCountDown();
        }
    }

    /// <summary>
    /// Only acts while the list is not scrolling. Unity defers Destroy to the end of the frame, so
    /// the server delete and the list removal below still run.
    /// </summary>
    public void RemoveNotification(AttackerMeta attacker)
    {
        if(!HomeScreenManager.isScrolling)
        {
            Destroy(gameObject);

            if(attacker.notificationObject != null)
            {
                // Deletes the server-side record asynchronously; the result is only logged, and
                // the local list entry is removed without waiting for it.
                attacker.notificationObject.DeleteAsync((bool success, string error)  =>
                    {
                        if (success)
                        {
                            Debug.Log("Successfully deleted this notification entry");
                        }
                        else
                        {
                            Debug.Log(error);
                        }
                    });


            }



            ServerData.Instance.my_player.listOfAttackers.Remove(attacker);
        }
    }

    public void DestroyNewsFeed()
    {
        StartCoroutine(Destroy());
    }

    /// <summary>
    /// Collapses the entry by lowering its minimum height 3 units per frame until it goes negative;
    /// from 80 that takes 27 frames and ends at -1. An entry tied to a notification then goes
    /// through RemoveNewsFeed, which does nothing while the list is scrolling; any other entry
    /// simply destroys itself.
    /// </summary>
    IEnumerator Destroy()
    {
        scrollRect.movementType = ScrollRect.MovementType.Unrestricted;
        scrollRect.decelerationRate = 10f;

        while (newsFeedLE.minHeight >= 0)
        {
            newsFeedLE.minHeight -= 3;
            yield return null;
        }

        if (notification != null)
        {
            RemoveNewsFeed(notification);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Builds a referral entry naming the invitee in the feed colour; tapping it runs
    /// ClaimFacebookGold.
    /// </summary>
    public void CreateNewsFeed(FacebookInviteMeta fbMeta)
    {
        fbInviteMeta = fbMeta;


        headlineText.text = "Facebook Referral";
        newsFeedText.text = "<color=" + newsFeedColor + ">" + fbMeta.inviteeName + "</color>" +" has accepted your invite. Claim your 100 gold now!";

        action = ClaimFacebookGold;
    }

    /// <summary>
    /// Stores the notification and picks a builder and a tap action by type. The checks are
    /// separate ifs, so a type that matches none leaves the texts and the action as they were.
    /// </summary>
    public void CreateNewsFeed(NotificationMeta dailyNews)
    {
        notification = dailyNews;

        if (dailyNews.type == Values.n_PVPBattle ||
            dailyNews.type == Values.n_stolenCard ||
            dailyNews.type == Values.n_BotBattle)
        {
            CreatePVPFeeds(dailyNews, () => {OpenRematch();});
        }

        if (dailyNews.type == Values.n_evolvedCard)
        {
            CreateFeeds(dailyNews, () => {HomeScreenManager.LoadEvolve();});
        }

        if (dailyNews.type == Values.n_enhancedCard)
        {
            CreateFeeds(dailyNews, () => {Util.loadScene(Values.scenes[Values.scn_deckBuilder]);});
        }

        if (dailyNews.type == Values.n_collection)
        {
            CreateFeeds(dailyNews, () => {LoadAndDestroyCollectionFeeds(dailyNews);});
        }

        if (dailyNews.type == Values.n_artifactsUsage)
        {
            CreateFeeds(dailyNews, () => {HomeScreenManager.LoadArtifacts();});
        }

        if (dailyNews.type == Values.n_inventoryExceed)
        {
            CreateFeeds(dailyNews, () => {Util.loadScene(Values.scenes[Values.scn_deckBuilder]);});
        }

        if(dailyNews.type == Values.n_newFriend)
        {
            CreateNewFriendFeed(dailyNews, () => { OpenFriendFightPanel(); });
        }
    }

    /// <summary>
    /// Unlike CreateFeeds, the action is added as a listener on newsFeedButton, so it fires on a
    /// button click rather than through OnPointerUp.
    /// </summary>
    public void CreateNewFriendFeed(NotificationMeta notiMeta, UnityAction action)
    {

        headlineText.text = "New Facebook Friend";
        newsFeedText.text = notiMeta.message;
        newsFeedButton.onClick.AddListener(action);
    }

    /// <summary>
    /// Ignored while the list is scrolling. Otherwise it builds a CardData describing the friend
    /// from the stored notification and opens a Rematch_Panel prefab under the object named Canvas,
    /// set up as a new match. It then removes this entry. The panel's callback later calls Rematch
    /// with the friend's avatar id.
    /// </summary>
    public void OpenFriendFightPanel()
    {
        NotificationMeta attacker = notification;

        if(!HomeScreenManager.isScrolling)
        {


            GameObject newUI = null;

            CardMeta cardMetaData;
            // Card metadata is looked up only when the notification carries a cardMetaID;
            // otherwise the panel gets null.
            if (!string.IsNullOrEmpty(attacker.cardMetaID))
            {
                cardMetaData = ServerData.Instance.cardsMetaList[attacker.cardMetaID];
            }
            else
            {
                cardMetaData = null;
            }

            CardData card_instance = new CardData();
            card_instance.playerObjectId = attacker.playerID;
            card_instance.name = attacker.attackerName;
            card_instance.cardMetaId = attacker.attackerAvatarID;

            newUI = Instantiate(Resources.Load("Prefabs/PVPMain/Rematch_Panel")) as GameObject;
            newUI.transform.SetParent(GameObject.Find("Canvas").transform, false);

            Rematch_panel rematch_panel = newUI.GetComponent<Rematch_panel>();

            rematch_panel.CreateNewMatchPanel(card_instance, () => {Rematch(attacker.attackerID, attacker.attackerName,
                    attacker.attackerAvatarID);}, cardMetaData);

            RemoveNewsFeed(attacker);


        }
        
    }

    /// <summary>
    /// Sets a headline for each notification type and stores the tap action; evolved-card entries
    /// also remove themselves when the button is clicked.
    /// </summary>
    public void CreateFeeds(NotificationMeta notiMeta, UnityAction action)
    {
        if (notiMeta.type == Values.n_evolvedCard)
        { 
            headlineText.text = "card evolution";
            newsFeedButton.onClick.AddListener(() => RemoveNewsFeed(notiMeta));
        }
        if (notiMeta.type == Values.n_enhancedCard)
        {
            headlineText.text = "enhancement completed";
        }
        if (notiMeta.type == Values.n_collection)
        {
            headlineText.text = "collection alert";
        }
        if (notiMeta.type == Values.n_artifactsUsage)
        {
            headlineText.text = "artifact alert";
        }
        if (notiMeta.type == Values.n_inventoryExceed)
        {
            headlineText.text = "card inventory alert";
        }

        newsFeedText.text = notiMeta.message;
        this.action = action;
    }

    /// <summary>
    /// Fixes the entry height at 80 and rewrites the message into a win or loss headline naming the
    /// attacker. When the message has a double quote after its first character, everything up to
    /// and including the last quote is appended in bold, trimmed, with newlines turned into spaces.
    /// </summary>
    public void CreatePVPFeeds(NotificationMeta notiMeta, UnityAction action = null)
    {
        notification = notiMeta;
        string message = notiMeta.message;

        int maxLimit = message.Length;
        newsFeedLE.minHeight = 80;
        newsFeedLE.preferredHeight = 80;
        int quoteCount = 0;
        int lastQuotationMarks = 0;

        // Scans from index 1, so a quote at the very start is not counted; only the position of
        // the last quote is kept.
        for (int x = 1; x < message.Length; x++)
        {
            if (message[x] == '\"')
            {
                
                lastQuotationMarks = x;
            }
        }

        if (lastQuotationMarks > 0)
        {
            // Example: for He said "hi" and left, the last quote is at index 11, so this holds He
            // said "hi", and the text after it is left out of the shown message.
            string sentences = message.Substring(0, lastQuotationMarks + 1).Trim().Replace("\n", " ");
            string sentences2 = message.Remove(0, Math.Min(sentences.Length + 2, message.Length));

            string playerName = ServerData.Instance.my_player.username;
            string attackerName = notiMeta.attackerName;

            string newsHead = string.Empty;

            if (notiMeta.playerWon)
            {
                newsHead = "You defeated <color=" + newsFeedColor + ">" + attackerName + "</color>";
                
            }
            else
            {
                newsHead = "You lost to <color=" + newsFeedColor + ">" + attackerName + "</color>";

                // On a loss, a cardDataID other than the empty string adds that a card was lost.
                if (notiMeta.cardDataID != string.Empty)
                {
                    newsHead = "You lost to <color=" + newsFeedColor + ">" + attackerName + "</color> and lost a card";
                }
            }



            message = newsHead + ". <b>" + sentences + "</b>";

        }
        else
        {
            string playerName = ServerData.Instance.my_player.username;
            string attackerName = notiMeta.attackerName;

            string newsHead = string.Empty;

            if (notiMeta.playerWon)
            {
                newsHead = "You defeated <color=" + newsFeedColor + ">" + attackerName + "</color>";

            }
            else
            {
                newsHead = "You lost to <color=" + newsFeedColor + ">" + attackerName + "</color>";

                if (notiMeta.cardDataID != string.Empty)
                {
                    newsHead = "You lost to <color=" + newsFeedColor + ">" + attackerName + "</color> and lost a card";
                }
            }

            // Without a quote, only the headline is shown and the original message text is
            // dropped.
            message = newsHead;

        }
        headlineText.text = "you were attacked";
        newsFeedText.text = message;

        // A null action leaves any earlier action in place.
        if (action != null)
        {
            this.action = action;
        }
    }

    public void OpenRematch()
    {
        ShowRematchPanel();
    }

    /// <summary>
    /// Follows the same flow as OpenFriendFightPanel, but for an attack. Metadata comes from the
    /// attacker's avatar id, and the panel is built with CreateRematchPanel from the whole
    /// notification. The callback's Rematch uses attackerAltAvatarID.
    /// </summary>
    public void ShowRematchPanel()
    {
        NotificationMeta attacker = notification;

        if(!HomeScreenManager.isScrolling)
        {


            GameObject newUI = null;

            CardMeta cardMetaData;
            if (attacker.attackerAvatarID != string.Empty)
            {
                cardMetaData = ServerData.Instance.cardsMetaList[attacker.attackerAvatarID];
            }
            else
            {
                cardMetaData = null;
            }

            CardData card_instance = new CardData();
            card_instance.playerObjectId = attacker.playerID;
            card_instance.name = attacker.attackerName;
            card_instance.cardMetaId = attacker.attackerAvatarID;

            bool check = false;
            if (!check)
            {
                newUI = Instantiate(Resources.Load("Prefabs/PVPMain/Rematch_Panel")) as GameObject;
                newUI.transform.SetParent(GameObject.Find("Canvas").transform, false);

                Rematch_panel rematch_panel = newUI.GetComponent<Rematch_panel>();

                rematch_panel.CreateRematchPanel(attacker,
                    () => {Rematch(attacker.attackerID, attacker.attackerName, 
                        attacker.attackerAltAvatarID);}, cardMetaData);

            }

            RemoveNewsFeed(attacker);


        }
    }

    /// <summary>
    /// Does nothing while the list is scrolling. Otherwise it destroys the entry, asks the
    /// notification to delete itself and drops it from the player's notification list if it is
    /// there.
    /// </summary>
    public void RemoveNewsFeed(NotificationMeta notiMeta)
    {
        if(!HomeScreenManager.isScrolling)
        {
            Destroy(gameObject);
            notiMeta.DeleteNotification();

            if(ServerData.Instance.my_player.listOfNotis.Contains(notiMeta))
            {
                ServerData.Instance.my_player.listOfNotis.Remove(notiMeta);
            }
        }

        
    }

    /// <summary>
    /// Always loads the card collection scene, but only removes collection entries whose message
    /// starts with New; other entries stay in the feed.
    /// </summary>
    public void LoadAndDestroyCollectionFeeds(NotificationMeta news)
    {
        Util.loadScene(Values.scenes[Values.scn_cardCollection]);
        if (news.type == Values.n_collection && news.message.StartsWith("New"))
        {
            RemoveNewsFeed(news);
        }
    }

    private void ClaimFacebookGold()
    {
        StartCoroutine(ClaimGold());
    }

    /// <summary>
    /// Needs a connection; without one nothing happens and the entry stays.
    /// </summary>
    IEnumerator ClaimGold()
    {
        bool internetConnected = ServerData.Instance.CheckInternetConnected(true, null);

        if(internetConnected)
        {
            // Marks the invite record as claimed, then waits frame by frame for the save callback,
            // which ends the wait on success or failure alike.
            bool isDone = false;
            fbInviteMeta.recordPO["goldClaimed"] = true;
            fbInviteMeta.recordPO.SaveAsync((bool success, string error) => {
                isDone = true;
            });

            while(!isDone)
            {
                yield return null;
            }
            
            fbInviteMeta.recordPO["goldClaimed"] = true;


            GameObject genericMessage = (GameObject)Instantiate(Resources.Load("Prefabs/Utilities/GenericMessage"));
            GenericMsgScr genMess = genericMessage.GetComponent<GenericMsgScr>();
            string message = "100 gold has been awarded to you for successfully recruiting a friend to join you in the Demimonde";
            genMess.init(message, "", null);
            genMess.transform.position = new Vector3(0f, 0f, 0f);
            genMess.setDestroyOnClose(true);

            // Awards Values.facebookGold and refreshes the top bar if one exists in the scene.
            int goldReward = Values.facebookGold;
            ServerData.Instance.my_player.AddGold(goldReward);
            TopBar_Canvas topBar = FindObjectOfType(typeof(TopBar_Canvas)) as TopBar_Canvas;    
            if (topBar != null)
                topBar.ChangeGold();

            // Removes the claimed invite from the player's cached list by matching
            // inviteeFacebookID.
            int index = 0;
            for(int x = 0 ; x < ServerData.Instance.my_player.fbInvitesMetas.Count ; x++)
            {
                if(ServerData.Instance.my_player.fbInvitesMetas[x].inviteeFacebookID == fbInviteMeta.inviteeFacebookID)
                {
                    index = x;
                    break;
                }
            }

            ServerData.Instance.my_player.fbInvitesMetas.RemoveAt(index);

            Destroy(gameObject);
        }
    }
}
