using UnityEngine;

/// <summary>
/// Pop-out shown while a battle card is held: a copy of the card's art (first child) and its
/// stats beside it (second child).
/// </summary>
public class MiniCardDetail : MonoBehaviour {

	public SpriteRenderer cardImage;
	public TextMesh detailText;

	public void Init(CardData cardData, CardMeta cardMeta, SpriteRenderer cardSprite)
	{
		cardImage.sprite = cardSprite.sprite;
		if (cardMeta == null)
		{
			detailText.text = string.Empty;
			return;
		}
		string text = cardMeta.name;
		if (cardData != null)
		{
			text += "\nlevel: " + cardData.level;
		}
		text += "\nattack: " + (cardData != null ? cardData.attack : cardMeta.attack);
		text += "\nhealth: " + (cardData != null ? cardData.defense : cardMeta.defense);
		if (cardMeta.type == Values.c_ability && Values.abilityDesc != null && Values.abilityDesc.ContainsKey(cardMeta.abilityType))
		{
			text += "\n" + Values.abilityDesc[cardMeta.abilityType];
		}
		else if (!string.IsNullOrEmpty(cardMeta.briefDesc))
		{
			text += "\n" + cardMeta.briefDesc;
		}
		detailText.text = text;
	}
}
