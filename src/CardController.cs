/*
 * Drives one memory card through its flip animations, one frame at a time in Update, using a small
 * animState machine for the show, hide and game-over paths. All of them share the board's
 * IsAnimating flag, which blocks clicks on every card until the running sequence releases it.
 * SetMemoryCard must run before the card is clicked, because it supplies the board reference that
 * every animation touches. A finished show sequence hands the card to gc.SelectedCard, and the
 * board then calls HideCard or AnimateSuccess.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CardController : MonoBehaviour
{
    private GameboardController gc;         /// Instance of gameboardController
    private Transform t;
    private SpriteRenderer spriteRenderer;
    private BoxCollider b;

    public Color successColor; /// Color for the sprite renderer when the card matches the comparing card.

    public SpriteRenderer frontImage; /// Sprite assigned on front image.

    public int value;               /// Value of the current card, diff value equal to destroy on match

    private bool isFlipped;
    private bool isAnimating;

    private float defaultZRotation; /// Z axis
    public int rotateRate;          /// How much the card will rotate while animating
    private float defaultZPosition; /// Z position
    private float newZPosition;     /// 0f

    private Vector3 startScale;     /// for animating the card yPos
    private Vector3 endScale;       /// for animating the card yPos

    public float animationTime;     /// time to finish the animation
    private bool animateShowCard;
    private bool animateHideCard;
    /// <summary>
    /// Shared by the show, hide and game-over sequences; each returns it to 0 when it finishes.
    /// </summary>
    private int animState;          /// track animation state

    public Sprite[] imageSprite;    /// Allow the script to switch card sprites.

    public GameObject cardDropParticle;

    public Vector3 startPos;
    public Vector3 endPos;
    /// <summary>
    /// Restarted by each phase and compared against animationTime to decide when to advance.
    /// </summary>
    private float time;             /// Animating time, think of deltatime within coroutines

    private bool gameOver;
    /// <summary>
    /// Base sorting order; RevertCard restores it and the end of the show sequence uses depth + 5.
    /// </summary>
    private int depth;
    public bool cardFinished;

    private GameSound sounds;       /// Memory card sounds handler

    // Use this for initialization
    void Awake()
    {
        t = GetComponent<Transform>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        b = GetComponent<BoxCollider>();


        // Sound is optional; every sound call checks for null.
        if (GameObject.Find("soundObj") != null)
        {
            sounds = GameObject.Find("soundObj").GetComponent<GameSound>();
        }

        // The front renderer stays invisible; RevealCard copies its sprite onto the card's main
        // renderer instead.
        if (frontImage)
        {
            frontImage.color = Color.clear;
        }
    }

    /// <summary>
    /// Call the corutine animation to expand the card when its selected.
    /// </summary>
    public void BeginAnimation()
    {
        // startScale becomes the restore target in RevertCard and the limit for the shrink in
        // phase 2.
        startScale = transform.localScale;
        t.localRotation = Quaternion.identity;
        gc.IsAnimating = true;
        animateShowCard = true;
        if (sounds)
        {
            sounds.PlayCardDetailSound();
        }

        time = 0f;
    }

    /// <summary>
    /// Ignores clicks after game over, while any card on the board is animating, or when this card
    /// is already face up.
    /// </summary>
    public void OnMouseDown()
    {
        if (gameOver)
        {
            return;
        }

        if (gc.IsAnimating)
        {
            return;
        }

        if (isFlipped)
        {
            return;
        }

        BeginAnimation();
    }

    void Update()
    {
        if (animateShowCard)
        {
            AnimateShowCard();
        }

        if (animateHideCard)
        {
            AnimateHideCard();
        }
    }

    /// <summary>
    /// A face-down card starts the game-over reveal; a face-up card is only moved back to its
    /// default Z.
    /// </summary>
    void GameOver()
    {
        if (!gameOver)
        {
            if (!isFlipped)
            {
                // reveal all face down cards
                AnimateGameOverCard();
            }
            else
            {
                t.position = new Vector3(t.position.x, t.position.y, defaultZPosition);
            }
        }
    }

    public void AnimateSuccess()
    {
        StartCoroutine(FadeCard());
        // Set right away, before the fade coroutine has finished.
        cardFinished = true;
    }

    /// <summary>
    /// Initializes hide card animation.
    /// </summary>
    public void HideCard()
    {
        gc.IsAnimating = true;
        animateHideCard = true;
        time = 0f;
    }

    /// <summary>
    /// Phase 0 waits animationTime with the face still showing, phase 1 turns the card back through
    /// RevertCard, and phase 2 frees the board. With animationTime 0.5, the board stays locked for
    /// about one second.
    /// </summary>
    private void AnimateHideCard()
    {
        if (animState == 0)
        {
            time += Time.deltaTime;
            gc.IsAnimating = true;
            if (time >= animationTime)
            {
                animState++;
                time = 0f;
            }
        }
        else if (animState == 1)
        {
            RevertCard();
            time += Time.deltaTime;
            gc.IsAnimating = true;
            if (time >= animationTime)
            {
                // PositionCard then sends the now face-down card back to defaultZPosition.
                if (isFlipped)
                {
                    isFlipped = false;
                    PositionCard();
                }

                animState++;
                time = 0f;
            }
        }
        else if (animState == 2)
        {
            gc.IsAnimating = false;
            animateHideCard = false;
            animState = 0;
        }
    }

    /// <summary>
    /// Animate the card when its revealed, before comparison.
    /// </summary>
    private void AnimateShowCard()
    {
        // Phase 0 turns and enlarges the card, phase 1 holds it, phase 2 shrinks it and spawns the
        // drop particles, and phase 3 settles the card and reports the selection.
        if (animState == 0)
        {
            gc.IsAnimating = true;
            RevealCard();
            time += Time.deltaTime;
            if (time >= animationTime)
            {
                t.localEulerAngles = new Vector3(t.localEulerAngles.x, this.rotateRate, t.localEulerAngles.z);
                animState++;
                // Starting phase 1 at half of animationTime makes the hold last only the other
                // half; with 0.4 that is 0.2 seconds.
                time = animationTime * 0.5f;
                endScale = t.localScale;
            }
        }
        else if (animState == 1)
        {
            gc.IsAnimating = true;
            time += Time.deltaTime;
            if (time >= animationTime)
            {
                animState++;
                time = 0f;
            }
        }
        else if (animState == 2)
        {
            gc.IsAnimating = true;
            float scale = endScale.x + (time * animationTime);
            if (scale < startScale.x)
            {
                // The new scale is applied only while it stays below the starting x scale.
                t.localScale = Util.AssignVec(startScale, scale, -scale);
            }
            time += Time.deltaTime;
            if (time >= animationTime)
            {
                if (sounds)
                {
                    sounds.PlayPlaceCardSound();
                }
                animState++;

                GameObject go = Instantiate(cardDropParticle) as GameObject;
                // The particles are placed at the card's x and y, at z 5.
                go.transform.localPosition = new Vector3(t.position.x, t.position.y, 5f);
                go.transform.localRotation = Quaternion.identity;
                go.transform.localScale = Vector3.one;
                go.GetComponent<ParticleSystem>().startColor = new Color(0.71f, 0.06f, 0.26f, 0.4f);
            }
        }
        else if (animState == 3)
        {
            // The card keeps a sorting order above its own base depth while it lies face up.
            spriteRenderer.sortingOrder = depth + 5;
            isFlipped = true;
            animateShowCard = false;
            animState = 0;
            newZPosition = 0f;
            t.localPosition = new Vector3(t.localPosition.x, t.localPosition.y, defaultZPosition);
            // After game over, IsAnimating stays set and no selection is reported, so revealed
            // cards are never compared.
            if (!gc.IsGameOver)
            {
                gc.IsAnimating = false;
                gc.SelectedCard(this);
            }
        }
    }

    /// <summary>
    /// Animate game over card to reveal all cards.
    /// </summary>
    private void AnimateGameOverCard()
    {
        // Only state 0 acts: it starts the show sequence that Update runs, and it disables the
        // collider and sets gameOver so that later clicks do nothing.
        if (animState == 0)
        {
            animateShowCard = true;
            startScale = transform.localScale;
            t.localRotation = Quaternion.identity;
            gc.IsAnimating = true;
            time = 0f;
            b.enabled = false;
            gameOver = true;
        }
        else if (animState == 1)
        {
        }
        else if (animState == 2)
        {
            gc.IsAnimating = true;
            b.enabled = false;
            animState = 0;
            gameOver = true;
        }

    }

    /// <summary>
    /// Makes the card fade out when it has a match
    /// </summary>
    /// <returns>The card.</returns>
    IEnumerator FadeCard()
    {
        // Blends from the current color to successColor over one second, so at 0.5 seconds the
        // color is halfway. It then hides the card, disables its collider and unlocks the board.
        gc.IsAnimating = true;
        float time = 0f;
        Color start = spriteRenderer.color;
        Color end = successColor;

        while (time < 1f)
        {
            spriteRenderer.color = Color.Lerp(start, end, time / 1f);
            yield return null;
            time += Time.deltaTime;
        }

        b.enabled = false;
        spriteRenderer.enabled = false;
        gc.IsAnimating = false;
    }

    /// <summary>
    /// Makes the gameboard expand the card and reveal it
    /// </summary>
    private void RevealCard()
    {
        // Sorting order 50 keeps the turning card drawn on top. The width grows with time, and the
        // y rotation runs from 0 to rotateRate; with rotateRate 90, animationTime 0.5 and time
        // 0.25, zRotate is 45.
        spriteRenderer.sortingOrder = 50;
        int sign = 1;
        float costWidth = startScale.x + time * animationTime;
        float zRotate = this.rotateRate * time / animationTime;
        float angle = rotateRate - Vector2.Angle(Camera.main.transform.position, t.position);
        // Once the y angle passes the camera-based threshold, the face sprite is swapped in and
        // the x scale turns negative.
        if (t.eulerAngles.y > angle)
        {
            sign = -sign;
            spriteRenderer.sprite = frontImage.sprite;
            spriteRenderer.enabled = true;
        }

        // The z tilt given in SetMemoryCard is undone in step with time.
        t.localEulerAngles = new Vector3(0f, zRotate, -defaultZRotation * time / animationTime);
        t.localScale = Util.AssignVec(t.localScale, sign * costWidth, costWidth);

        // Runs on the first frame only, moving the card to z 0.
        if (!isFlipped)
        {
            isFlipped = true;
            PositionCard();
        }
    }

    /// <summary>
    /// Reverts the card back to its original state - flips the card back over, changes back to backing sprite
    /// </summary>
    private void RevertCard()
    {
        // Mirrors RevealCard: y rotation runs from rotateRate back toward 0 while the z tilt
        // returns. Past the threshold, the back sprite, the start scale and the base sorting order
        // are restored.
        float zRotate = this.rotateRate * time / animationTime;
        float angle = rotateRate - Vector2.Angle(Camera.main.transform.position, t.position);
        if (t.eulerAngles.y < angle)
        {
            t.localScale = startScale;
            spriteRenderer.sprite = imageSprite[0];
            spriteRenderer.enabled = true;

            spriteRenderer.sortingOrder = depth;
        }

        t.localEulerAngles = new Vector3(0f, rotateRate - zRotate, defaultZRotation * time / animationTime);
    }

    /// <summary>
    /// A face-up card sits at z 0; a face-down card sits at the Z set through ZDepth.
    /// </summary>
    private void PositionCard()
    {
        if (isFlipped)
        {
            t.position = new Vector3(t.position.x, t.position.y, 0f);
        }
        else
        {
            t.position = new Vector3(t.position.x, t.position.y, defaultZPosition);
        }
    }

    /// <summary>
    /// imageSprite needs at least two slots: slot 0 stores the renderer's current sprite as the
    /// back, and slot 1 stores the loaded face. If a MissingReferenceException is thrown, it is
    /// logged and the remaining assignments in the block are skipped.
    /// </summary>
    public void SetMemoryCard(CardMeta _cardMeta, int _value, GameboardController _gc, float rotateZ, int _depth)
    {
        try
        {
            _cardMeta.loadImageToSprite(frontImage, null);
            imageSprite[0] = spriteRenderer.sprite; // Backing sprite
            imageSprite[1] = frontImage.sprite;     // Face sprite     

            depth = _depth;

            value = _value;
            gc = _gc;
            defaultZRotation = rotateZ;
            spriteRenderer.sortingOrder = depth;
            // Rotate adds the tilt to the current rotation; RevealCard and RevertCard animate it
            // using defaultZRotation.
            transform.Rotate(new Vector3(0f, 0f, rotateZ));
        }
        catch (MissingReferenceException ex)
        {
            Debug.LogWarning(ex.Message);
        }
    }

    /// <summary>
    /// Gets the default Z position of the card.
    /// </summary>
    /// <value>The z depth.</value>
    public float ZDepth
    {
        // No code in this class assigns it, so it stays 0 until it is set through this property.
        get { return defaultZPosition; }
        set { defaultZPosition = value; }
    }
}
