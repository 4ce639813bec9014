/*
 * Shows a level-up reward sequence: it deals a fan of card sprites onto an arc, then turns a few
 * of them face up as reward cards and burns the rest. Start computes the arc positions, the
 * player's level rewards and the unlock flags, then launches SpreadCards. SpreadCards deals the
 * cards one by one and asks GetTotalCardsNeeded for the reward types. It picks random cards for
 * them and runs OpenCards then FlipCards on each pick. DestroyWindow later tears everything down
 * and gives control back to the RewardsPF window.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CardSpread : MonoBehaviour {

    public int totalCard = 10;
    /// <summary>
    /// Private, initialised to false and never assigned in this class, so every
    /// !spreadTowardsPlayer branch below is the one that runs.
    /// </summary>
    private bool spreadTowardsPlayer = false;
    private float startEulerAngles = 330;
    private float offsetEulerAngles;
    private float curEulerAngles;

    public GameObject card;
    public Transform startPoint;
    public GameObject backDrop;

    /// <summary>
    /// cards and cardPos are parallel lists: cardPos[i] is the resting arc position that cards[i]
    /// slides to in SpreadCards.
    /// </summary>
    List<GameObject> cards = new List<GameObject>();
    List<Vector3> cardPos = new List<Vector3>();

    public Sprite frontImage;
    /// <summary>
    /// Starts at 4 and grows by one per dealt card, so each later card draws above the earlier
    /// ones.
    /// </summary>
    int sortLayerOrder = 4;

    float minRadius;
    float curRadius;
    float offSet;
    float radius;
    Vector3 midPoint;
    Vector3 endPoint;

    float unitAngle;
    float startAngle;

    public bool canDestroy = false;

    GameObject congratText;
    GameObject otherCongratText;
    int playerLevel;
    int goldReward;
    int silverReward;

    bool unlockEvolve = false;
    bool unlockEnhance = false;
    bool unlockFuse = false;

    List<string> newCollections = new List<string>();
    /// <summary>
    /// Defaults to 2 and is replaced by GetTotalCardsNeeded when a season unlocks at this level;
    /// FlipCards passes it to season cards.
    /// </summary>
    int unlockedSeason = 2;

    bool doNotRefill = false;
    Camera mainCam;

    GameSound gameSound;

	// Use this for initialization
	void Start () {
        backDrop = Instantiate(Resources.Load<GameObject>("Prefabs/Backdrop"));
        gameSound = FindObjectOfType(typeof(GameSound)) as GameSound;
        //All game scenes
        if (Application.loadedLevelName == Values.scenes[Values.scn_battle]
            || Application.loadedLevelName == Values.scenes[Values.scn_match3]
            || Application.loadedLevelName == Values.scenes[Values.scn_memory])
        {
            // The camera is forced orthographic only in these three scenes, and DestroyWindow
            // switches it back in the same scenes.
            mainCam = FindObjectOfType(typeof(Camera)) as Camera;
            mainCam.orthographic = true;
        }

        endPoint = new Vector3(- (startPoint.position.x), startPoint.position.y, startPoint.position.z);
        midPoint = new Vector3(0, startPoint.position.y, startPoint.position.z);

        if (!spreadTowardsPlayer)
        {
            startEulerAngles = 30;
        }
        // Spreads the cards over a half circle; with totalCard 10 each step is 180 / 9 = 20
        // degrees, so startAngle runs 0, 20, ..., 180.
        unitAngle = 180f / (totalCard - 1);
        startAngle = 0f;
        // startPoint and midPoint share y and z, so radius is just the absolute x of startPoint.
        radius = Vector3.Distance(startPoint.position, midPoint);

		Debug.Log("RADIUS: " + radius);

        minRadius = radius/2;
        curRadius = radius;
        curEulerAngles = startEulerAngles;
        // (totalCard-1)/2 is integer division: with 10 cards it is 4, so offSet = (radius/2)/4 =
        // radius/8.
        offSet = (radius - minRadius)/((totalCard-1)/2);
        offsetEulerAngles = (360-startEulerAngles)/((totalCard - 1) / 2);

        if (!spreadTowardsPlayer) {
            // With startEulerAngles 30 and the same divisor 4 this gives -7.5, so the dealt tilts
            // run 30, 22.5, 15, 7.5, 0, -7.5, ..., -37.5 for ten cards.
            offsetEulerAngles = -(startEulerAngles)/((totalCard-1)/2);
        }

        for (int i = 0; i < totalCard; i++)
        {

            GameObject newCard = Instantiate(card) as GameObject;

            newCard.transform.position = startPoint.position;
            newCard.GetComponent<SpriteRenderer>().sortingLayerName = Util.sortingLayer9;
            newCard.transform.eulerAngles = new Vector3(0f, 0f, startEulerAngles);
            newCard.name = "Card " + i;
            /* Card position rounded to the circumference of the circle*/

            float angle = (90 - startAngle) * Mathf.Deg2Rad;

            float x = -(radius * Mathf.Sin(angle));

            float y = minRadius * Mathf.Cos(angle);
            if (!spreadTowardsPlayer) {
                y = -(y);
            }

            // x is absolute and centred on zero rather than offset from startPoint; only y and z
            // follow startPoint.
            Vector3 newPos = new Vector3(x, startPoint.position.y - y, startPoint.position.z);

            cards.Add(newCard);
            cardPos.Add(newPos);
            
            startAngle += unitAngle;

            if (curRadius > minRadius)
                curRadius -= offSet;

        }

        // Looks for an incentive entry keyed by exactly this level; the first match sets gold,
        // silver and the refill flag.
        playerLevel = ServerData.Instance.my_player.level;

        bool currLevel = false;
        foreach (KeyValuePair<int, LeveledUpIncentiveMeta> pair in Values.levelUpIncentives)
        {
            int key = pair.Key;
            if (playerLevel == key)
            {
                goldReward = pair.Value.levelUpGold;
                silverReward = pair.Value.levelUpSilver;
                doNotRefill = pair.Value.doNotRefill;
                currLevel = true;
                break;
            }
        }
        // Levels with no incentive entry fall back to Values.levelUpGoldReward gold, 100 silver,
        // and an energy and BP refill.
        if (!currLevel) {
            goldReward = Values.levelUpGoldReward;
            silverReward = 100;
            doNotRefill = false;
        }

        // Each unlock flag is true only when the level equals the unlock level exactly, so it
        // shows up on that single level-up.
        if (playerLevel == Values.levelUnlockEvolve)
        {
            unlockEvolve = true;
        }
        else
        {
            unlockEvolve = false;
        }

        if (playerLevel == Values.levelUnlockEnhance)
        {
            unlockEnhance = true;
        }
        else
        {
            unlockEnhance = false;
        }

        if (playerLevel == Values.levelUnlockFuse)
        {
            unlockFuse = true;
        }
        else
        {
            unlockFuse = false;
        }

        // Must run after playerLevel is set, because GetNewCollections matches collections by that
        // level.
        newCollections = GetNewCollections();

        foreach (string col in newCollections)
        {
            Debug.Log("NEW COLLECTIONS: " + col);
        }

        // The top bar's energy and BP refresh unless the matching incentive entry sets
        // doNotRefill.
        if (!doNotRefill) {
            TopBar_Canvas topBar = FindObjectOfType(typeof(TopBar_Canvas)) as TopBar_Canvas;
            if (topBar)
            {
                topBar.ChangeEnergy();
                topBar.ChangeBP();
            }
        }

        StartCoroutine(SpreadCards());
	}

    //Spreads out the cards one at a time towards the player
    private IEnumerator SpreadCards()
    {
        for (int i = 0; i < totalCard; i++)
        {
            // The sorting order and tilt are set before the card moves, so the tilt is already in
            // place while it slides to its arc slot.
            cards[i].GetComponent<Renderer>().sortingOrder = sortLayerOrder;
            sortLayerOrder++;

            float offsetAngle = 0f;

            cards[i].transform.eulerAngles = new Vector3(0, 0, curEulerAngles + offsetAngle);

            //Card moving up animation
            while (cards[i].transform.position != cardPos[i])
            {
                // Moves at 20 units per second; MoveTowards lands exactly on the target, so the
                // exact inequality test ends the loop.
                cards[i].transform.position = Vector3.MoveTowards(cards[i].transform.position, cardPos[i], 20f * Time.deltaTime);

                yield return null;
            }

            if (gameSound != null)
            {
                gameSound.PlayPlaceCardSound();
            }

            // Advances the tilt by offsetEulerAngles (-7.5 with ten cards), so the next card comes
            // out one step more clockwise.
            curEulerAngles += offsetEulerAngles;


            // Stacks every card not yet dealt onto the one just placed, so the next card starts
            // its slide from its neighbour's position and tilt.
            if (i <= totalCard - 2)
            {
                for (int j = i + 1; j < totalCard; j++)
                {
                    cards[j].transform.position = cards[i].transform.position;
                    cards[j].transform.eulerAngles = cards[i].transform.eulerAngles;
                }
            }
        }

        // Reward types are filled in a fixed order: evolve (2), enhance (3), collections (1),
        // season (4), gold (0).
        List<int> levelUpCards = GetTotalCardsNeeded();
        
        int totalCards = 3;

        // The initial 3 is always overwritten; the number of opened cards equals the number of
        // reward types.
        totalCards = levelUpCards.Count;

        foreach (int card in levelUpCards) {
            Debug.Log("CARD: " + card);
        }

        //CARD TYPES: 0 - Leveled up, 1 - Collections, 2 - Evolve, 3 - Enhance, 4 - Season

        List<int> cardIndexes = new List<int>();
        List<Vector3> cardNewPos = new List<Vector3>();

        float newScale = GetCardScale(totalCards);

        cardIndexes = GetRandomCards(totalCards);
        // Element i of cardIndexes, cardNewPos and levelUpCards together describe one opened card:
        // which dealt card, where it goes and what reward it shows.
        cardNewPos = GetCardNewPositions(totalCards);
        
        for (int i = 0; i < totalCards; i++) {
            // All picked cards open at the same time, each in its own coroutine.
            StartCoroutine(OpenCards(cardIndexes[i], cardNewPos[i], newScale, levelUpCards[i]));
        }

        yield return new WaitForSeconds(0.8f);

        // Every dealt card not among the picks burns; the 0.8 s wait above falls inside OpenCards'
        // 0.5 s delay plus travel time.
        for (int i = 0; i < cards.Count; i++) { 
            bool found = false;
            for (int j = 0; j < cardIndexes.Count; j++) {
                if (i == cardIndexes[j]) {
                    found = true;
                    break;
                }
            }
            if (!found) {
                StartCoroutine(cards[i].GetComponent<LevelUpCard>().Burn());
            }
        }

        congratText = Instantiate(Resources.Load<GameObject>("Prefabs/CongratsText"));
        congratText.GetComponent<TextMesh>().text = "level  " + ServerData.Instance.my_player.level + "\nrewards";

        otherCongratText = Instantiate(Resources.Load<GameObject>("Prefabs/CongratsText"));
        otherCongratText.GetComponent<TextMesh>().text = "Level Up!";

        // Mirrors the second text's starting y about zero and lowers it one more unit, placing it
        // opposite the first text.
        otherCongratText.transform.position = new Vector3(otherCongratText.transform.position.x, -otherCongratText.transform.position.y - 1f, otherCongratText.transform.position.z);

        yield return new WaitForSeconds(3f);

        RewardsPF rewardWindow = FindObjectOfType(typeof(RewardsPF)) as RewardsPF;
        if (rewardWindow)
        {
            // After the 3 s pause the reward window's speed-up button and its children move to
            // sortingLayer9 above the cards, at orders 199 and 200, and become clickable.
            rewardWindow.speedUpButton.transform.GetComponent<Renderer>().sortingLayerName = Util.sortingLayer9;
            rewardWindow.speedUpButton.transform.GetComponent<Renderer>().sortingOrder = 199;
            rewardWindow.speedUpButton.GetComponent<BoxCollider2D>().enabled = true;

            foreach (Transform child in rewardWindow.speedUpButton.transform) {
                child.GetComponent<Renderer>().sortingLayerName = Util.sortingLayer9;
                child.GetComponent<Renderer>().sortingOrder = 200;
            }
        }

        // Set only at the very end of the sequence, after all texts and the button are in place.
        canDestroy = true;

    }

    //Cards will be redistributed evenly in the middle window
    private IEnumerator OpenCards(int cardIndex, Vector3 newPos, float scaleFactor, int type = 0) {
        yield return new WaitForSeconds(0.5f);

        Debug.Log(cards[cardIndex].name);

        float zAngle = 0f;


        // Chooses whichever of 0 or 360 lies closer to the card's current tilt, since MoveTowards
        // on euler values moves linearly. With ten cards, cards 0 to 4 read 30 to 0 degrees and go
        // to 0. Cards 5 to 9 read 352.5 to 322.5 degrees and go to 360.
        if (cardIndex < totalCard / 2)
        {
            if (spreadTowardsPlayer)
            {
                zAngle = 360f;
            }
            else
            {
                zAngle = 0f;
            }
        }
        else
        {
            if (spreadTowardsPlayer)
            {
                zAngle = 0f;
            }
            else {
                zAngle = 360f;
            }
        }

        cards[cardIndex].GetComponent<SpriteRenderer>().sortingOrder = 100;
        // Only x ends the loop, so rotation (30 degrees per second) and scale (5 per second) may
        // still be short of their targets; the two lines after the loop snap them.
        while (cards[cardIndex].transform.position.x != newPos.x)
        {
            cards[cardIndex].transform.position = Vector3.MoveTowards(cards[cardIndex].transform.position, newPos, 15f * Time.deltaTime);
            cards[cardIndex].transform.eulerAngles = Vector3.MoveTowards(cards[cardIndex].transform.eulerAngles, new Vector3(0, 0, zAngle), 30 * Time.deltaTime);
            cards[cardIndex].transform.localScale = Vector3.MoveTowards(cards[cardIndex].transform.localScale, new Vector3(scaleFactor, scaleFactor, scaleFactor), 5 * Time.deltaTime);
            yield return null;
        }
        cards[cardIndex].transform.eulerAngles = new Vector3(0, 0, zAngle);
        cards[cardIndex].transform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);

        StartCoroutine(FlipCards(cardIndex, type));
    }
    
    private IEnumerator FlipCards(int cardIndex, int type)
    {

        SpriteRenderer renderer = cards[cardIndex].GetComponent<SpriteRenderer>();

        // Turns the card about y at 200 degrees per second; MoveTowards reaches exactly 180, which
        // ends the loop.
        while (cards[cardIndex].transform.eulerAngles.y < 180)
        {
            cards[cardIndex].transform.eulerAngles = Vector3.MoveTowards(cards[cardIndex].transform.eulerAngles, new Vector3(0, 180f, cards[cardIndex].transform.eulerAngles.z), 200 * Time.deltaTime);
            // Past 90 degrees the card is edge-on, so the face is set up there. Init is called on
            // each frame while the sprite is still named backcard. Season cards get unlockedSeason
            // and the other types get 2.
            if (cards[cardIndex].transform.eulerAngles.y > 90f && renderer.sprite.name == "backcard")
            {

                if (type != 4) {
                    cards[cardIndex].GetComponent<LevelUpCard>().Init(type, goldReward, newCollections, 2);
                }
                else {
                    cards[cardIndex].GetComponent<LevelUpCard>().Init(type, goldReward, newCollections, unlockedSeason);
                }
            }
            yield return null;
        }

        // Only the leveled-up card (type 0) animates its bars; every opened card then gets the
        // background fire.
        if (type == 0)
        {
            StartCoroutine(cards[cardIndex].GetComponent<LevelUpCard>().AnimateBars());
        }

        ActivateFireInBackground(cardIndex);

    }

    private void ActivateFireInBackground(int cardIndex) {

        cards[cardIndex].GetComponent<LevelUpCard>().BurnInBackground();

    }


    /// <summary>
    /// Alternates forever while the renderer exists: it lerps toward a pink tint until green drops
    /// to 0.6 or below, then back toward white until green reaches 0.9.
    /// </summary>
    IEnumerator ColorPulsating(int cardIndex)
    {
        SpriteRenderer renderer = cards[cardIndex].GetComponent<SpriteRenderer>();

        while (renderer != null) {

            while (renderer.color.g > 0.6f)
            {
                renderer.color = Color.Lerp(renderer.color, new Color(1f, 0.5f, 1f, 1f), 5 * Time.deltaTime);
                yield return null;
            }

            while (renderer.color.g < 0.9f)
            {
                renderer.color = Color.Lerp(renderer.color, new Color(1f, 1f, 1f), 5 * Time.deltaTime);
                yield return null;
            }
        }
    }

    private List<Vector3> GetCardNewPositions(int totalCards)
    {
        List<Vector3> newCardPos = new List<Vector3>();

        float pos1 = 3.2f;

        switch (totalCards)
        {
            case 1:
                newCardPos.Add(new Vector3(0, 0f, 0f));
                break;
            case 2:
                newCardPos.Add(new Vector3(4f, 0f, 0f));
                newCardPos.Add(new Vector3(-4f, 0f, 0f));
                break;
            case 3:
                newCardPos.Add(new Vector3(-8.21f, 0f, 0f));
                newCardPos.Add(new Vector3(0, 0f, 0f));
                newCardPos.Add(new Vector3(8.21f, 0f, 0f));
                break;
            // Four or more reward types share the four-slot layout, and the default case also
            // gives four positions.
            case 4:
            default:
                newCardPos.Add(new Vector3(-9.5f, 0f, 0));
                newCardPos.Add(new Vector3(-pos1, 0f, 0f));
                newCardPos.Add(new Vector3(pos1, 0f, 0f));
                newCardPos.Add(new Vector3(9.5f, 0f, 0));
                break;
        }
        return newCardPos;

    }

    private float GetCardScale(int totalCards) {
        // Fewer than four cards are drawn at scale 2; four or more shrink to 1.5 to fit the wider
        // layout.
        if (totalCards < 4)
        {
            return 2f;
        }
        else
        {
            return 1.5f;
        }
    }

    private List<int> GetRandomCards(int totalCards)
    {
        List<int> cardIndexes = new List<int>();

        List<int> pool = new List<int>();

        for (int i = 0; i < cards.Count; i++) {
            pool.Add(i);
        }

        for (int i = 0; i < totalCards; i++)
        {
            int index = 0;
            bool found = true;
            while (found)
            {
                found = false;
                // The pool is only used for its count, and each pick is a position below the
                // shrinking count, redrawn while it repeats an earlier pick. With ten cards and
                // three picks, the first is in 0..9, the second in 0..8 and the third in 0..7, all
                // distinct.
                index = Random.Range(0, pool.Count);
                foreach (int currCard in cardIndexes)
                {
                    if (index == currCard)
                    {
                        found = true;
                        break;
                    }
                }
            }

            // Shrinks the pool by one, so the next pick's range is one smaller; the value added
            // below is the position itself, not the pool entry.
            pool.RemoveAt(index);

            Debug.Log("POOL COUNT: " + pool.Count);

            cardIndexes.Add(index);
        }
        return cardIndexes;
    }

    private List<string> GetNewCollections()
    {
        List<string> newCols = new List<string>();

        CollectionMetaList newCollections = ServerData.Instance.all_collections;
        foreach (CollectionsMeta collection in newCollections.cardCollections)
        {
            // Only collections that unlock at exactly this level count as new.
            if (playerLevel == collection.unlockLevel)
            {
                newCols.Add(collection.name);
            }
        }

        return newCols;
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    public void DestroyWindow()
    {

        if (Application.loadedLevelName == Values.scenes[Values.scn_battle]
            || Application.loadedLevelName == Values.scenes[Values.scn_match3]
            || Application.loadedLevelName == Values.scenes[Values.scn_memory])
        {
            if (mainCam)
            {
                mainCam.orthographic = false;
            }
        }
        // Cards that are already gone are skipped; the rest clean themselves up through
        // LevelUpCard.DestroyCard.
        foreach (GameObject i in cards) {
            if (i) {
                i.GetComponent<LevelUpCard>().DestroyCard();
            }
        }

        Destroy(backDrop);
        Destroy(congratText);
        Destroy(otherCongratText);
        // Re-enables the reward window's buttons and colliders and resets the speed-up label to
        // "Skip". It then drops the window back to sortingLayer5, order 0, and shows the gold and
        // silver counters again.
        RewardsPF rewardWindow = FindObjectOfType(typeof(RewardsPF)) as RewardsPF;
        rewardWindow.EnableDisableButtons(true);
        rewardWindow.bMessageButton.GetComponent<BoxCollider2D>().enabled = true;
        rewardWindow.replayBtn.GetComponent<BoxCollider>().enabled = true;
        rewardWindow.twitterButton.GetComponent<BoxCollider2D>().enabled = true;
        rewardWindow.facebookButton.GetComponent<BoxCollider2D>().enabled = true;
        rewardWindow.speedUpButton.GetComponentInChildren<TextMesh>().text = "Skip";
        rewardWindow.speedUpButton.GetComponent<BoxCollider2D>().enabled = true;
        rewardWindow.GetComponent<SpriteRenderer>().sortingLayerName = Util.sortingLayer5;
        rewardWindow.GetComponent<SpriteRenderer>().sortingOrder = 0;

        // The memory scene also gets its own fixed scale for the reward window.
        if (Application.loadedLevelName == Values.scenes[Values.scn_memory]) {
            rewardWindow.transform.localScale = new Vector3(1.69f, 1.69f, 1.48f);
        }

        rewardWindow.windowGold.gameObject.SetActive(true);
        rewardWindow.windowSilver.gameObject.SetActive(true);


        Destroy(gameObject);

    }

    //Reward card types -
    //0 - Leveled up card
    //1 - Collections
    //2 - Evolve
    //3 - Enhance
    //4 - Season

    //returns List of ints to represent rewards
    private List<int> GetTotalCardsNeeded() {

        List<int> cardsNeeded = new List<int>();

        if (unlockEvolve) {
            cardsNeeded.Add(2);
        }

        if (unlockEnhance) {
            cardsNeeded.Add(3);
        }

        if (newCollections.Count > 0)
        {
            cardsNeeded.Add(1);
        }

        // Checks seasons from 2 up to the season count minus eventSeasonCountOffset, inclusive;
        // the first whose unlock level equals the player's level records its number and adds one
        // season card.
        for (int i = 2; i <= ServerData.Instance.seasonsDict.Count - ServerData.Instance.eventSeasonCountOffset; i++)
        {
            int currentLevel = Util.getSeasonLevelUnlockValue(i);
            if (playerLevel == currentLevel)
            {
                unlockedSeason = i;
                cardsNeeded.Add(4);
                break;
            }
        }

        // The leveled-up card comes last and appears only when this level grants gold; for
        // example, an evolve level with gold yields [2, 0], two cards at x = 4 and x = -4 at scale
        // 2.
        if (goldReward > 0) {
            cardsNeeded.Add(0);
        }
        return cardsNeeded;
    }
    
}
