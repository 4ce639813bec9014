/*
 * Shows a card detail canvas built from a prefab and closes it again. OpenCardDetailPanel creates
 * the canvas only when none is present, adds an EventSystem if the scene has none, and starts
 * OpenCard, which grows the panel to full size before wiring the close button. CloseButton,
 * reached from that button or the back button, destroys the canvas and any EventSystem made here,
 * clears the static card ids and sell callback, and frees images. It then reloads the deck builder
 * after an avatar change, or advances a tutorial depending on the scene.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class OpenCardDetail : MonoBehaviour {

	public static string cardMetaObjectID;
	public static string cardDataObjectID;
	private static OpenCardDetail instance;

    public GameObject cardDetailPanel;
    public CardMover cardUI;

    private GameObject cardPanel; 
    private GameObject eventSystem;

    GetCard cardDetail;

    //This flag is set when the player sets an avatar
    //This is needed to force scene reload after closing
    public static bool justSetAvatar=false;

    Button fullImageButton;
    public static UnityEngine.Events.UnityAction onSellCallback = null;

    GameSound sounds;

	void Start() {
        if (GameObject.Find("soundObj") != null){
            sounds = GameObject.Find("soundObj").GetComponent<GameSound>();
        }
	}

    public void OpenCardDetailPanel(CardMover cardMover = null, CardInfo cardInfo = null) {
        // The canvas is found by the name assigned below, so a second call while one is open does
        // nothing.
        if (GameObject.Find("CardDetailCanvas") == null)
        {
			GameObject nb = (GameObject)Instantiate( Resources.Load("Prefabs/DeckBuilder/Card Details Canvas") );

            cardDetail = nb.GetComponent<GetCard>();
            cardDetail.cardMover = cardMover;
            cardDetail.cardInfo = cardInfo;

            // Create event system if not exist.
            if (GameObject.Find("EventSystem") == null)
            {
                eventSystem = new GameObject();
                eventSystem.name = "EventSystem";
                eventSystem.AddComponent<EventSystem>();
                eventSystem.AddComponent<StandaloneInputModule>();
                eventSystem.AddComponent<TouchInputModule>();
            }

            nb.name = "CardDetailCanvas";
            cardPanel = nb.transform.GetChild(0).gameObject;
            StartCoroutine(OpenCard());

            // The back button is wired at once, while the close button is wired only after the
            // grow animation.
            Util.AddCloseDialogToBackButton (() => { CloseButton();});
        }
	}

    IEnumerator OpenCard() {
        RectTransform cardPanelRect = cardPanel.GetComponent<RectTransform>();
        cardPanelRect.localScale = new Vector3(0.1f, 0.1f, 0.1f);

        // Speed is always 3.5. Growing from 0.1 to 1 on three axes covers a distance of about
        // 1.56, so the panel opens in roughly 0.45 seconds and stops exactly at scale 1.
        while (cardPanelRect.localScale.x < 1) {
            float speed = 0.5f;
            speed += 3f;
            cardPanelRect.localScale = Vector3.MoveTowards(cardPanelRect.localScale, Vector3.one, Time.deltaTime * speed);
            yield return null;
        }

        AddCloseButton();
    }

    public void AddCloseButton() {
        Button closeBtn = cardPanel.transform.Find("Close Button").gameObject.GetComponent<Button>();

        closeBtn.onClick.AddListener(() => { CloseButton(); });
    }

	

	public void CloseButton(){

        if (sounds){
            sounds.PlayButtonSound();
        }

        GameObject.Destroy(GameObject.Find("CardDetailCanvas").gameObject);

        if (eventSystem != null) { GameObject.Destroy(eventSystem); }

		cardDataObjectID = string.Empty;
		cardMetaObjectID = string.Empty;
        onSellCallback = null;

		// The image references are dropped before UnloadUnusedAssets so those images no longer
		// count as used and can be freed.
		cardDetail.charImage = null;
		cardDetail.fullCharImage = null;
		Resources.UnloadUnusedAssets();
		cardDetail = null;

        if (justSetAvatar){
            justSetAvatar = false;
            // Reload deckbuilder due to the avatar change
            Util.loadScene(Values.scenes[Values.scn_deckBuilder]);
        }

        // Tutorial closing
        if (DeckBuilder.isTutorialModeOn) {
            var myCardTutorial = FindObjectOfType(typeof(MyCardTutorial)) as MyCardTutorial;
            if (myCardTutorial != null){
                myCardTutorial.ShowTutorialDone();
            }
        }
        // In the match-3 scene, while the quest tutorial is not done, closing the detail moves the
        // reward tutorial on to its tap-on-card prompt.
        if (!ServerData.Instance.my_player.questTutDone && Application.loadedLevelName == Values.scenes[Values.scn_match3]) {
            var matchTutorial = FindObjectOfType(typeof(RewardsPF)) as RewardsPF;
            if (matchTutorial != null){
                matchTutorial.ShowTapOnMyCard();
            }
        }

        if (Application.loadedLevelName == Values.scenes[Values.scn_cardCollection]) {
            var cardCollectionsTutorial = FindObjectOfType(typeof(CardCollectionsManager)) as CardCollectionsManager;
            // The profile tutorial is shown only when the collection manager's profileTut flag is
            // set.
            if (cardCollectionsTutorial != null && cardCollectionsTutorial.profileTut) {
                var oTut = cardCollectionsTutorial.gameObject.GetComponent<CardCollectionTutorial>();
                oTut.ShowProfileTutorial();
            }
        }

        Util.ResetPhysicalBackButton();
	}


}
