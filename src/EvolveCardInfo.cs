using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A card on the evolve screen: the card being evolved (EvolutionManager.evolvingCardInfo), the
/// second slot holding the picked card (evolveCardInfo) or one of the cards it can merge with.
/// Tapping a listed card picks it, tapping it or the second slot again puts it back. Disabled once
/// the picked card has been used.
/// </summary>
public class EvolveCardInfo : MonoBehaviour {

	public CardData cardData;
	public CardMeta cardMeta;

	public Text attackText;
	public Text defenseText;
	public Text stageText;

	EvolutionManager evolveManager;

	void Start () {
		evolveManager = GameObject.Find("Script").GetComponent<EvolutionManager>();
		GetComponent<Button>().onClick.AddListener(() => OnCardTapped());
	}

	public void InitCard (CardData cardData, CardMeta cardMeta) {
		this.cardData = cardData;
		this.cardMeta = cardMeta;

		attackText.text = cardData.attack.ToString();
		defenseText.text = cardData.defense.ToString();
		stageText.text = cardData.stage.ToString();

		// Stages start at 1, sprite indices at 0.
		cardMeta.loadImageToSprite(null, GetComponent<Image>(), cardData.stage - 1);
	}

	public void OnCardTapped () {
		if (!enabled || cardData == null || this == evolveManager.evolvingCardInfo) {
			return;
		}
		GameObject picked = EvolutionManager.selectedCard;
		if (picked != null) {
			picked.GetComponent<Image>().color = Color.white;
		}

		if (this == evolveManager.evolveCardInfo || picked == gameObject) {
			// Put back: the second slot empties and the stats show the card as it is.
			EvolutionManager.selectedCard = null;
			EvolutionManager.selectedCardData = null;
			evolveManager.evolveCardInfo.gameObject.SetActive(false);
		} else {
			EvolutionManager.selectedCard = gameObject;
			EvolutionManager.selectedCardData = cardData;
			GetComponent<Image>().color = new Color(1, 1, 1, 0.5f);
			evolveManager.card2Panel.SetActive(true);
			evolveManager.evolveCardInfo.gameObject.SetActive(true);
			evolveManager.evolveCardInfo.InitCard(cardData, cardMeta);

			EvolutionTutorial tutorial = evolveManager.GetComponent<EvolutionTutorial>();
			if (tutorial.enabled && tutorial.chooseCardShown && !tutorial.evolveShown) {
				tutorial.NextTutorial();
			}
		}
		evolveManager.UpdateStats();
	}
}
