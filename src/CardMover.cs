using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

/// <summary>
/// A card on the My Cards screen. A tap goes to DeckBuilder.OpenCard; an upward or downward drag
/// carries it to the other panel of its tab (deck or inventory), a sideways drag scrolls its list.
/// </summary>
public class CardMover : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	public CardData cardData;

	// Stat objects named "attack" and "health", each holding a Text; DeckSorting finds them by name.
	public GameObject attack, health;
	public GameObject selectedMark;

	private DeckBuilder deckBuilder;
	private ScrollRect scrollRect;
	private Transform startParent;
	private int startIndex;
	private bool isMoving;

	/// <summary>
	/// Shows the card's stats; a stat of 0 hides its object. The tile is named after the card, as
	/// its image shows it. The image is loaded later by DeckBuilder.
	/// </summary>
	public void InitCard(CardData card)
	{
		cardData = card;
		gameObject.name = card.cardMeta.name;
		deckBuilder = GameObject.Find("Script").GetComponent<DeckBuilder>();

		// The tile may sit in a tab that is not shown.
		attack.GetComponentInChildren<Text>(true).text = card.attack.ToString();
		health.GetComponentInChildren<Text>(true).text = card.defense.ToString();
		attack.SetActive(card.attack != 0);
		health.SetActive(card.defense != 0);
		selectedMark.SetActive(false);

		GetComponent<Button>().onClick.AddListener(() => deckBuilder.OpenCard(this));
	}

	public void SetSelected(bool selected)
	{
		selectedMark.SetActive(selected);
	}

	public void OnBeginDrag(PointerEventData data)
	{
		isMoving = !deckBuilder.isInSellMode && Mathf.Abs(data.delta.y) > Mathf.Abs(data.delta.x);
		if (!isMoving)
		{
			scrollRect = transform.parent.GetComponentInParent<ScrollRect>();
			scrollRect.OnBeginDrag(data);
			return;
		}
		// Lifted out of its list onto the canvas so it is drawn above both panels, and let through
		// to raycasts so the drop finds what lies under it.
		startParent = transform.parent;
		startIndex = transform.GetSiblingIndex();
		transform.SetParent(GetComponentInParent<Canvas>().transform, true);
		if (GetComponent<CanvasGroup>() == null)
		{
			gameObject.AddComponent<CanvasGroup>();
		}
		GetComponent<CanvasGroup>().blocksRaycasts = false;
	}

	public void OnDrag(PointerEventData data)
	{
		if (isMoving)
		{
			transform.position = data.position;
		}
		else
		{
			scrollRect.OnDrag(data);
		}
	}

	public void OnEndDrag(PointerEventData data)
	{
		if (!isMoving)
		{
			scrollRect.OnEndDrag(data);
			return;
		}
		isMoving = false;
		GetComponent<CanvasGroup>().blocksRaycasts = true;
		transform.SetParent(startParent, false);
		transform.SetSiblingIndex(startIndex);

		List<RaycastResult> hits = new List<RaycastResult>();
		EventSystem.current.RaycastAll(data, hits);
		foreach (RaycastResult hit in hits)
		{
			if (deckBuilder.DropCard(this, hit.gameObject.transform))
			{
				break;
			}
		}
	}

	/// <summary>
	/// Moves the card from the player's deck back to the collection and saves it.
	/// </summary>
	public void RemoveCardFromDeck(CardData card)
	{
		PlayerData player = ServerData.Instance.my_player;
		card.removeFromDeck();
		player.myDeck.RemoveCardFromDeck(card);
		player.myCards.addCard(card);
		card.saveToServerObject();
		Util.LogEvents(Values.al_removeCardFromDeck);
	}
}
