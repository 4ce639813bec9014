/*
 * Shows a pack of reward cards and grants its power-ups and locks. Init records each card and
 * reward on the shared player, saves the player, and builds the display. The player then uses one
 * button twice: the first press flips the cards, and the second press closes the panel. Whether
 * that button is in its reveal or claim state is read from its label text. Leaving through close
 * or through the deck button is blocked while the player's card total is over the inventory slot
 * limit.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
public class CardPackPanel : MonoBehaviour {

    public Button revealClaimButton;
    public Text revealClaimText;
    public Button myDeckButton;
    public GameObject match3PowerUpPanel;
    public GameObject memPowerUpPanel;
    public GameObject m3PowerUpObj;
    public GameObject memPowerUpObj;
    public GameObject lockPanel;

    /// <summary>
    /// Card slots are filled in order from index 0. Only the first rewardCount slots get a card.
    /// </summary>
    public Store_Card[] storeCards = new Store_Card[7];
    private ServerData srvr;
    private int rewardCount;
    private int cardsFlipped;
    private TopBar_Canvas topBar;

    /// <summary>
    /// These count only the power-ups won from this pack, for display. Each array has the same
    /// length as the matching list on the player, so one index refers to the same power-up in both.
    /// </summary>
    private int[] m3Common;
    private int[] m3Elite;
    private int[] memCommon;
    private int[] memElite;
    private bool canShowPowerUp;

	void Start () {
		srvr = ServerData.Instance;
    }
	
    public void Init(List<string> cardIds, int comPU, int elitePU, int locks)
    {
        // The reference is set here as well as in Start. Start does not run until just before the
        // object's first frame, and Init may be called before then.
        srvr = ServerData.Instance;
        topBar = FindObjectOfType(typeof(TopBar_Canvas)) as TopBar_Canvas;
        m3Common = new int[srvr.my_player.m3CommonPowerUps.Count];
        m3Elite = new int[srvr.my_player.m3ElitePowerUps.Count];
        memCommon = new int[srvr.my_player.memCommonPowerUps.Count];
        memElite = new int[srvr.my_player.memElitePowerUps.Count];
        rewardCount = cardIds.Count;

        List<CardMeta> tempCardMeta = new List<CardMeta>();
        foreach(string i in cardIds)
        {
            Debug.Log("CARD ID: " + i);
            tempCardMeta.Add(srvr.cardsMetaList[i]);
        }
        // The cards are sorted by rarity in ascending order. Rarities 3, 1 and 2 go into slots 0,
        // 1 and 2 as 1, 2 and 3.
        tempCardMeta.Sort((CardMeta x, CardMeta y) => { return x.rarity.CompareTo(y.rarity); }); 
        for (int i = 0; i < rewardCount; i++)
        {
            storeCards[i].Init(tempCardMeta[i], (Store_Canvas)null);
            srvr.my_player.initPlayerCard(tempCardMeta[i]);
        }

        revealClaimText.text = "REVEAL";
        myDeckButton.interactable = false;



        // Power-ups and locks are added before the save, so the saved player includes them along
        // with the new cards.
        AddPowerUpToPlayer(comPU, elitePU);
        AddLocksToPlayer(locks);
        srvr.my_player.savePlayer();
    }

    public void CloseWindow()
    {
        // When the card total is over the slot limit, the card-max window opens and this panel
        // stays open.
        if (srvr.my_player.GetCardTotal() > ServerData.Instance.my_player.inventorySlot)
        {
            topBar.GetComponent<TopBar_Canvas>().cardMaxWindow.init();
        }
        else
            Destroy(gameObject);
    }

    public void RevealClaimButton()
    {
        // The button label serves as the state. "REVEAL" means the cards have not been flipped
        // yet.
        if (revealClaimText.text == "REVEAL")
        {
            foreach(Store_Card card in storeCards)
            {
                if(card.gameObject.activeSelf){
                    StartCoroutine(card.FlipCard());
                }
                ChangeRevealButton();
            }

        }
        else
        {
            CloseWindow();
        }
    }

    /// <summary>
    /// Each call counts one flip. Once the count reaches rewardCount, the button changes to its
    /// claim state. The count is never reset, so later calls leave it in that state.
    /// </summary>
    public void CheckRevealButton()
    {
        cardsFlipped++;
        if (cardsFlipped >= rewardCount)
        {
            ChangeRevealButton();
        }
    }

    /// <summary>
    /// The deck button is turned off in Init. It becomes usable only when the label changes to
    /// "CLAIM".
    /// </summary>
    private void ChangeRevealButton()
    {
        revealClaimText.text = "CLAIM";
        myDeckButton.interactable = true;
    }

    public void MyDeckButton()
    {
        if (srvr.my_player.GetCardTotal() > ServerData.Instance.my_player.inventorySlot)
        {
            topBar.GetComponent<TopBar_Canvas>().cardMaxWindow.init();
        }
        else
            Util.loadScene(Values.scenes[Values.scn_deckBuilder]);
    }

    /// <summary>
    /// For each power-up, an integer Random.Range with an exclusive upper bound returns 0 or 1.
    /// That picks the memory or match-3 side with even odds, and a second roll picks a slot within
    /// that side. The same slot is raised in the player's totals and in this pack's display counts.
    /// </summary>
    private void AddPowerUpToPlayer(int commonPowerUps, int elitePowerUps)
    {
        if (commonPowerUps > 0)
        {
            canShowPowerUp = true;
            for (int i = 0; i < commonPowerUps; i++)
            {
                int chance = UnityEngine.Random.Range(0, 2);
                if (chance == 0)
                {
                    int puIndex = UnityEngine.Random.Range(0, srvr.my_player.memCommonPowerUps.Count);
                    memCommon[puIndex] += 1;
                    srvr.my_player.memCommonPowerUps[puIndex] += 1;
                }
                else
                {
                    int puIndex = UnityEngine.Random.Range(0, srvr.my_player.m3CommonPowerUps.Count);
                    m3Common[puIndex] += 1;
                    srvr.my_player.m3CommonPowerUps[puIndex] += 1;
                }
            }
        }

        if (elitePowerUps > 0)
        {
            canShowPowerUp = true;
            for (int i = 0; i < elitePowerUps; i++)
            {
                int chance = UnityEngine.Random.Range(0, 2);
                if (chance == 0)
                {
                    int puIndex = UnityEngine.Random.Range(0, srvr.my_player.memElitePowerUps.Count);
                    memElite[puIndex] += 1;
                    srvr.my_player.memElitePowerUps[puIndex] += 1;
                }
                else
                {
                    int puIndex = UnityEngine.Random.Range(0, srvr.my_player.m3ElitePowerUps.Count);
                    m3Elite[puIndex] += 1;
                    srvr.my_player.m3ElitePowerUps[puIndex] += 1;
                }
            }
        }
        ShowPowerUp();
    }

    /// <summary>
    /// Only slots with a count above zero get an icon. A panel becomes visible only if at least one
    /// of its slots has something to show.
    /// </summary>
    private void ShowPowerUp()
    {
        if (canShowPowerUp)
        {
            // The counter advances for every slot, so each icon takes the sprite of its own
            // position in the list. With counts {0, 2, 1}, the icons use indices 1 and 2.
            int counter = 0;
            foreach(int powerUp in memCommon)
            {
                if(powerUp > 0)
                {
                    memPowerUpPanel.SetActive(true);
                    GameObject obj = Instantiate(memPowerUpObj);
                    obj.SetActive(true);
                    string pwrUpAmt = powerUp.ToString();
                    obj.GetComponentInChildren<Text>().text = pwrUpAmt;
                    obj.GetComponentInChildren<Image>().overrideSprite = Store_Canvas.PowerUpSprite(false, counter, true);
                    // Each clone goes under the template's parent, so it sits next to the template
                    // in the same layout. SetParent keeps world scale by default, so the local
                    // scale is set back to one afterwards.
                    obj.transform.SetParent(memPowerUpObj.transform.parent.transform);
                    obj.transform.localScale = Vector3.one;
                }
                counter++;
            }

            counter = 0;
            foreach (int powerUp in memElite)
            {
                if (powerUp > 0)
                {
                    memPowerUpPanel.SetActive(true);
                    GameObject obj = Instantiate(memPowerUpObj);
                    obj.SetActive(true);
                    string pwrUpAmt = powerUp.ToString();
                    obj.GetComponentInChildren<Text>().text = pwrUpAmt;
                    // The first argument is true for elite power-ups, and the last is true for
                    // memory ones. With these, the sprite lookup matches the four arrays.
                    obj.GetComponentInChildren<Image>().overrideSprite = Store_Canvas.PowerUpSprite(true, counter, true);
                    obj.transform.SetParent(memPowerUpObj.transform.parent.transform);
                    obj.transform.localScale = Vector3.one;
                }
                counter++;
                
            }

            counter = 0;
            foreach (int powerUp in m3Common)
            {
                if (powerUp > 0)
                {
                    match3PowerUpPanel.SetActive(true);
                    GameObject obj = Instantiate(m3PowerUpObj);
                    obj.SetActive(true);
                    string pwrUpAmt = powerUp.ToString();
                    obj.GetComponentInChildren<Text>().text = pwrUpAmt;
                    obj.GetComponentInChildren<Image>().overrideSprite = Store_Canvas.PowerUpSprite(false, counter, false);
                    obj.transform.SetParent(m3PowerUpObj.transform.parent.transform);
                    obj.transform.localScale = Vector3.one;
                }
                counter++;
                
            }

            counter = 0;
            foreach (int powerUp in m3Elite)
            {
                if (powerUp > 0)
                {
                    match3PowerUpPanel.SetActive(true);
                    GameObject obj = Instantiate(m3PowerUpObj);
                    obj.SetActive(true);
                    string pwrUpAmt = powerUp.ToString();
                    obj.GetComponentInChildren<Text>().text = pwrUpAmt;
                    obj.GetComponentInChildren<Image>().overrideSprite = Store_Canvas.PowerUpSprite(true, counter, false);
                    obj.transform.SetParent(m3PowerUpObj.transform.parent.transform);
                    obj.transform.localScale = Vector3.one;
                }
                counter++;
                
            }
        }
    }

    /// <summary>
    /// The player's lock total is raised by this pack's amount, and the panel shows only that
    /// amount. When no locks were won, the panel is left as it was.
    /// </summary>
    private void AddLocksToPlayer(int locks)
    {
        if(locks > 0)
        {
            srvr.my_player.locks += locks;
            lockPanel.SetActive(true);
            lockPanel.GetComponentInChildren<Text>().text = locks.ToString();
        }
    }
}
