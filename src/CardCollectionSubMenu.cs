/*
 * Backs the per-card submenu in a collection: it opens the card's detail view, sends the card to
 * the wheel of fortune, closes itself, or starts a battle for the card. The battle button stays
 * only for cards whose meta type is 2. OpenBattleForCards spawns a BattleForCardsPanel, requests a
 * player to steal from, waits each frame for ServerData.foundPlayerToSteal, then passes
 * my_player.chosenVictim, possibly null, to the panel's InitBattleForCards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CardCollectionSubMenu : MonoBehaviour {
    private OpenCardDetail cardDetailCanvas;
    public string cardMetaID;
    public UnityEngine.UI.Button battleForCardButton;

    private void Start()
    {
        // Needs a scene object named "Script" that carries OpenCardDetail.
        cardDetailCanvas = GameObject.Find("Script").GetComponent<OpenCardDetail>();
        if(ServerData.Instance.cardsMetaList[cardMetaID].type != 2)
        {
            battleForCardButton.gameObject.SetActive(false);
        }       
    }

    public void ViewDetailButton()
    {
        OpenCardDetail.cardMetaObjectID = cardMetaID;        
        // cardDataObjectID is static, so it is reset here instead of keeping a value from an
        // earlier opening.
        OpenCardDetail.cardDataObjectID = string.Empty;
        cardDetailCanvas.OpenCardDetailPanel();        
    }
    
    public void SpinButton()
    {
        ServerData.Instance.my_player.wheelCardSelectedId = cardMetaID;
        Util.loadScene(Values.scenes[Values.scn_wheelOfFortune]);
        // goto wheel of fortune
    }

    public void CloseButton()
    {
        // Hides the grandparent container before destroying this submenu.
        transform.parent.transform.parent.gameObject.SetActive(false);
        Destroy(gameObject);
    }

    public void OpenBattleForCards()
    {
        // The coroutine runs on this submenu, so destroying the submenu stops the wait.
        StartCoroutine(FindPlayerToSteal());
        // TUTORIAL
        CardCollectionTutorial tutPanel = FindObjectOfType(typeof(CardCollectionTutorial)) as CardCollectionTutorial;
        if (tutPanel != null && tutPanel.enabled)
        {
            tutPanel.NextTutorial();
        }
    }

    public IEnumerator FindPlayerToSteal()
    {
        GameObject stealPanel = Instantiate(Resources.Load<GameObject>("Prefabs/PVPMain/BattleForCards Panel"));
        stealPanel.transform.SetParent(GameObject.Find("Canvas/Background").transform, false);
        BattleForCardsPanel bfcManager = stealPanel.GetComponent<BattleForCardsPanel>();

        // TUTORIAL
        CardCollectionTutorial tutPanel = FindObjectOfType(typeof(CardCollectionTutorial)) as CardCollectionTutorial;
        if (tutPanel != null && tutPanel.enabled)
        {
            // In the tutorial the request passes true and the X button is disabled, so the player
            // can't leave the panel.
            ServerData.Instance.GetPlayerToSteal(cardMetaID, true);
            bfcManager.xButton.interactable = false;
        }
        else
        {
            if(bfcManager != null)
            {
                // The back button is wired to close the panel only outside the tutorial.
                Util.AddCloseDialogToBackButton(bfcManager.DestroyPanel);
            }            
            ServerData.Instance.GetPlayerToSteal(cardMetaID, false);
        }

        // Polls with no timeout until the server flags a result.
        while (!ServerData.Instance.foundPlayerToSteal)
        {
            yield return null;
        }

        // Unity reports a destroyed panel as null, so a panel closed during the wait is skipped.
        if (bfcManager != null)
        {
            bfcManager.InitBattleForCards(ServerData.Instance.my_player.chosenVictim);
        }

    }
}
