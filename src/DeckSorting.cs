/*
 * Reorders the cards shown in the current tab's scroll panel by one stat, highest first.
 * FilterByButton switches between attack and health and calls ArrangeByType. That call rebuilds
 * the shared cards list from the panel's active children, sorts it in place, and writes the order
 * back as sibling indices.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using UnityEngine.UI;

public class DeckSorting : MonoBehaviour {
    public string currentSortType;
    public GameObject heartIcon;
    public GameObject attackIcon;

    GameObject deckPanel;

    /// <summary>
    /// Refilled on each sort and left holding the active cards in sorted order.
    /// </summary>
    public List<GameObject> cards = new List<GameObject>();


    // Use this for initialization
    void Awake () {
	}

    void Start() {
        
    }

	public void ArrangeByType(string sortType) {

        // The user pressed a new sort type
        PopulateDeckList();

        currentSortType = sortType;

        if (cards.Count > 0) {
            // Sorts the data
            Sort(cards, sortType);

            // Sets the scroll panel's order to that of the data array.
            for (int i = 0; i < cards.Count; i++) {
                // Setting each card's sibling index to its list position moves it to the matching
                // place in the panel.
                cards[i].transform.SetSiblingIndex(i);
            }
        }
	}

    public void FilterByButton() {
        Debug.Log("SORTING");
        // The visible icon picks the next sort. If the heart shows, cards sort by attack and the
        // attack icon is shown, and the reverse. If both icons or neither are active, nothing
        // happens.
        if (heartIcon.activeInHierarchy && !attackIcon.activeInHierarchy) {
            Debug.Log("SORT ATTACK");
            ArrangeByType("attack");
            heartIcon.SetActive(false);
            attackIcon.SetActive(true);
        } else if (!heartIcon.activeInHierarchy && attackIcon.activeInHierarchy) {
            Debug.Log("SORT HEALTH");
            ArrangeByType("health");
            heartIcon.SetActive(true);
            attackIcon.SetActive(false);
        }
    }

    private void PopulateDeckList() {
        cards.Clear();
        // The panel is looked up by name on every call. If it isn't found, cards stays empty and
        // ArrangeByType changes nothing.
        deckPanel = GameObject.Find(TabSelecting.currentScrollPanelName);

        int i = 0;
        if (deckPanel != null)
        {
            foreach (Transform card in deckPanel.transform)
            {
                // Hidden cards are left out of the list, so the sort never reads them.
                if (card.gameObject.activeInHierarchy)
                {
                    cards.Add(card.gameObject);
                    i++;
                }
            }
        }
    }

    // Orders the cards from the highest value to the lowest.
    void Sort(List<GameObject> cardsToSort, string sortType) {
        // The input is copied because cardsToSort is cleared and refilled, which leaves the result
        // in the caller's list. Each pass moves the largest remaining value across.
        List<GameObject> unsortedCards = new List<GameObject>();

        for (int i = 0; i < cardsToSort.Count; i++) {
            unsortedCards.Add(cardsToSort[i]);
        }

        cardsToSort.Clear();

        while (unsortedCards.Count > 0) {
            GameObject largestTempCard = unsortedCards[0];

            GameObject attackObj = unsortedCards[0].transform.Find(sortType).gameObject;
            if (attackObj != null)
            {
                int tempValue;
                // A hidden stat badge counts as 0.
                if (!attackObj.activeInHierarchy)
                {
                    tempValue = 0;
                }
                else
                {
                    tempValue = int.Parse(attackObj.GetComponentInChildren<Text>().text);
                }

                for (int i = 0; i < unsortedCards.Count; i++)
                {
                    GameObject tempAttack = unsortedCards[i].transform.Find(sortType).gameObject;
                    int tempAttackVal;

                    if (!tempAttack.activeInHierarchy)
                    {
                        tempAttackVal = 0;
                    }
                    else
                    {
                        tempAttackVal = int.Parse(tempAttack.GetComponentInChildren<Text>().text);
                    }

                    // The strict comparison keeps the earliest card on ties. For example, values
                    // 3, 5, 5, 0 come out as 5, 5, 3, 0, with the first 5 placed first.
                    if (tempValue < tempAttackVal)
                    {
                        tempValue = tempAttackVal;
                        largestTempCard = unsortedCards[i];
                    }
                }

                cardsToSort.Add(largestTempCard);
                unsortedCards.Remove(largestTempCard);
            }
            
        }
    }

}
