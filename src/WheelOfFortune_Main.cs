/*
 * Runs a card-prize wheel. In Start it picks the cost table and may begin a tutorial. Update then
 * waits for server startup data, requests wheel data, and calls AssignLevel once the player's
 * wheelDataLoaded flag appears. AssignLevel fills a round's card list, and BuildCards lays the
 * cards around the wheel and starts LoadImages, which enables the buttons once every image has
 * loaded. OnButtonPressSpin charges gold and starts a state machine in FixedUpdate that speeds up,
 * searches, slows down, shows the reward and sets "try again". The next press spins the wheel back
 * to zero and clears startScene, so Update reloads the data.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;




public class WheelOfFortune_Main : MonoBehaviour {

    ServerData srvr;
    public GameObject wheelObject;
    public GameObject topbarBlocker;
    Transform wheelTransform;
    SpriteRenderer wheelSprite;
    /// <summary>
    /// The active round's list. It is the same List object as one of the wof rounds, so the swap in
    /// BuildCards and the placeholder replacement in AssignLevel change the wheel data itself.
    /// </summary>
    List<string> currentList = new List<string>();
    /// <summary>
    /// Filled only by SortFinalSet.
    /// </summary>
    List<string> finalSet = new List<string>();
    /// <summary>
    /// Card transforms in wheel order, rebuilt on each BuildCards call. HoldCardPosition reads it
    /// every spinning step.
    /// </summary>
    List<Transform> cards = new List<Transform>();
    List<int> costs = new List<int>();
    public Text goldText;
    public Text spinButtonText;
    bool isTryAgain;
    int maxCards;
    int level;
    int spinState;

    /// <summary>
    /// Degrees per card slot, from integer division: 360 / 8 cards = 45, and 360 / 7 = 51, which
    /// leaves 3 degrees unassigned.
    /// </summary>
    int angleRange;
    float angleSlice;
    /// <summary>
    /// Index of the winning slot in currentList. AssignLevel, TutWin or the random pick in
    /// BuildCards sets it, and the s_findPoint window uses it.
    /// </summary>
    int positionId = 1;
    /// <summary>
    /// Degrees added to currentSpinAngle per FixedUpdate while spinning. It acts as the wheel's
    /// angular speed, not as a starting angle.
    /// </summary>
    float startAngle = 1;
    int optimalSpeed = 10;
    float angleOffset = 300f;

    public GameObject needleObject;
    Transform needleTransform;
    /// <summary>
    /// Used as the needle's angular speed. NeedleUp and NeedleDown move it between -needleDown and
    /// needleDown, and each step rotates the needle by this value times the step time.
    /// </summary>
    float currentNeedlePoint;
    float time;

    public Button useGoldButton;
    public Button spinButton;

    bool isSpinning;
    bool cardWon;
    float currentSpinAngle;
    bool startScene;
    string[] spinTexts = { "SPIN", "TRY AGAIN" };
    float needleEndPoint = 35f;
    float needleStartPoint = 90f;
    /// <summary>
    /// State indices for spinState, stepped in order 0 to 4 by spinState++. Index 5 is entered only
    /// directly from the try-again press.
    /// </summary>
    int s_mainSpin = 0;
    int s_findPoint = 1;
    int s_slowSpin = 2;
    int s_dropNeedle = 3;
    int s_endState = 4;
    int s_resetWheel = 5;

    WheelOfFortuneMeta wof;

    public int cardRarity;
    string winningCard;

    public GameObject rewardWindow;
    int numCards;
    bool startNewSet;
    public TopBar_Canvas topBarCanvas;
    public float needleDown;
    public float needleSpeed;
    bool moveNeedleDown = false;

    //VARS FOR CARD DETAIL
    public Image playingCard;
    public Button playingCardButton;
    GameSound sounds;

    //TUTORALIS VVARS
    public OpenCardDetail openCardDetail;
    public GenericMsgScr[] tutorials;
    public GameObject[] tutorialArrows;
    int tutorialState = 0;
    bool isTutorial;
    public GameObject loading;
    bool cardsReady;
    bool lockSpin;
    public Button addButton;
    public Button subButton;
    int goldSpending;
    public AudioClip spinWheelClip;
    public AudioClip resetWheelClip;

    void Start()
    {
        // Common costs are the default, and Update swaps in the legendary table when the card's
        // rarity is 40 or more. The table needs at least three entries, because level runs from 0
        // to 2.
        costs = Values.commonSpinCosts;
        srvr = ServerData.Instance;
        // GetComponentInChildren checks the object itself first, so this yields needleObject's own
        // transform. Its z angle becomes the angle that Reset restores.
        needleTransform = needleObject.GetComponentInChildren<Transform>();
        needleStartPoint = needleTransform.eulerAngles.z;
        
        wheelTransform = wheelObject.transform;
        spinButtonText.text = spinTexts[0];
        numCards = 0;

        if (GameObject.Find("musicObj") != null)
        {
            GameObject.Find("musicObj").GetComponent<GameMusic>().StartMusic(Values.musicNames.newMusic);
            
        }
        if (GameObject.Find("soundObj") != null)
        {
            sounds = GameObject.Find("soundObj").GetComponent<GameSound>();
        }

        // The tutorial runs only for a player who has not finished it, whose selected card exists
        // in cardsMetaList and has rarity 30 or less.
        if (!srvr.my_player.spinnerTutDone && srvr.my_player.wheelCardSelectedId != null && srvr.cardsMetaList.ContainsKey(srvr.my_player.wheelCardSelectedId) && srvr.cardsMetaList[srvr.my_player.wheelCardSelectedId].rarity <= 30)
            TutorialStates();

    }


    void Update()
    {
        // startScene makes this block run once per load. Clearing it after the reset spin makes
        // the wheel request fresh data.
        if (srvr.allStartupDataLoaded && startScene == false)
        {
            startScene = true;
            // With no selected card, a fixed id is assigned and cardRarity keeps its inspector
            // value, so that value is what gets sent to the server.
            if (srvr.my_player.wheelCardSelectedId == null)
            { 
                srvr.my_player.wheelCardSelectedId = "BRnfsSAS18";
            }
            else
            {
                cardRarity = (int)srvr.cardsMetaList[srvr.my_player.wheelCardSelectedId].rarity;

                if (cardRarity >= 40)
                    costs = Values.legendarySpinCosts;
            }

            StartCoroutine(LoadWheelOfFortuneData());
            if (srvr.my_player.spinnerTutDone == false && topbarBlocker != null)
                topbarBlocker.SetActive(true);
        }

        // The server raises this flag. Clearing it at once means each delivery of wheel data
        // rebuilds the cards only once, at the current level.
        if (srvr.my_player.wheelDataLoaded)
        {

            srvr.my_player.wheelDataLoaded = false;
            wof = srvr.my_player.wheelGameData;
            srvr.cardsMetaList[srvr.my_player.wheelCardSelectedId].loadImageToSprite(null, playingCard);

            numCards = 0;
            AssignLevel(level);


        }

        // After a win, lockSpin keeps the spin button disabled for as long as a reward window
        // clone exists in the scene.
        if (lockSpin)
        {
            if (GameObject.Find("rewardWindow(Clone)"))
            {
                spinButton.interactable = false;
            }
            else
            {
                spinButton.interactable = true;
                lockSpin = false;
            }
        }
    }

    void FixedUpdate()
    {
        // The needle moves only while isSpinning is true. MoveNeedle checks that itself.
        MoveNeedle();
        if (isSpinning)
        {
            if (spinState == s_mainSpin)
            {
                HoldCardPosition();
                // Doubling from 1 gives 2, 4, 8 and then 16, which passes optimalSpeed 10. The
                // speed is clamped to 10 and the state moves to s_findPoint after four steps.
                if (startAngle < optimalSpeed)
                {

                    startAngle += startAngle;
                    if (startAngle > optimalSpeed)
                    {
                        spinState++;
                        startAngle = optimalSpeed;
                    }
                }
            }
            else if (spinState == s_findPoint)
            {
                HoldCardPosition();
                // The window covers the winning slot shifted by angleOffset and wrapped once. With
                // 8 cards, positionId 2 and offset 300, maxPoint is 390 - 360 = 30 and minPoint is
                // 435 - 360 = 75, so slowing begins when the angle is in (30, 75].
                float maxPoint = angleReseter((angleRange * positionId) + angleOffset);
                float minPoint = angleReseter((angleRange * positionId) + angleRange + angleOffset);
                float slow = angleSlice;
                // When half a slot is under 60 degrees, the fallback trigger is fixed at 350
                // degrees. Any angle above it, or below zero, also starts the slowdown.
                if (slow < 60)
                    slow = 10;
                float slowRadian = 360 - slow;

                if ((currentSpinAngle > maxPoint && currentSpinAngle <= minPoint )  || (currentSpinAngle > slowRadian || currentSpinAngle<0))
                {
                    spinState++;
                }

            }
            else if (spinState == s_slowSpin)
            {

                HoldCardPosition();
                if (startAngle > 0)
                {
                    // Losing 0.1 per step from 10 takes about 100 steps and turns the wheel
                    // roughly 500 more degrees before it stops.
                    startAngle -= 0.1f;
                }
                else
                {
                    spinState++;
                    // Sets currentNeedlePoint to the saved start angle once the wheel has stopped.
                    currentNeedlePoint = needleStartPoint;
                }
            }
            else if (spinState == s_dropNeedle)
            {

                spinState++;
                loading.SetActive(false);
            }
            else if (spinState == s_endState)
            {
                if (sounds)
                    sounds.Loop(false);

                // Shows the reward for winningCard. That card was fixed in BuildCards before the
                // spin, not read from where the wheel stopped.
                rewardWindow = (GameObject)Instantiate(Resources.Load("Prefabs/Reward/rewardWindow"));

                rewardWindow.GetComponent<RewardsPF>().init(0, 0, 0, false, winningCard);

                //GA // spinner screen //GOLD SPENT
                Dictionary<string, object> evt_props = new Dictionary<string, object>();
                evt_props.Add("goldSpent", costs[level]);
                evt_props.Add("winningCard", winningCard);
                Util.LogEvents(Values.al_purGoldSpinner, evt_props);
                // Stops the spin, turns the button into "TRY AGAIN", and sets isTryAgain so the
                // next press starts the reset spin instead of charging gold.
                spinState = 0;
                isSpinning = false;
                spinButtonText.text = spinTexts[1];

                lockSpin = true;
                isTryAgain = true;
            }
            else if (spinState == s_resetWheel)
            {

                HoldCardPosition();
                // During the reset spin startAngle stays at 1, so the wheel turns one degree per
                // step until its z angle truncates to 0. Reset then sets isSpinning to false, and
                // clearing startScene makes Update reload the wheel data.
                if ((int)wheelTransform.transform.eulerAngles.z == 0)
                {

                    Reset();
                    startNewSet = true;
                    startScene = false;
                    spinState++;
                    if (sounds)
                        sounds.Loop(false);
                }


            }


            // Wraps the angle only above 360, so it stays within 0 to 360 plus one step.
            currentSpinAngle += startAngle;
            if (currentSpinAngle > 360)
            {
                currentSpinAngle -= 360;
            }

            //spins the wheel by x number
            wheelTransform.transform.eulerAngles = new Vector3(0, 0, currentSpinAngle);
        }

    }

    void TutorialStates()
    {
        // Each popup's button calls NextTutorialState. OnButtonAddGold advances state 2 to 3, and
        // the spin press advances state 3 to 4.
        switch ( tutorialState)
        {
            case 0:
                addButton.interactable = false;
                spinButton.interactable = false;
                isTutorial = true;
                tutorials[ 0 ].init( "spin the wheel for a chance to win your desired card" , "OK" , NextTutorialState );
                BackButton bb = FindObjectOfType( typeof( BackButton ) ) as BackButton;
                bb.GetComponent<Button>().interactable = false;
                topbarBlocker.SetActive(true);
                break;
            case 1:
                // Grants 200 gold. The tutorial spin later takes exactly 200 back instead of the
                // level cost.
                srvr.my_player.gold += 200;
                ServerData.Instance.my_player.spinnerTutDone = true;
                ServerData.Instance.my_player.savePlayer();
                topBarCanvas.ChangeGold();
                tutorials[ 0 ].init( "we will give you another 200 gold to play with!" , "THANKS" , NextTutorialState );
                break;
            case 2:
                tutorials[ 0 ].close();
                tutorials[ 1 ].init( "for a better chance to win, add more gold" , null );
                // The add button is enabled only if LoadImages has finished. Otherwise LoadImages
                // enables it itself, because by then tutorialState is at least 2.
                if ( cardsReady )
                    addButton.interactable = true;
                tutorialArrows[ 0 ].SetActive( true );
                break;
            case 3:
                tutorials[ 1 ].close();
                tutorials[ 2 ].init( "when you are ready, press \"spin\"" , null );
                addButton.interactable = false;
                tutorialArrows[ 0 ].SetActive( false );
                tutorialArrows[ 1 ].SetActive( true );
                break;
            case 4:
                tutorialArrows[ 1 ].SetActive( false );
                tutorials[ 2 ].close();
                isTutorial = false;
                BackButton bc = FindObjectOfType( typeof( BackButton ) ) as BackButton;
                bc.GetComponent<Button>().interactable = true;
                topbarBlocker.SetActive( false );
                break;
        }
    }

    void NextTutorialState ()
    {
        tutorialState++;
        TutorialStates();
    }

    IEnumerator LoadWheelOfFortuneData ()
    {
        
        // Only starts the request. The result arrives later through the wheelDataLoaded flag that
        // Update polls.
        srvr.LoadWheelOfFortuneData( cardRarity );
        yield return 0;
    }

    void MoveNeedle()
    {
        if (isSpinning)
        {
            if (moveNeedleDown)
            {
                NeedleDown();
            }
            else 
            {
                NeedleUp();
            }
        }

    }

    void NeedleUp()
    {
       
        currentNeedlePoint = currentNeedlePoint - needleSpeed;
        // The needle's speed falls by needleSpeed each step. When it reaches -needleDown, the
        // direction flips, so the needle swings back and forth while the wheel spins.
        if (currentNeedlePoint <= -needleDown) 
        {
            moveNeedleDown = true;
        }
        else
        {
            // Rotate is relative, so currentNeedlePoint works as a rate. In FixedUpdate,
            // Time.deltaTime gives the fixed step length.
            needleTransform.Rotate(new Vector3(0, 0, currentNeedlePoint*-Time.deltaTime));
        }
    }

    void NeedleDown()
    {
        currentNeedlePoint = currentNeedlePoint + needleSpeed;

        if (currentNeedlePoint >= needleDown)
        { 
            moveNeedleDown = false;
        }
        else
        {
            needleTransform.Rotate(new Vector3(0, 0, currentNeedlePoint * -Time.deltaTime));
        }
    }
    /// <summary>
    /// Sets each card's world rotation to identity, so the card sprites stay upright while their
    /// parent wheel rotates.
    /// </summary>
    void HoldCardPosition()
    {
        foreach (Transform c in cards)
        {
            if (c != null)
            {
                c.rotation = Quaternion.identity;
            }

        }

    }

    /// <summary>
    /// Removes only one wrap. Inputs from -360 to 720 end up in 0 to 360, and larger ones stay
    /// above 360.
    /// </summary>
    float angleReseter(float value)
    {
        if (value > 360)
        {
            return value - 360;
        }
        else if (value < 0)
        {
            return value + 360;
        }
        else
        {
            
            return value;
        }

    }

    /// <summary>
    /// Puts the selected card at the winning slot so the tutorial spin wins it. If the card appears
    /// more than once, the last match is used.
    /// </summary>
    void TutWin(List<string> cards)
    {
        for (int i=0; i<cards.Count;i++)
        {
            if (cards[i] == srvr.my_player.wheelCardSelectedId)
                positionId = i;
        }
      
    }

    void AssignLevel(int val)
    {

        // "player" placeholders are replaced with the selected card id here. Later calls on the
        // same lists therefore find ids rather than placeholders.
        maxCards = wof.maxCards;

        if (val == 0)
        {
            for (int e = 0; e < wof.firstRound.Count; e++)
            {
                if (wof.firstRound[e] == "player")
                {
                    wof.firstRound[e] = srvr.my_player.wheelCardSelectedId;
                }
                // Only round 0 takes its winning slot from the server's positionId, and BuildCards
                // replaces it outside the tutorial.
                if (wof.firstRound[e] == wof.positionId)
                {
                    positionId = e;
                }
            }
            if (isTutorial)
                TutWin(wof.firstRound);
            currentList = wof.firstRound;
            numCards = wof.firstRound.Count;
            angleRange = 360 / maxCards;
            angleOffset = 300;
            // Round 0 uses float division, so 45 gives 22.5. Rounds 1 and 2 divide integers, so 45
            // gives 22.
            angleSlice = angleRange / 2f;

            // goldSpending is the value sent with SaveWheelOfFortuneData when the player spins.
            goldSpending = costs[val];
            goldText.text = costs[val].ToString();


            BuildCards();
        }
        if (val == 1)
        {
            for (int e = 0; e < wof.secondRound.Count; e++)
            {
                if (wof.secondRound[e] == "player")
                {
                    wof.secondRound[e] = srvr.my_player.wheelCardSelectedId;
                }
            }
            if (isTutorial)
                TutWin(wof.secondRound);
            currentList = wof.secondRound;
            numCards = wof.secondRound.Count;
            angleRange = 360 / maxCards;
            angleOffset = 300;
            angleSlice = angleRange / 2;
            goldSpending = costs[val];
            goldText.text = costs[val].ToString();
            BuildCards();
        }
        if (val == 2)
        {
            for (int e = 0; e < wof.thirdRound.Count; e++)
            {
                if (wof.thirdRound[e] == "player")
                {
                    wof.thirdRound[e] = srvr.my_player.wheelCardSelectedId;
                }
            }
            currentList = wof.thirdRound;
            numCards = wof.thirdRound.Count;
            angleRange = 360 / maxCards;
            angleOffset = 300;
            angleSlice = angleRange / 2;
            goldSpending = costs[val];
            goldText.text = costs[val].ToString();
            BuildCards();
        }

        SortFinalSet();
        loading.SetActive(false);

    }
    /// <summary>
    /// Collects the round 0 cards of rarity 10 and the round 2 cards of rarity 13 and then 20,
    /// skipping the selected card and placeholders. Every id must exist in cardsMetaList, or the
    /// lookup throws.
    /// </summary>
    void SortFinalSet()
    {
        finalSet.Clear();
        foreach (string c in wof.firstRound)
        {
            if (c != srvr.my_player.wheelCardSelectedId && c != "player" && srvr.cardsMetaList[c].rarity == 10)
            {
                finalSet.Add(c);
            }
        }
        foreach (string c in wof.thirdRound)
        {
            if (c != srvr.my_player.wheelCardSelectedId && c != "player" && srvr.cardsMetaList[c].rarity == 13)
            {
                finalSet.Add(c);
            }
        }
        foreach (string c in wof.thirdRound)
        {
            if (c != srvr.my_player.wheelCardSelectedId && c != "player" && srvr.cardsMetaList[c].rarity == 20)
            {
                finalSet.Add(c);
            }
        }
    }

    void BuildCards()
    {

        // Random.Range with ints excludes maxCards, so the pick is 0 to maxCards-1. The swap moves
        // the card at slot 0 to that random slot, and that card becomes winningCard.
        if (!isTutorial) {
            positionId = Random.Range(0, maxCards);
            string ss = currentList[positionId];
            currentList[positionId] = currentList[0];
            currentList[0] = ss;
        }


        // LoadImages polls this counter and waits until it reaches maxCards.
        Values.totalImageLoaded = 0;
        cards.Clear();
        cardsReady = false;

        bool spawnCards = true;
        // If the wheel already has exactly maxCards children, they are reused in child order
        // instead of creating new objects.
        if (wheelObject.transform.childCount == maxCards)
        {
            spawnCards = false;
        }

        for (int i = 0; i < maxCards; i++)
        {
            float radius = 4.5f;
            GameObject cardObject = null;
            SpriteRenderer cardSprite = null;
            //create card object
            if (spawnCards)
            {
                cardObject = new GameObject();
                cardObject.name = "Card_" + i;
                cardSprite = cardObject.AddComponent<SpriteRenderer>();
                cardObject.transform.SetParent(wheelObject.transform);
                cardObject.tag = "Card";
            }
            else
            {
                cardObject = wheelObject.transform.GetChild(i).gameObject;
                cardSprite = cardObject.GetComponent<SpriteRenderer>();
            }

            string card = currentList[i];
            CardMeta card_meta = new CardMeta();
            if (card == "player")
            {
                card_meta = srvr.cardsMetaList[srvr.my_player.wheelCardSelectedId];
            }
            else
            {
                card_meta = srvr.cardsMetaList[card];
            }
              
            card_meta.loadImageToSprite(cardSprite, null );
           if (isTutorial)
            {
                winningCard = srvr.my_player.wheelCardSelectedId;
            }
            else
            {
                winningCard = currentList[positionId];
            }
           

            cardSprite.sortingLayerName = "Foreground";


            // Slot i sits at i * 360 / maxCards degrees, shifted by 90 degrees. With the x sign
            // flipped, card 0 is at the top (0, 4.5), and with 8 cards card 1 is at about (3.18,
            // 3.18), so the cards go clockwise.
            float angle = i * Mathf.PI * 2 / maxCards;
            angle += Mathf.PI / 2;
            Vector2 pos = new Vector2(-Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);

            cardObject.transform.localPosition = pos;
            cardObject.transform.localScale = new Vector3(.4f, .4f, 1);
            cards.Add(cardObject.transform);

            // Cards stay invisible until LoadImages sees every image loaded and makes them all
            // white at once.
            cardSprite.color = Color.clear;
        }

        loading.SetActive(true);
        StartCoroutine(LoadImages());
    }

    IEnumerator LoadImages( )
    {

       loading.SetActive(true);

        while (Values.totalImageLoaded < maxCards)
        {
            yield return null;
        }

        for (int i = 0; i < cards.Count; i++)
        {
            cards[i].GetComponent<SpriteRenderer>().color = Color.white;
        }

        loading.SetActive(false);
        // All buttons are disabled first and then re-enabled by level. Add is allowed below level
        // 2, subtract above level 0, and "use gold" below level 2. During the tutorial, add and
        // spin wait for tutorial states 2 and 3.
        spinButton.interactable = false;
        useGoldButton.interactable = false;
        subButton.interactable = false;
        addButton.interactable = false;

        if ( level == 0 )
        {
            subButton.interactable = false;
            if ( tutorialState >= 2 || !isTutorial )
                addButton.interactable = true;
        }
        if ( level == 1 )
        {
            subButton.interactable = true;
            if ( !isTutorial )
                addButton.interactable = true;
        }

        if ( level == 2 )
        {
            subButton.interactable = true;
            if ( !isTutorial )
                addButton.interactable = false;
        }


        if ( !isTutorial || tutorialState >= 3 )
            spinButton.interactable = true;


        playingCardButton.interactable = true;
        spinButtonText.text = spinTexts[ 0 ];

        if ( level < 2 )
            useGoldButton.interactable = true;


        cardsReady = true;

        Debug.Log("LoadImages Done " + Time.timeSinceLevelLoad);
    }



    //BUTTON FUNCTIONS
    #region

    public void OnButtonPressSpin()
    {
        // Every branch below needs a connection. When offline, the press does nothing here.
        bool isOnline = ServerData.Instance.CheckInternetConnected(true);
            if (isOnline)
            {
            if (rewardWindow != null && RewardsPF.isRewardScreenLoaded)
            {
                Debug.Log("Rewardscreen Up");
                return;
            }



            // The gold check is skipped for try-again presses, because the reset spin charges
            // nothing.
            if (srvr.my_player.gold < costs[level] && !isTryAgain)
            {
                Debug.Log("Not enough gold");
                Values.currStoreTab = 1;
                topBarCanvas.LoadStoreMessage(storePackType.gold);
                
                return;
            }



            // startScene means the wheel data is loaded. Also requiring !isSpinning means the
            // isSpinning toggles below always set it to true.
            if (startScene && !isSpinning)
            {
                spinButton.interactable = false;
                useGoldButton.interactable = false;
                addButton.interactable = false;
                subButton.interactable = false;

                playingCardButton.interactable = false;
                if (isTryAgain)
                {

                    startNewSet = false;
                    spinButtonText.text = spinTexts[0];

                    spinState = s_resetWheel;

                    isSpinning = !isSpinning;
                    startAngle = 1;

                    if(sounds)
                    {
                        sounds.PlaySound(resetWheelClip);
                        sounds.Loop(true);
                    }
                    loading.SetActive(true);
                }
                else
                {
                    Debug.Log("Begin Spin Level " + level);
                    if ( !isTutorial )
                    {
                        srvr.my_player.SubtractGold( costs[ level ] );

                        //GA //For spend gold //
                        Dictionary<string, object> evt_props = new Dictionary<string, object>();
                        evt_props.Add( "location" , "spinner" );
                        evt_props.Add( "amount" , costs[ level ] );
                        Util.LogEvents( Values.al_goldSpent , evt_props );
                    }
                    else
                    {
                        srvr.my_player.gold -= 200;
                    }

                    //Give achievenment to do 10 spin //
                    int cntSpin = 0;
                    // The first spin stores 1 and each later spin adds one, so the achievement is
                    // reported exactly when the tenth spin is counted.
                    if ( !PlayerPrefs.HasKey( Values.spinnerCount ) )
                    {
                        PlayerPrefs.SetInt( Values.spinnerCount,1 );
                    }
                    else
                    {
                        cntSpin = PlayerPrefs.GetInt( Values.spinnerCount );
                        cntSpin++;

                        PlayerPrefs.SetInt( Values.spinnerCount,cntSpin );

                        if(cntSpin == 10)
                        {
                            GameCenterUtil.ReportAchievement( Values.ach_spinnerAndroid , 100.0f );
                        }
                    }

                    srvr.my_player.CheckAndUpdateDailyQuest( Values.dq_spinACard , 1 );
                    topBarCanvas.ChangeGold();
                    spinState = s_mainSpin;
                    currentSpinAngle = 0;
                    startAngle = 1;
                    isSpinning = !isSpinning;

                    if(sounds)
                    {
                        sounds.PlaySound(spinWheelClip);
                        sounds.Loop(true);
                    }
                    if (isTutorial)
                        NextTutorialState();

                    // The chosen card and the gold spent are saved when the spin starts, before
                    // the wheel shows the result.
                    if(srvr.my_player.spinnerTutDone)
                       srvr.SaveWheelOfFortuneData(goldSpending, winningCard);
                }
            }
        }
     
    }

    /// <summary>
    /// Level is a gold tier from 0 to 2. Each change rebuilds the wheel through AssignLevel, which
    /// sets a new random winner outside the tutorial.
    /// </summary>
    public void OnButtonAddGold()
    {
        if (level < 2)
        {
            if (sounds)
                sounds.PlayButtonSound();
            level++;
            AssignLevel(level);
            if (isTutorial)
                NextTutorialState();
        }
    }

    public void OnButtonReduceGold()
    {

        if (level>0)
        {
            // Lowering the tier is blocked during the tutorial, but add stays available so the
            // tutorial can advance.
            if (isTutorial)
                return;
            if (sounds)
                sounds.PlayButtonSound();
            level--;
            AssignLevel(level);

        }
    }

    public void OnButtonPressReset()
    {
        if (isTutorial)
            return;

        Reset();
    }
    /// <summary>
    /// Restores the wheel's rotation and the needle's saved angle, and stops spinning. It leaves
    /// spinState and currentSpinAngle unchanged.
    /// </summary>
    void Reset()
    {
        isSpinning = false;
        isTryAgain = false;
        playingCardButton.interactable = false;
        wheelObject.transform.rotation = Quaternion.identity;
        needleTransform.transform.eulerAngles = new Vector3(needleTransform.transform.eulerAngles.x, needleTransform.transform.eulerAngles.y, needleStartPoint);
        srvr.CleanUpImages();

    }

    #endregion

    public void OnButtonShowCard()
    {
        if (isTutorial)
            return;
        // The detail panel reads these static ids. An empty data id means only the card's metadata
        // is shown.
        OpenCardDetail.cardMetaObjectID = srvr.my_player.wheelCardSelectedId;
        OpenCardDetail.cardDataObjectID = string.Empty;

        openCardDetail.OpenCardDetailPanel(null, null);
    }
}
