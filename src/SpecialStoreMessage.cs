/*
 * Drives a store pop-up that offers three ways to get resources: an energy refill paid in gold, a
 * gold reward for posting a tweet, and a Facebook friend invite. Init fills in the reward and cost
 * labels and works out whether the tweet cooldown is still running, using the server clock and the
 * player's last tweet time. A tweet locks every button until one of the tweet handlers runs; a
 * successful tweet grants gold, records the time and restarts the countdown. Messages and gold
 * updates go through the parent TopBar_Canvas, which is looked up lazily because OnEnable can run
 * before Start.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using Facebook.Unity;
using System.Collections.Generic;

public class SpecialStoreMessage : MonoBehaviour {
    public Text tweetGoldText;
    public Text fbGoldText;
    public Text refillGoldText;

    public GenericMsgScr genericMessage;
    public Text messageText;

    public Text otherText;
    public Image img;

    public Button tweetButton;
    public Button refillButton;
    public Button fbButton;
    public Button closeButton;

    public GameObject timerPanel;
    public Text timerText;

    /// <summary>
    /// Found among the parent objects, not assigned in the Inspector; it is re-resolved wherever it
    /// may still be null.
    /// </summary>
    private TopBar_Canvas topBar;

    void Start() {
        topBar = gameObject.GetComponentInParent<TopBar_Canvas>();
    }

    void OnEnable() {
        if (topBar == null) {
            topBar = gameObject.GetComponentInParent<TopBar_Canvas>();
        }
    }

    // Update is called once per frame
    void Update() {

    }

    /// <summary>
    /// Must be called to open the window; CloseWindow only deactivates it, so the state is rebuilt
    /// on every open.
    /// </summary>
    public void Init() {
        gameObject.SetActive(true);

        timerPanel.SetActive(false);

        tweetGoldText.text = "+" + Values.twitterGold.ToString();
        fbGoldText.text = "+" + Values.facebookGold.ToString();
        refillGoldText.text = Values.energy_refillCost.ToString();

        // Turning the tweet button off also shows the timer panel, so the panel appears here even
        // though it was hidden just above.
        EnableDisableTweetButton(false);
        if (Values.enableFacebookInvite) {
            EnableDisableFacebookButton(true);
        } else {
            EnableDisableFacebookButton(false);
        }

        if (Values.goldTweetTimer > 0) {
            DateTime serverTime = ServerData.Instance.GetCurrentServerTime();
            DateTime goldTweetedTime = ServerData.Instance.my_player.goldTweetedTime;

            // A year of 2014 or earlier counts as "never tweeted", so the button is enabled at
            // once.
            if (goldTweetedTime.Year <= 2014) {
                EnableDisableTweetButton(true);
            } else {
                TimeSpan diff = serverTime.Subtract(goldTweetedTime);
                float diffInSeconds = (float)diff.TotalSeconds;

                // For example, with a 3600 second cooldown and a tweet 600 seconds ago, the
                // countdown starts at 3000.
                float remainSeconds =  Values.goldTweetTimer - diffInSeconds;
                ActivateTweetTimer(remainSeconds);
            }
        } else {
            timerPanel.SetActive(false);
        }

        //set order in layer
        Canvas canvas = transform.parent.GetComponent<Canvas>();
        if (canvas != null) {
            canvas.sortingOrder = canvas.sortingOrder;
        }
    }

    public void CloseWindow() {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// With 40 gold and a refill cost of 50, the gold store opens instead of the purchase. The
    /// window closes in either case.
    /// </summary>
    public void RefillButton() {
        if (topBar == null) {
            topBar = gameObject.GetComponentInParent<TopBar_Canvas>();
        }

        if (ServerData.Instance.my_player.gold >= Values.energy_refillCost) {
            if (topBar) {
                topBar.PurchaseEnergy();
            }
        } else {
            if (topBar) {
                topBar.LoadStoreMessage(storePackType.gold);
            }
        }

        CloseWindow();
    }

    /// <summary>
    /// Picks a random name from Values.tweetImages and looks up its card metadata. Every button
    /// stays locked until HandleTweetDone, HandleTweetFailed or HandleTweetLogInFailed re-enables
    /// them.
    /// </summary>
    public void TweetButton() {
        string randomCardName = Values.tweetImages[UnityEngine.Random.Range(0, Values.tweetImages.Count)];
        CardMeta randomCard = ServerData.Instance.cardsMetaList[randomCardName];

        string statusText = Values.goldTweetMessage + " " + Values.twitterDownloadLink;

        topBar.InitMessage("Tweeting...", true);
        EnableDisableButtons(false);
        StartCoroutine(TwitterUtil.PostImageFromURL(randomCard, statusText));
    }

    /// <summary>
    /// The tweet time is stored before the timer restarts, so a later Init computes the remaining
    /// cooldown from this moment.
    /// </summary>
    public void HandleTweetDone() {
        ServerData.Instance.my_player.goldTweetedTime = ServerData.Instance.GetCurrentServerTime();

        EnableDisableButtons(true);
        EnableDisableTweetButton(false);

        string message = "tweet posted. " + Values.twitterGold + " gold has been added to your account";
        topBar.InitMessage(message, false);

        ServerData.Instance.my_player.AddGold(Values.twitterGold);
        topBar.ChangeGold();

        float tweetTimer = Values.goldTweetTimer;
        ActivateTweetTimer(tweetTimer);
    }

    public void HandleTweetFailed() {
        EnableDisableButtons(true);

        string message = "tweet failed. please try again";
        topBar.InitMessage(message, false);
    }

    public void HandleTweetLogInFailed() {
        EnableDisableButtons(true);

        string message = "Login failed. please try again";
        topBar.InitMessage(message, false);
    }

    /// <summary>
    /// The Facebook button stays off when invites are disabled, even when enable is true.
    /// </summary>
    void EnableDisableButtons(bool enable) {
        tweetButton.interactable = enable;
        refillButton.interactable = enable;
        if (Values.enableFacebookInvite) {
            fbButton.interactable = enable;
        } else {
            fbButton.interactable = false;
        }
        closeButton.interactable = enable;
    }

    /// <summary>
    /// When the countdown in timerText ends, the callback re-enables the tweet button, which also
    /// hides the timer panel again.
    /// </summary>
    void ActivateTweetTimer(float tweetTimer) {
        timerPanel.SetActive(true);
        StartCoroutine(Util.CountDown(tweetTimer, timerText, delegate () {
            EnableDisableTweetButton(true);
        }, string.Empty, false, null, true, true));
    }

    /// <summary>
    /// GetComponentsInChildren also returns the button's own Image, so the whole button fades to
    /// 0.75 alpha when disabled.
    /// </summary>
    public void EnableDisableTweetButton(bool enable) {
        tweetButton.interactable = enable;

        Image[] imgs = tweetButton.gameObject.GetComponentsInChildren<Image>();
        float imgAlpha = 0f;

        if (enable) {
            imgAlpha = 1f;
            timerPanel.SetActive(false);
        } else {
            imgAlpha = 0.75f;
            timerPanel.SetActive(true);
        }

        foreach(var img in imgs) {
            Debug.Log(img.sprite.name);
            img.color = new Color(1f, 1f, 1f, imgAlpha);
        }
    }

    /// <summary>
    /// Same fade as the tweet button, but it leaves the timer panel alone.
    /// </summary>
    public void EnableDisableFacebookButton(bool enable) {
        fbButton.interactable = enable;

        Image[] imgs = fbButton.gameObject.GetComponentsInChildren<Image>();
        float imgAlpha = 0f;

        if (enable) {
            imgAlpha = 1f;
        } else {
            imgAlpha = 0.75f;
        }

        foreach (var img in imgs) {
            Debug.Log(img.sprite.name);
            img.color = new Color(1f, 1f, 1f, imgAlpha);
        }
    }

    /// <summary>
    /// If the player is logged in to Facebook, it sends an app request with up to 100 recipients.
    /// If not, it opens a confirmation panel under this window that offers to connect the account.
    /// </summary>
    public void FBInviteFriend() {
        if (ServerData.Instance.my_player.fb_loggedIn) {
            FB.AppRequest(
                "Join me in the Demimonde.",
                null,
                null,
                null,
                100,
                string.Empty,
                "Play Demimonde with me!",
                FriendInviteCallback
            );
        } else {
            //ask if wants to connect to facebook
            GameObject conf_Panel = Instantiate(Resources.Load("Prefabs/UI_Utilities/Confirmation Panel")) as GameObject;
            conf_Panel.transform.SetParent(gameObject.transform, false);

            ConfirmationManager confManager = conf_Panel.GetComponent<ConfirmationManager>();
            confManager.facebookShareAvatar = true;
            confManager.Init("Would you like to connect this account with facebook?", delegate () {
                LogInFacebook(conf_Panel);
            }, string.Empty, 0, "connect");
        }
    }

    /// <summary>
    /// Success needs a non-null result with a non-empty "to" list; each recipient id is saved so
    /// the invite can later be matched.
    /// </summary>
    void FriendInviteCallback(IAppRequestResult result) {
        bool success = true;
        Debug.Log("appRequestCallback");

        if (result != null) {
            IDictionary<string, object> dictionary = result.ResultDictionary;

            List<object> to = new List<object>();

            if (dictionary.ContainsKey("to")) {
                to = (List<object>)dictionary["to"];
            } else {
                to = new List<object>();
                success = false;
            }

            if (to.Count <= 0) {
                success = false;
            }

            foreach (var item in to) {
                ServerData.Instance.my_player.SaveToFacebookInvites(item.ToString());
            }
        } else {
            success = false;
        }

        string message = string.Empty;
        if (success) {
            message = "Request Sent. you will receive 100 gold if your invited friend installs the game and connects to Facebook";
        } else {
            message = "Request Failed.Try again";
        }

        topBar.InitMessage(message, false);
    }

    /// <summary>
    /// Starts the Facebook connection and destroys the confirmation panel that triggered it.
    /// </summary>
    void LogInFacebook(GameObject gO) {
        ServerData.Instance.FB_connect.init();
        Destroy(gO);

        Util.ResetPhysicalBackButton();
    }
}
