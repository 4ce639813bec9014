/*
 * Shows a level-up reward card and removes it with fire effects. Init chooses which text and
 * images are visible from the card type and mirrors the shown objects 180 degrees on Y. Start puts
 * both fire particle groups on a high sorting layer with emission off. Burn emits fire for a
 * second, waits another second, fades the sprite's alpha and destroys the card. DestroyCard either
 * destroys the card at once or, during a burn, sets doneAnimating so Burn stops fading and
 * destroys it. BurnInBackground plays the burning sound and starts the second fire group, and
 * AnimateBars grows both bars to full scale.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelUpCard : MonoBehaviour {
    public TextMesh goldText;
    public TextMesh otherText;
    public List<GameObject> goldImages;
    public Sprite frontImage;
    public GameObject fireParticle;
    public GameObject otherFireParticle;
    public List<GameObject> energyRefilled;
    public GameObject greenBar;
    public GameObject redBar;
    /// <summary>
    /// Ends the fade loop in Burn; if it is set early, the burn destroys the card the next time it
    /// resumes past its waits.
    /// </summary>
    public bool doneAnimating;
    
    private SpriteRenderer spriteRenderer;
    private bool isBurning;

	// Use this for initialization
	void Start () {
        spriteRenderer = gameObject.GetComponent<SpriteRenderer>();

        fireParticle.SetActive(true);
        foreach (Transform child in fireParticle.transform)
        {
            child.GetComponent<Renderer>().sortingLayerName = Util.sortingLayer9;
            child.GetComponent<Renderer>().sortingOrder = 50;
            child.GetComponent<ParticleEmitter>().emit = false;
        }

        otherFireParticle.SetActive(true);
        foreach (Transform child in otherFireParticle.transform)
        {
            child.GetComponent<Renderer>().sortingLayerName = Util.sortingLayer9;
            child.GetComponent<Renderer>().sortingOrder = 50;
            child.GetComponent<ParticleEmitter>().emit = false;
        }
	}

    public void Init(int type, int goldAmount, List<string> collections, int seasonUnlockLevel = 2)
    {
        SpriteRenderer spr = GetComponent<SpriteRenderer>();
        spr.sprite = frontImage;

        // Tints the sprite red with alpha 220/255, about 0.86; Burn later lerps this colour toward
        // transparent white.
        spr.color = new Color(255f / 255f, 0f / 255f, 0f / 255f, 220f / 255f);
        if (type == (int)Values.CARD_TYPE.CARD_COIN)
        {
            goldText.gameObject.SetActive(true);
            FlipObject(goldText.gameObject);

            goldText.text = goldAmount.ToString();

            otherText.gameObject.SetActive(false);

            EnableDisableGoldImages(true);
            
        }
        else if (type == (int)Values.CARD_TYPE.CARD_COLLECTION)
        {
            goldText.gameObject.SetActive(false);
            EnableDisableGoldImages(false);
            otherText.gameObject.SetActive(true);
            otherText.fontSize = 30;
            FlipObject(otherText.gameObject);

            // Rich-text tags; each collection name is appended as small red text on its own line,
            // and an empty list leaves only the heading.
            otherText.text = "<size=25>new\ncollection(s)\nunlocked:</size>";
            if (collections.Count > 0)
            {
                foreach (string str in collections)
                    otherText.text += "\n<color=red><size=15>" + str + "</size></color>\n";
            }
        }
        else if (type == (int)Values.CARD_TYPE.CARD_EVOLVE)
        {
            goldText.gameObject.SetActive(false);
            EnableDisableGoldImages(false);
            otherText.gameObject.SetActive(true);
            FlipObject(otherText.gameObject);

            otherText.text = "<size=30>new\nfeature\nunlocked:</size>\n<color=red>evolve</color>";
        }
        else if (type == (int)Values.CARD_TYPE.CARD_ENHANCE)
        {
            goldText.gameObject.SetActive(false);
            EnableDisableGoldImages(false);
            otherText.gameObject.SetActive(true);
            FlipObject(otherText.gameObject);

            otherText.text = "<size=30>new\nfeature\nunlocked:</size>\n<color=red>enhance</color>";
        }
        else if (type == (int)Values.CARD_TYPE.CARD_SEASON)
        {
            goldText.gameObject.SetActive(false);
            EnableDisableGoldImages(false);
            otherText.gameObject.SetActive(true);
            FlipObject(otherText.gameObject);
            // The season label is read through the first episode, location and sublocation stored
            // under seasonUnlockLevel, which defaults to 2.
            otherText.text = "<size=30>new\nseason\nunlocked:</size>\n<color=red> <size=25>" + ServerData.Instance.seasonsDict[seasonUnlockLevel].myEpisodes[0].locationsList[0].subLocations[0].season_label + "</size></color>";

        }
    }

    void FlipObject(GameObject obj)
    {
        obj.transform.localEulerAngles = new Vector3(0, 180, 0);
    }

    void EnableDisableGoldImages(bool enable)
    {
        foreach (GameObject obj in goldImages)
        {
            obj.SetActive(enable);
        }

        foreach (GameObject obj in energyRefilled)
        {
            obj.SetActive(enable);
            // Energy icons are also mirrored when shown; hiding leaves their rotation unchanged.
            if (enable)
                FlipObject(obj);
        }
    }

    public IEnumerator Burn()
    {
        isBurning = true;
        fireParticle.SetActive(true);
        foreach (Transform child in fireParticle.transform)
        {
            child.GetComponent<ParticleEmitter>().emit = true;

        }

        yield return new WaitForSeconds(1f);

        foreach (Transform child in fireParticle.transform)
        {
            child.GetComponent<ParticleEmitter>().emit = false;
        }
        
        yield return new WaitForSeconds(1f);

        while (!doneAnimating)
        {
            // Lerp by deltaTime removes about 1/60 of the remaining alpha per frame at 60 fps, so
            // alpha approaches 0 without reaching it and the 0.05 threshold ends the fade; from
            // 0.86 this takes about 170 frames, near 2.8 seconds.
            if (spriteRenderer.color.a > 0.05f)
            {
                spriteRenderer.color = Color.Lerp(spriteRenderer.color, new Color(1f, 1f, 1f, 0f), 1f * Time.deltaTime);
                
                yield return null;
            }
            else
                doneAnimating = true;
        }
 
        Destroy(gameObject);
    }

    public void DestroyCard()
    {
        // Outside a burn the card goes at once; during one, Burn does the destroying and only
        // needs doneAnimating to finish early.
        if (!isBurning)
            Destroy(gameObject);
        else
            doneAnimating = true;
    }

    public void BurnInBackground()
    {
        GameSound g = FindObjectOfType(typeof(GameSound)) as GameSound;
        if (g)
        {
            g.PlayBurningSound();
        }
        foreach (Transform child in otherFireParticle.transform)
        {
            child.GetComponent<ParticleEmitter>().emit = true;
        }
    }

    public IEnumerator AnimateBars()
    {
        // Only green's x is tested; red moves at the same rate, and both are snapped to exactly 1
        // afterwards. At 2 units per second, growing from x 0 takes half a second.
        while (greenBar.transform.localScale.x < 1.0f)
        {
            greenBar.transform.localScale = Vector3.MoveTowards(greenBar.transform.localScale, Vector3.one, 2.0f * Time.deltaTime);
            redBar.transform.localScale = Vector3.MoveTowards(redBar.transform.localScale, Vector3.one, 2.0f * Time.deltaTime);
            yield return null;
        }
        greenBar.transform.localScale = Vector3.one;
        redBar.transform.localScale = Vector3.one;
    }
}
