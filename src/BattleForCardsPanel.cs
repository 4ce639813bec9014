/*
 * Runs the pop-up where the player sees a chosen opponent's avatar, name, level and the card at
 * stake, and accepts or declines a card battle. The panel starts in a waiting state, and
 * InitBattleForCards fills it once a victim arrives, or shows "No player found" when there is
 * none. Yes goes to ValidateBattle, which checks blood points and readiness, sends a validation
 * request and closes the panel while keeping the chosen victim. While the panel exists, Update
 * polls the shared PVP state each frame and reacts to new-history, begin and not-qualified states.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleForCardsPanel : MonoBehaviour {
    public Image enemyAvatar;
    public Text enemyName;
    public Text enemyLevel;
    public Image card;
    public Button yesButton;
    public Button noButton;
    public Button xButton;

    public GameObject waitPanel;

    /// <summary>
    /// Set by InitBattleForCards and later passed by Update to LoadBattle when the new-history
    /// state arrives.
    /// </summary>
    public ChosenVictimInfo victim;
    private void Start()
    {
        // The panel waits here until InitBattleForCards runs, and Yes stays hidden so a battle
        // can't be accepted before a victim exists.
        waitPanel.SetActive(true);
        yesButton.gameObject.SetActive(false);
    }

    private void Update()
    {
        if(ServerData.Instance.pvpServerData.currentPVPState == ServerData.Instance.pvpServerData.pvp_newHistory)
        {
            // The state is overwritten before acting in each branch, so each reaction runs once
            // per state change rather than every frame.
            ServerData.Instance.pvpServerData.currentPVPState = ServerData.Instance.pvpServerData.pvp_pause;
            LoadBattle(victim);
            ServerData.Instance.pvpServerData.CreateNewPVPHistory();
        }
        else if (ServerData.Instance.pvpServerData.currentPVPState == ServerData.Instance.pvpServerData.pvp_begin)
        {
            ServerData.Instance.pvpServerData.currentPVPState = 4;
            // Clears the current input state so this frame's touches don't carry into the battle
            // scene.
            Input.ResetInputAxes();
            Util.loadBattleScene(true);
        }
        else if (ServerData.Instance.pvpServerData.currentPVPState == ServerData.Instance.pvpServerData.pvp_notQualified)
        {
            ServerData.Instance.pvpServerData.currentPVPState = 4;
            // show error panel
            GameObject confPanel = Instantiate(Resources.Load<GameObject>("Prefabs/UI_Utilities/Confirmation Panel"));
            confPanel.transform.SetParent(gameObject.transform, false);
            ConfirmationManager manager = confPanel.GetComponent<ConfirmationManager>();
            string confirmationMessage = ServerData.Instance.pvpServerData.isQualifiedMessage;
            // Only the OK button is set up, and its callback removes the confirmation panel.
            manager.Init(confirmationMessage, delegate { Destroy(confPanel); }, string.Empty, 0, "OK");
        }
    }

    public void InitBattleForCards(ChosenVictimInfo victimInfo)
    {
        if (victimInfo != null)
        {
            // Kept on the panel so Update can hand it to LoadBattle later.
            victim = victimInfo;
            waitPanel.SetActive(false);
            yesButton.gameObject.SetActive(true);

            // AVATAR
            if (victimInfo.avatarMetaID != string.Empty)
            {
                CardMeta avatar = ServerData.Instance.cardsMetaList[victimInfo.avatarMetaID];
                avatar.loadImageToSprite(null, enemyAvatar, 0);   // just load lv1
            }

            // NAME
            enemyName.text = victimInfo.name;

            // LEVEL
            enemyLevel.text = "Level " + victimInfo.level;

            // CARD
            CardMeta cardMeta = ServerData.Instance.cardsMetaList[victimInfo.chosenCardMetaID];
            // The image index is the card's stage minus one, so stage 1 loads index 0, the same
            // index used for the avatar's level-1 image.
            cardMeta.loadImageToSprite(null, card, victimInfo.chosenCard.stage - 1);

            // BUTTONS            
            noButton.onClick.AddListener(() => DestroyPanel());
            // The lambdas capture victimInfo. Calling this method again adds more listeners
            // instead of replacing them.
            yesButton.onClick.AddListener(() => ValidateBattle(victimInfo));
        }
        else
        {
            // No victims found!
            waitPanel.GetComponentInChildren<Text>().text = "No player found";
            // The X button becomes the only way out when no victim was found.
            xButton.interactable = true;
            xButton.onClick.AddListener(() => DestroyPanel());
        }


        CardCollectionTutorial tutPanel = FindObjectOfType(typeof(CardCollectionTutorial)) as CardCollectionTutorial;
        if (tutPanel != null && tutPanel.enabled)
        {
            // While the collection tutorial is active, declining is not offered.
            noButton.gameObject.SetActive(false);
        }
        
    }

    public void DestroyPanel(bool onX = true)
    {
        // Destroy takes effect at the end of the frame, so the rest of this method still runs.
        Destroy(gameObject);
        // onX false, as used by ValidateBattle, keeps my_player.chosenVictim for the battle that
        // follows.
        if (onX)
        {
            if (ServerData.Instance.my_player.chosenVictim != null)
            {
                ServerData.Instance.my_player.chosenVictim = null;
            }
            else
            {
                StopAllCoroutines();
                ServerData.Instance.my_player.chosenVictim = null;
            }
            ServerData.Instance.my_player.chosenVictim = null;
        }

        Util.ResetPhysicalBackButton();
    }

    public void ValidateBattle(ChosenVictimInfo victim)
    {

        Util.showLoading();
        if (ServerData.Instance.my_player.bloodPoints_current >= Values.bp_pvpCost)
        {
            if (Values.IsReadyForBattle())
            {
                CardCollectionsManager colPanel = FindObjectOfType(typeof(CardCollectionsManager)) as CardCollectionsManager;
                if (colPanel)
                {
                    colPanel.EnableDisableBlocker(true);
                }
                // Blocks the collection panel's input first, then sends the victim's ID, name and
                // avatar card ID for validation.
                ServerData.Instance.pvpServerData.ValidatePVPBattle(victim.victimID, victim.name, victim.avatarCardID, -1, 1);
            }
            else
            {
                Util.hideLoading();
            }

        }
        else
        {
            Util.hideLoading();
            TopBar_Canvas topbar = GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>();
            // With too few blood points, offers a gold purchase of a BP refill at
            // Values.bp_refillCost.
            topbar.purchaseMessage.init(storePriceTypes.gold, storePackType.bp, Values.bp_refillCost, topbar.PurchaseBP);
        }

        // The panel closes on every path, and the victim is kept.
        DestroyPanel(false);

    }

    public static void LoadBattle(ChosenVictimInfo victim)
    {
        // Blood points are checked again because this runs later than ValidateBattle, when the
        // server reports a new history.
        if (ServerData.Instance.my_player.bloodPoints_current >= Values.bp_pvpCost)
        {
            if (Values.IsReadyForBattle())
            {
                ServerData.Instance.my_player.SubtractBP(Values.bp_pvpCost);

                // Show topbar
                // show energy
                TopBar_Canvas topbar = GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>();
                Util.LogEvents(Values.al_stealBattle);
                topbar.ChangeBP();
                // The countdown starts only when this spend drops BP from full to one below max,
                // for example from a max of 5 to 4.
                if ((ServerData.Instance.my_player.bloodPoints_current == ServerData.Instance.my_player.bloodPoints_max - 1))
                {
                    topbar.TriggerBPCountDown();
                }

                // Shields the victim for 300 seconds from the current server time. The save runs
                // asynchronously and its result is only logged.
                victim.victimPO["ShieldedUntil"] = RestObject.CreateDate(ServerData.Instance.GetCurrentServerTime().AddSeconds(300));
                victim.victimPO.SaveAsync(delegate (bool success, string error)
                {
                    if (success)
                    {
                        Debug.Log("Saved Shield");
                    }
                    else
                    {
                        Debug.LogError(error);
                    }
                });
            }
        }
        else
        {
            TopBar_Canvas topbar = GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>();
            Values.currStoreTab = 3;
            topbar.LoadStoreMessage(storePackType.bp);
        }
    }
}
