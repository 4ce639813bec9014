/*
 * Picks up to ten card metadata entries for the memory game once all startup data has loaded.
 * Update polls the shared server data each frame, shuffles its card list in place, and fills
 * faceUpSprites with the first entries whose rarity is at least 30.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CardCollection : MonoBehaviour
{
    public CardMeta[] faceUpSprites;    /// sprites for the memory card
    public Sprite faceDownSprite;   /// sprite for back of memory card
    private bool isLoaded;

    void Update()
    {
        if (ServerData.Instance.allStartupDataLoaded && !isLoaded)
        {
            // Set first so the shuffle and selection run only once.
            isLoaded = true;

            List<CardMeta> cms = ServerData.Instance.cardsMetaAbilitiesList;
            // Swaps each index, from the last down to 1, with a random lower index, because
            // Random.Range with ints excludes i; the shared list itself is reordered.
            for (int i = (cms.Count - 1); i > 0; i--)
            {
                int rnd = Random.Range(0, i);

                CardMeta temp = cms[i];
                cms[i] = cms[rnd];
                cms[rnd] = temp;
            }

            // Slots left unfilled when fewer than ten entries qualify stay null.
            faceUpSprites = new CardMeta[10];

            int ctr = 0;
            foreach (CardMeta cm in cms)
            {
                if (ctr >= 10)
                    break;

                if (cm.rarity >= 30)
                {
                    faceUpSprites[ctr] = cm;
                    ctr++;
                }
            }
        }
    }

    /// <summary>
    /// Card object for memory game
    /// </summary>
    public class Card
    {
        public SpriteRenderer cardSprite;   /// sprite to represent card
        public int value;               /// value of this card
        public bool active;             /// can this card be played?

        public CardMeta cardMeta;
        public GameboardController gc;

        public Card()
        {

        }

        public Card(CardMeta _cardMeta, int _value, bool _active)
        {
            cardMeta = _cardMeta;
            cardMeta.loadImageToSprite(cardSprite, null);
            value = _value;
            active = _active;
        }


    }
}
