/*
 * Drives one card tile in the evolving-card list. InitCard fills its stat badges and hides any
 * that are zero, shifts the layout for heroes, loads the card art and symbol, and adds a click
 * button. Every frame, Update shows the "evolved" panel once the hour text's parent is hidden. A
 * click then either finishes the evolution and removes the tile, or opens the evolve screen. Drags
 * are passed on to the enclosing scroll view.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using UnityEngine.EventSystems;

public class EvolvableCardInfo : MonoBehaviour, IEventSystemHandler, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerUpHandler {
    public CardData cardData;
    public CardMeta cardMeta;

    public Text attackText;
    public Text defenseText;
    public Text stageText;

    private Image cardImage;
    private Image symbolImg;
    private Button cardButton;
    public Text hourText;
    public GameObject evolvedTextPanel;

    private OpenCardDetail cardDetail;
    private CardEvolutionDisplay cardEvoDisplay;
    private DeckBuilder deckBuilder;
    private ScrollRect scrollRect;
    private bool isScrolling;

	// Use this for initialization
	void Start () {
        // All three components are looked up on one scene object named "Script". OpenDetail and
        // OnBeginDrag rely on them.
        cardDetail = GameObject.Find("Script").GetComponent<OpenCardDetail>();
        cardEvoDisplay = GameObject.Find("Script").GetComponent<CardEvolutionDisplay>();
        deckBuilder = GameObject.Find("Script").GetComponent<DeckBuilder>();
	}

    void Update() {
        if (hourText != null)
        {
            // The evolved panel is shown exactly when the hour text's parent is hidden, and that
            // panel decides what a click does.
            if (hourText.transform.parent.gameObject.activeInHierarchy == false)
            {
                evolvedTextPanel.SetActive(true);
            }
            else
            {
                evolvedTextPanel.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Adds the Button and its listener, so clicks do nothing until this has run. It also caches
    /// the stat texts from the "attack" and "health" children.
    /// </summary>
    public void InitCard(CardData cardData, CardMeta cardMeta) {
        this.cardData = cardData;
        this.cardMeta = cardMeta;

        attackText = transform.Find("attack").GetComponentInChildren<Text>();
        defenseText = transform.Find("health").GetComponentInChildren<Text>();
        cardImage = GetComponent<Image>();

        symbolImg = gameObject.transform.Find("symbol").GetComponent<Image>();

        cardButton = gameObject.AddComponent<Button>();

        if (attackText != null) {
            attackText.text = this.cardData.attack.ToString();
            // A zero stat hides the whole badge, which DeckSorting then reads as 0.
            if (this.cardData.attack == 0) {
                attackText.transform.parent.gameObject.SetActive(false);
            }
        }

        if (defenseText != null) {
            defenseText.text = this.cardData.defense.ToString();
            if (this.cardData.defense == 0) {
                defenseText.transform.parent.gameObject.SetActive(false);
            }
        }

        // Hero badges move relative to the attack badge's original position. With attack at (0,
        // 0), attack moves to (20, 25) and health to (20, -35), and health is scaled 1.75 by 1.3.
        // The symbol moves 15 left and 30 up.
        if (cardMeta.type == (int)CardType.HERO) {
            RectTransform atkRect = attackText.transform.parent.gameObject.GetComponent<RectTransform>();
            RectTransform defRect = defenseText.transform.parent.gameObject.GetComponent<RectTransform>();
            RectTransform symbolRect = symbolImg.gameObject.GetComponent<RectTransform>();

            Vector3 atkPos = atkRect.localPosition;
            Vector3 symbolPos = symbolRect.localPosition;

            if (this.cardData.attack != 0) {
                Vector3 newAtkPos = atkPos;
                newAtkPos.y += 25;
                newAtkPos.x += 20;

                atkRect.localPosition = newAtkPos;
            }

            if (this.cardData.defense != 0) {
                Vector3 newDefPos = atkPos;
                newDefPos.y -= 35;
                newDefPos.x += 20;

                defRect.localPosition = newDefPos;

                defRect.localScale = new Vector3(1.75f, 1.3f, defRect.localScale.z);
            }

            symbolPos.y += 30;
            symbolPos.x -= 15;

            symbolRect.localPosition = symbolPos;
        }

        // Ability cards hide both stats, even non-zero ones, and take their symbol from
        // abilitiesSymbols.
        if (cardMeta.type == (int)CardType.ABILITY) {
            attackText.transform.parent.gameObject.SetActive(false);
            defenseText.transform.parent.gameObject.SetActive(false);
        }

        // Stage counts from 1, so stage 1 selects image index 0.
        this.cardMeta.loadImageToSprite(null, cardImage, cardData.stage - 1);

        if (cardMeta.type != (int)CardType.ABILITY) {
            int symbolID = 0;
            // symbolType counts from 1 and is clamped into the table: 0 maps to index 0, and
            // anything past the end uses the last name.
            symbolID = cardMeta.symbolType - 1;

            if (symbolID >= Values.symbolNames.Length) {
                symbolID = Values.symbolNames.Length - 1;
            }
            if (symbolID < 0) {
                symbolID = 0;
            }

            symbolImg.sprite = Resources.Load<Sprite>("Sprites/Match3Symbols/i_" + Values.symbolNames[symbolID]);
        } else {
            symbolImg.sprite = Resources.Load<Sprite>("Sprites/Abilities/" + Values.abilitiesSymbols[cardMeta.abilityType]);
        }

        cardButton.onClick.AddListener(() => { OpenDetail(); });
    }

    public void OnPointerUp(PointerEventData data) {

    }
    public void OnBeginDrag(PointerEventData data) {
        // This only shows a warning; the drag is still passed to the scroll view.
        if (cardData != null && cardData.isEvolving && transform.parent.name != "Evolving Deck Panel")
        {
            cardEvoDisplay.OpenNotification("you can't move an evolving card");
        }
        // Forwarding to the enclosing ScrollRect keeps the list scrolling when a drag starts on a
        // card. While isScrolling is set, OpenDetail does not open the evolve screen.
        scrollRect = transform.parent.GetComponentInParent<ScrollRect>();
        scrollRect.OnBeginDrag(data);
        isScrolling = true;

    }
    public void OnDrag(PointerEventData data) {
        scrollRect.OnDrag(data);
    }
    public void OnEndDrag(PointerEventData data) {
        scrollRect.OnEndDrag(data);
        scrollRect = null;
        isScrolling = false;
    }

    public void OpenDetail() {
        // In the evolved case, the status change is recorded for the local player, justEvolved is
        // cleared and this tile is destroyed.
        if (evolvedTextPanel != null && evolvedTextPanel.activeInHierarchy == true)
        {
            EvolutionManager.ChangeEvolveStatus(cardData, ServerData.Instance.my_player);
            if (cardData.justEvolved)
            {
                cardData.justEvolved = false;
            }
            Destroy(this.gameObject);
            if (cardEvoDisplay != null)
            {
                cardEvoDisplay.OpenNotification("Card is ready to use");
            }
        }
        else
        {
            if (!isScrolling)
            {
                if (deckBuilder.isInSellMode)
                {
                    cardEvoDisplay.OpenNotification("You cannot sell evolving cards");
                }
                else
                {
                    // The evolve screen receives the card through the "CardDataID" preference key.
                    PlayerPrefs.SetString("CardDataID", cardData.cardDataObjectId);
                    Util.loadScene(Values.scenes[Values.scn_evolveScreen]);
                }
            }
        }

    }
}
