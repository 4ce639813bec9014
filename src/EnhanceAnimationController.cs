/*
 * Plays the card-enhancement animation. The feeder card and the main card slide in from mirrored
 * sides to the centre. Fire and smoke emitters then burn the feeder as it sinks onto the main
 * card, while the main card's attack and defense count up from the old values to the new ones, and
 * the main card slides back out. Start reads everything it needs from EnhancementManager before
 * clearing that selection, then starts MoveCardsToCenter, which runs the timed steps in order and
 * finally sets EnhancementManager.doneAnimating.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EnhanceAnimationController : MonoBehaviour {

    public GameObject feederCard, mainCard;
    public GameObject fireEffect;
    public TextMesh feederAttackText, feederDefenseText, mainAttackText, mainDefenseText;
    public SpriteRenderer feederImg, mainCardImg;
    public ParticleEmitter outerFire, innerFire, smoke;
    public AudioClip a_burningSound;

    public ParticleEmitter[] allFireEmitter;

    EnhancementManager enhanceManager;

    public List<GameObject> stackOfCards; 

    /// <summary>
    /// Position of the card panel in this object's local space. The feeder starts at its x and the
    /// main card at the mirrored -x, and the main card returns there at the end.
    /// </summary>
    Vector3 destiPos;

    GameObject cardImage;

    // Use this for initialization
    void Start () {
        enhanceManager = GameObject.Find("Script").GetComponent<EnhancementManager>();
        // Disable the fire emitters
        outerFire.emit = false;
        innerFire.emit = false;
        smoke.emit = false;

        cardImage = enhanceManager.card2Panel;

        mainAttackText.text = enhanceManager.oldAttack.ToString();
        mainDefenseText.text = enhanceManager.oldDefense.ToString();

        // The last entry of chosenCards is the feeder shown face up. At least one chosen card is
        // needed here, or the index becomes -1.
        feederAttackText.text = enhanceManager.chosenCards[enhanceManager.chosenCards.Count-1].attack.ToString();
        feederDefenseText.text = enhanceManager.chosenCards[enhanceManager.chosenCards.Count-1].defense.ToString();

        ServerData.Instance.cardsMetaList[enhanceManager.cardData.cardMetaId].loadImageToSprite(mainCardImg, null, 
		                enhanceManager.cardData.stage - 1, 
		                null, true, null, null);
        ServerData.Instance.cardsMetaList[enhanceManager.chosenCards[enhanceManager.chosenCards.Count-1].cardMetaId].loadImageToSprite(feederImg, null, 
		                enhanceManager.chosenCards[enhanceManager.chosenCards.Count-1].stage - 1, 
		                null, true, null, null);

        // Show other 2 cards stack
        if (enhanceManager.chosenCards.Count >= 2) {
            stackOfCards[0].SetActive(true);
            ServerData.Instance.cardsMetaList[enhanceManager.chosenCards[enhanceManager.chosenCards.Count - 2].cardMetaId].loadImageToSprite(stackOfCards[0].GetComponent<SpriteRenderer>(), null, 
		        enhanceManager.chosenCards[enhanceManager.chosenCards.Count - 2].stage - 1, 
		        null, true, null, null);
            if (enhanceManager.chosenCards.Count > 2) {
                stackOfCards[1].SetActive(true);
                ServerData.Instance.cardsMetaList[enhanceManager.chosenCards[enhanceManager.chosenCards.Count - 3].cardMetaId].loadImageToSprite(stackOfCards[1].GetComponent<SpriteRenderer>(), null, 
		        enhanceManager.chosenCards[enhanceManager.chosenCards.Count - 3].stage - 1, 
		        null, true, null, null);
            }
        }

        int type = ServerData.Instance.cardsMetaList[enhanceManager.cardData.cardMetaId].type;
        // If type is an artifact
        if (type == 2) {
            // Hides the parent objects holding the stat texts on both cards, so no attack or
            // defense is shown.
            mainAttackText.gameObject.transform.parent.gameObject.SetActive(false);
            mainDefenseText.gameObject.transform.parent.gameObject.SetActive(false);
            feederAttackText.gameObject.transform.parent.gameObject.SetActive(false);
            feederDefenseText.gameObject.transform.parent.gameObject.SetActive(false);
        }
       

        // The selection is cleared only after every read of chosenCards above. Moving this earlier
        // would leave that indexing on an empty list.
        EnhancementManager.selectedCard = null;
        EnhancementManager.selectedCardData = null;
        enhanceManager.chosenCards.Clear();

        // A temporary sphere is placed at the card panel's world x and y, then parented here while
        // keeping its world position, which turns that point into local coordinates. It is
        // destroyed once destiPos is read.
        GameObject newParent = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        newParent.transform.position = new Vector3(cardImage.transform.position.x, cardImage.transform.position.y, 0);
        newParent.transform.SetParent(this.transform);
        destiPos = newParent.transform.localPosition;

        Destroy(newParent);

        feederCard.transform.localPosition = new Vector3(destiPos.x, 0, 8.92f);
        mainCard.transform.localPosition = new Vector3(-destiPos.x, 0, 8.92f);

        StartCoroutine(MoveCardsToCenter());
    }

    IEnumerator MoveCardsToCenter() {

        yield return new WaitForSeconds(1);

        // Both cards move in a straight line at 5 units per second, and MoveTowards lands exactly
        // on the target. The feeder therefore reaches x 0 and y 2.32 on the same frame, and the
        // loop ends there.
        while (feederCard.transform.localPosition.x != 0) {
            feederCard.transform.localPosition = Vector3.MoveTowards(feederCard.transform.localPosition, new Vector3(0, 2.32f, 8.92f), Time.deltaTime * 5);
            mainCard.transform.localPosition = Vector3.MoveTowards(mainCard.transform.localPosition, new Vector3(0, -2.32f, 8.92f), Time.deltaTime * 5);
            yield return null;
        }

        foreach (GameObject cardObj in stackOfCards) {
            cardObj.transform.localPosition = Vector3.zero;
        }

        mainCard.transform.localPosition = new Vector3(0, -2.32f, 7);

        // Play anim and feed the card
        outerFire.emit = true;
        innerFire.emit = true;
        smoke.emit = true;
        AudioSource.PlayClipAtPoint(a_burningSound, Vector3.zero);

        foreach(ParticleEmitter emitter in allFireEmitter){
            emitter.emit = true;
        }

        yield return new WaitForSeconds(2);

        //Increasing stats
        float attackAmount = enhanceManager.oldAttack;
        float defenseAmount = enhanceManager.oldDefense;

        Vector3 orgAttackScale = mainAttackText.gameObject.transform.parent.transform.localScale;
        Vector3 orgDefenseScale = mainDefenseText.gameObject.transform.parent.transform.localScale;

        mainAttackText.gameObject.transform.parent.transform.localScale = new Vector3(2, 2, 1);
        mainDefenseText.gameObject.transform.parent.transform.localScale = new Vector3(0.7f, 0.7f, 1);

        // The feeder now travels from y 2.32 to -2.32, which is 4.64 units at 1 unit per second.
        // Dividing each frame's gain by 4.64 spreads the whole stat difference over the trip. For
        // example, an old attack of 100 and a new one of 146 gains about 9.9 per second and
        // reaches 146 after about 4.64 seconds.
        while (feederCard.transform.localPosition.y != -2.32f) {
            feederCard.transform.localPosition = Vector3.MoveTowards(feederCard.transform.localPosition, new Vector3(0, -2.32f, 8.92f), Time.deltaTime * 1f);
            // Holds the stacked cards just above the centre each frame. stackOfCards needs at
            // least two entries here, even when they were never activated.
            stackOfCards[0].transform.localPosition = new Vector3(0, 0.2f, 0);
            stackOfCards[1].transform.localPosition = new Vector3(0, 0.4f, 0);

            attackAmount += (enhanceManager.cardData.attack - enhanceManager.oldAttack) * Time.deltaTime / 4.64f;
            defenseAmount += (enhanceManager.cardData.defense - enhanceManager.oldDefense) * Time.deltaTime / 4.64f;

            mainAttackText.text = attackAmount.ToString("0");
            mainDefenseText.text = defenseAmount.ToString("0");

            yield return null;
        }

        mainAttackText.gameObject.transform.parent.transform.localScale = orgAttackScale;
        mainDefenseText.gameObject.transform.parent.transform.localScale = orgDefenseScale;

        // Writes the exact final values, since the float count-up can stop slightly short of or
        // past them.
        mainAttackText.text = enhanceManager.cardData.attack.ToString();
        mainDefenseText.text = enhanceManager.cardData.defense.ToString();

        Destroy(feederCard);

        outerFire.emit = false;
        innerFire.emit = false;
        smoke.emit = false;

        yield return new WaitForSeconds(3);

        while (mainCard.transform.localPosition.x != -destiPos.x) {
            mainCard.transform.localPosition = Vector3.MoveTowards(mainCard.transform.localPosition, new Vector3(-destiPos.x, destiPos.y, 7), Time.deltaTime * 10);
            yield return null;
        }

        // This static flag is the only signal this class gives that the whole sequence has
        // finished.
        EnhancementManager.doneAnimating = true;
    }
}
