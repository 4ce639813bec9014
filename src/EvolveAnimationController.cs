using UnityEngine;
using System.Collections;

/// <summary>
/// Plays the merge animation, the twin of EnhanceAnimationController: the two cards (each with an
/// AnimatingCard) are pushed into each other, and when they hit the evolved card appears with its
/// stats counting up from the old values. doneAnimation tells EvolutionManager it is over.
/// </summary>
public class EvolveAnimationController : MonoBehaviour {

    // Set by AnimatingCard when the two cards collide.
    public static bool collided;
    public bool doneAnimation;

    public GameObject evolvedCard;
    public SpriteRenderer mainCardImg, feederImg, evolvedImg;
    public TextMesh attackText, defenseText, stageText;
    public ParticleEmitter flash;
    public AudioClip a_evolveSound;

    CardData evolvingCard;
    CardMeta cardMeta;
    int orgAttack, orgDefense;

    /// <summary>
    /// evolvingCard already carries the new stats; the org values are the ones before the merge.
    /// </summary>
    public void InitCard(CardData evolvingCard, CardData mergedCard, CardMeta cardMeta, int orgAttack, int orgDefense, int orgStage) {
        this.evolvingCard = evolvingCard;
        this.cardMeta = cardMeta;
        this.orgAttack = orgAttack;
        this.orgDefense = orgDefense;
        collided = false;
        doneAnimation = false;
        flash.emit = false;
        evolvedCard.SetActive(false);

        // Stages start at 1 while the image index starts at 0.
        cardMeta.loadImageToSprite(mainCardImg, null, orgStage - 1, null, true, null, null);
        mergedCard.cardMeta.loadImageToSprite(feederImg, null, mergedCard.stage - 1, null, true, null, null);

        attackText.text = orgAttack.ToString();
        defenseText.text = orgDefense.ToString();
        stageText.text = orgStage.ToString();
        // Ability cards show no attack or health.
        if (cardMeta.type == 2) {
            attackText.gameObject.transform.parent.gameObject.SetActive(false);
            defenseText.gameObject.transform.parent.gameObject.SetActive(false);
        }

        StartCoroutine(PlayAnimation());
    }

    IEnumerator PlayAnimation() {
        // AnimatingCard starts pushing after two seconds and destroys both cards on impact.
        while (!collided) {
            yield return null;
        }

        flash.emit = true;
        AudioSource.PlayClipAtPoint(a_evolveSound, Vector3.zero);
        evolvedCard.SetActive(true);
        cardMeta.loadImageToSprite(evolvedImg, null, evolvingCard.stage - 1, null, true, null, null);
        stageText.text = evolvingCard.stage.ToString();

        // The stats count up over two seconds; the exact values are written at the end.
        float time = 0;
        while (time < 2f) {
            time += Time.deltaTime;
            attackText.text = (orgAttack + (evolvingCard.attack - orgAttack) * time / 2f).ToString("0");
            defenseText.text = (orgDefense + (evolvingCard.defense - orgDefense) * time / 2f).ToString("0");
            yield return null;
        }
        attackText.text = evolvingCard.attack.ToString();
        defenseText.text = evolvingCard.defense.ToString();
        flash.emit = false;

        yield return new WaitForSeconds(2);

        doneAnimation = true;
        Destroy(gameObject);
    }
}
