using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A card on the enhance screen: the card being enhanced (EnhancementManager.enhancingCardInfo), the
/// second slot with the last card chosen for sacrifice (enhanceCardInfo) and the stack behind it
/// (stackOfCards), or one of the cards that can be sacrificed. Tapping a listed card chooses it (up
/// to chosenCardLimit) or puts it back; tapping the slot puts back the last one. Disabled once the
/// chosen cards have been used. The twin of EvolveCardInfo.
/// </summary>
public class EnhanceCardInfo : MonoBehaviour {

	public CardData cardData;
	public CardMeta cardMeta;

	public Text attackText;
	public Text defenseText;
	public Text levelText;

	EnhancementManager enhanceManager;

	void Start () {
		enhanceManager = GameObject.Find("Script").GetComponent<EnhancementManager>();
		GetComponent<Button>().onClick.AddListener(() => OnCardTapped());
	}

	public void InitCard (CardData cardData, CardMeta cardMeta) {
		this.cardData = cardData;
		this.cardMeta = cardMeta;

		attackText.text = cardData.attack.ToString();
		defenseText.text = cardData.defense.ToString();
		levelText.text = cardData.level.ToString();

		// Stages start at 1, sprite indices at 0.
		cardMeta.loadImageToSprite(null, GetComponent<Image>(), cardData.stage - 1);
	}

	public void OnCardTapped () {
		if (!enabled || cardData == null || this == enhanceManager.enhancingCardInfo) {
			return;
		}
		GameObject card = gameObject;
		if (transform.parent != enhanceManager.enhanceCardPanel) {
			if (enhanceManager.chosenCardObjs.Count == 0) {
				return;
			}
			card = enhanceManager.chosenCardObjs[enhanceManager.chosenCardObjs.Count - 1];
		}
		CardData data = card.GetComponent<EnhanceCardInfo>().cardData;

		if (enhanceManager.chosenCards.Contains(data)) {
			enhanceManager.chosenCards.Remove(data);
			enhanceManager.chosenCardObjs.Remove(card);
			card.GetComponent<Image>().color = Color.white;
		} else if (enhanceManager.chosenCards.Count < enhanceManager.chosenCardLimit) {
			enhanceManager.chosenCards.Add(data);
			enhanceManager.chosenCardObjs.Add(card);
			card.GetComponent<Image>().color = new Color(1, 1, 1, 0.5f);

			EnhancementTutorial tutorial = enhanceManager.tutorial;
			if (tutorial.enabled && tutorial.chooseCardShown && !tutorial.enhanceShown) {
				tutorial.NextTutorial();
			}
		} else {
			Debug.Log("No more cards can be sacrificed for this card's level");
			return;
		}
		ShowChosenCards();
		enhanceManager.UpdateStats();
	}

	/// <summary>
	/// The last chosen card goes in the second slot, the two before it in the stack behind.
	/// </summary>
	void ShowChosenCards () {
		int count = enhanceManager.chosenCardObjs.Count;
		EnhancementManager.selectedCard = count > 0 ? enhanceManager.chosenCardObjs[count - 1] : null;
		EnhancementManager.selectedCardData = count > 0 ? enhanceManager.chosenCards[count - 1] : null;

		enhanceManager.enhanceCardInfo.gameObject.SetActive(count > 0);
		if (count > 0) {
			enhanceManager.card2Panel.SetActive(true);
			enhanceManager.enhanceCardInfo.InitCard(EnhancementManager.selectedCardData, ServerData.Instance.cardsMetaList[EnhancementManager.selectedCardData.cardMetaId]);
		}
		for (int i = 0; i < enhanceManager.stackOfCards.Count; i++) {
			int index = count - 2 - i;
			EnhanceCardInfo stackCard = enhanceManager.stackOfCards[i];
			stackCard.transform.parent.gameObject.SetActive(index >= 0);
			if (index >= 0) {
				CardData data = enhanceManager.chosenCards[index];
				stackCard.InitCard(data, ServerData.Instance.cardsMetaList[data.cardMetaId]);
			}
		}
	}
}
