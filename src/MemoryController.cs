/*
 * Builds and deals a memory-match board once ServerData reports its startup data loaded. A layout
 * number, from the current sub-location pattern or the inspector field, fills the deck settings.
 * PrepareCards then fills cards with shuffled pairs, and a layout method places the child
 * CardControllers of targetMemoryCard and hands them to the GameboardController. Coroutines
 * animate the cards into place and then call EnableGame, which waits for images before making the
 * cards visible and clickable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



public class MemoryController : MonoBehaviour  {
	
	private GameboardController gc;
    private ServerData sd;
	
	public GameObject loadingWindow;
	
	public GameObject targetMemoryCard;
	/// <summary>
	/// Cards in the order they were laid out; it is also what gc.activeCards points to.
	/// </summary>
	private List<CardController> memoryCards;
	
	public CardCollection cardCollection;
	/// <summary>
	/// Each chosen card is added twice in a row, so before shuffling it holds adjacent pairs.
	/// </summary>
	private List<CardCollection.Card> cards = new List<CardCollection.Card>();
	
	private DeckLayoutClass deck = new DeckLayoutClass();
	
	public layoutName layout;
	private bool isLoaded = false;

	public AudioClip cardDealClip;
    
    void Awake(){
        gc = GetComponent<GameboardController>();
        sd = ServerData.Instance;
		// Reset the counter that EnableGame polls before it hides the loading window.
		Values.totalImageLoaded = 0;
		loadingWindow.SetActive(true);
    }
	
	private void Update(){
	    // Polled every frame; isLoaded makes the setup run once, on the first frame the data is
	    // ready.
	    if (ServerData.Instance.allStartupDataLoaded && !isLoaded) { //Stoping from undesireable calls
	    	isLoaded = true;
            Debug.Log("PLAYER NAME:" + sd.my_player.canonName);
            if (sd.getCurSubLocation() != null) {
                // A negative pattern falls back to layout 0; a value the switch does not list
                // builds nothing.
                if (sd.getCurSubLocation().pattern < 0) setState(0);
                else setState(sd.getCurSubLocation().pattern);
            }
	        else setState((int)layout);
	    }
	}
	
	public void setState(int state) {
		
		// Cases 0 and 1 build and lay out cards; case 2 only records the layout type.
		switch (state) {
		case 0:
			deck.layoutType = layoutName.DEFAULT;
			// A 5 x 2 grid holds the 10 cards as 5 pairs.
			deck.numCards = 10;
			deck.numCols = 5;
			deck.numRows = 2;
			deck.offsetX = 1.5f;
			deck.offsetY = 1.7f;
			deck.depth = 0.614f;
			deck.animSpeed = 0.07f;
			
			PrepareCards();
			DefaultLayout();
			break;
			
		case 1:
			deck.numCards = 10;
			deck.numCols = deck.numCards;  //1 row with maxCards
			deck.numRows = 1;
			deck.offsetX = 7f;
			deck.offsetY = 3f;
			deck.curve = 10f;
			deck.depth = 0.5526f;
			deck.animSpeed = 0.05f;
			
			PrepareCards();
			SemicircleLayout();
			break;
			
		case 2:
			deck.layoutType = layoutName.CROSS; 
			break;
		}
		
	}
	
	public int GetNumOfUniqueCards() {
		// Default grid: 5*2/2 = 5 pairs; semicircle: 10*1/2 = 5. An odd product is rounded down by
		// integer division.
		return (deck.numCols * deck.numRows) / 2;
	}
	
	public void PrepareCards() {
		CardMeta[] faceUpSprites = cardCollection.faceUpSprites;
		
        int i = 0;
        int randomInt = 0;
        
        // Random picks repeat until enough distinct, non-null sprites are found, so faceUpSprites
        // must hold at least that many.
        while (i < GetNumOfUniqueCards()) {
            randomInt = UnityEngine.Random.Range(0, faceUpSprites.Length);
			if (faceUpSprites[randomInt] != null) {
				// The sprite index is the card's value, so both copies of a pair share it.
				CardCollection.Card card = new CardCollection.Card(faceUpSprites[randomInt], randomInt, false);
				if (!DupCard(card)) {
		            cards.Add(card);
		            cards.Add(card);
		            i++;
				}
			}
        }
			
        // Total is twice the pair count, e.g. 10.
        gc.cardTotal = cards.Count;
        Shuffle();
	}
	
	/// <summary>
	/// Fisher–Yates shuffle: each slot n, from the end, is swapped with a random slot in 0..n. The
	/// integer Range excludes its maximum, hence n + 1.
	/// </summary>
	private void Shuffle() {
        int n = cards.Count;
        while (n > 1) {  
            n--;  
            int k = UnityEngine.Random.Range(0, n + 1);  
            CardCollection.Card value = cards[k];  
            cards[k] = cards[n];  
            cards[n] = value;  
        } 
	}
	
	//Makes sure there are no duplicates
	private bool DupCard(CardCollection.Card card) {
		// Cards are compared only by their cardMeta, using ==.
		foreach(CardCollection.Card c in cards) {
			if (card.cardMeta == c.cardMeta)
				return true;
		}
		return false;
	}
	
	/*** The Different Layouts Begin Here ***/
	public void DefaultLayout() { //A rectangular spread with space
		//Card position
		targetMemoryCard.transform.position = Vector3.zero;
	
		memoryCards = new List<CardController>();

		List<CardController> cardControllers = new List<CardController>();
		// Needs at least as many child CardControllers as there are cards, since both are indexed
		// by j.
		foreach (CardController cc in targetMemoryCard.GetComponentsInChildren<CardController>()) {
			cardControllers.Add(cc);
		}

		int j = 0;
		//Loop rectangle spread
		for (int row = 0; row < deck.numRows; row++) {
			for (int col = 0; col < deck.numCols; col++) {
					
				// With 5 columns and offsetX 1.5, j = 3 gives (3 + 4.5) - 5 = 2.5, and j = 0 gives
				// -5.
				float xPos = ((j % deck.numCols) + (j % deck.numCols) * deck.offsetX) - deck.numCols;
				// Row 0 gives -1.9. j = 7 (row 1) gives 1 + 1*1.5*1.7 - 2 + 0.1 = 1.65.
				float yPos = (j / deck.numCols) + ((j / deck.numCols) * deck.offsetX * deck.offsetY) - deck.numRows + 0.1f;
				// Each later card gets a slightly lower z: j = 2 gives 0.614 * -0.02 = -0.01228.
				float depth = deck.depth * (-j * 0.01f);
					
				cardControllers[j].SetMemoryCard(cards[j].cardMeta, cards[j].value, gc, 0, j + 1);
				cardControllers[j].startPos = new Vector3(cardControllers[j].transform.position.x, cardControllers[j].transform.position.y, -10f);
				cardControllers[j].endPos = new Vector3(xPos, yPos, depth);

				//Scale down cards as per depth
				cardControllers[j].transform.localScale = new Vector3(deck.depth, deck.depth, 1f);
					
				memoryCards.Add(cardControllers[j]);
				// The delay argument is the card's 1-based count, so the cards start one after
				// another, 0.3 s apart.
				StartCoroutine(AnimateCardPlacement(memoryCards[memoryCards.Count - 1], memoryCards.Count ));
				
				j++;
			}
		}
		gc.activeCards = memoryCards;
	}
	
	public void SemicircleLayout() { 
		
		memoryCards = new List<CardController>();
		
		List<CardController> cardControllers = new List<CardController>();
		foreach (CardController cc in targetMemoryCard.GetComponentsInChildren<CardController>()) {
			cardControllers.Add(cc);
		}
		
		int leftSideEnd = deck.numCards/2;
		
        int i = 0;
		int v = 0;
		//Arc spread
		for (i = 0; i < deck.numCards; i++) {
			//First half
			cardControllers[i].transform.localScale = new Vector3(deck.depth, deck.depth, 0f);

			if (i < leftSideEnd) {

				// Toward the middle the third argument grows: i = 0 gives -45/5 = -9, i = 1 gives
				// -11 (integer division), i = 4 gives -45.
				cardControllers[i].SetMemoryCard(cards[i].cardMeta, cards[i].value, gc, -45 / (leftSideEnd - i), -i + 1);

				cardControllers[i].endPos = GetCardAngle(i+1, 2);
				cardControllers[i].startPos = cardControllers[i].endPos;
					
				cardControllers[v].transform.localScale = new Vector3(deck.depth, deck.depth, 1f);
				
				memoryCards.Add(cardControllers[i]);
			//2nd half
			} else {
				// The right half mirrors it: i = 5 gives 45/5 = 9, and i = 9 gives 45.
				cardControllers[i].SetMemoryCard(cards[i].cardMeta, cards[i].value, gc, 45 / (deck.numCards - i), i + 1);
				
				cardControllers[i].endPos = GetCardAngle(i-leftSideEnd+1, -2);
				cardControllers[i].startPos = cardControllers[i].endPos;
					
				cardControllers[v].transform.localScale = new Vector3(deck.depth, deck.depth, 1f);
				
				memoryCards.Add(cardControllers[i]);
						
				v++;
			}
			
		}
		
		// Sorting on endPos.x orders the cards left to right.
		memoryCards.Sort((x, y) => x.endPos.x.CompareTo(y.endPos.x)); //sort by location
		
		// Every card starts at the leftmost card's spot, so the spread fans out from there.
		for (i = 0; i < memoryCards.Count; i++) memoryCards[i].startPos = memoryCards[0].startPos;

		gc.activeCards = memoryCards;
		StartCoroutine(AnimateCardSpread());
	}
	
	//pointNum:  Which card in the arc (x position)
	//direction: (left/right)
	private Vector3 GetCardAngle(int pointNum, int direction) {
		
		Vector3 offset = new Vector3(0f, -2f, 0f);
		
		// With pointNum 1, direction 2 and 10 cards, t = 0.042 * π * 2 ≈ 0.264. So x ≈ sin(t)*7 ≈
		// 1.83 and y ≈ cos(t)*3 ≈ 2.90, which with the shifts below becomes (0.63, 0.90, -0.055).
		float eachCardAt = ( pointNum * 0.42f ) / deck.numCards;
		float t = eachCardAt * Mathf.PI * direction;
		
		float x = Mathf.Sin(t) * deck.offsetX;
		float y = Mathf.Cos(t) * deck.offsetY;
		
		// A negative direction mirrors x and gives positive z, placing the right half opposite the
		// left.
		if (direction >= 0) {
			return (new Vector3(x - 1.2f, y, deck.depth * (-pointNum * 0.1f)) + offset);
		} else {
			return (new Vector3(x + 1.2f, y, deck.depth * (pointNum * 0.1f)) + offset);
		}
	}
	
	IEnumerator EnableGame() {
		loadingWindow.SetActive(true);
		while(Values.totalImageLoaded <= 5) yield return null;
		loadingWindow.SetActive(false);

		foreach(CardController card in memoryCards) {
			card.GetComponent<SpriteRenderer>().enabled = true;
			if (!GameboardController.isTutorial) card.GetComponent<BoxCollider>().enabled = true;
			// Records each card's settled z in ZDepth.
			card.ZDepth = card.transform.position.z;
		}
		
		gc.IsAnimating = false;
	}
	
	/*** Cards Animation Begin Here ***/
	
	IEnumerator AnimateCardSpread() {

		// The deal sound plays only if an object named soundObj exists.
		if (GameObject.Find("soundObj")) GameObject.Find("soundObj").GetComponent<GameSound>().PlaySound(cardDealClip);
		int i = 0;
		
		//for CardSpread
		for (float time = 0f; time < 1f; time += deck.animSpeed) {
			gc.IsAnimating = true;
			
			float cTime =  Time.time * deck.curve;
			// Time.time is absolute game time, and Lerp clamps its factor, so once Time.time *
			// curve reaches 1 each card lands on endPos.
			Vector3 currentPos = Vector3.Lerp(memoryCards[i].startPos, memoryCards[i].endPos, cTime);
			currentPos.y += deck.animSpeed * Mathf.Sin( Mathf.Clamp01(cTime) * Mathf.PI);
			
			memoryCards[i].transform.position = currentPos;
			
			// With animSpeed 0.05 the loop runs 20 steps, so the wrap-around visits each of the 10
			// cards twice.
			if (i >= memoryCards.Count - 1) i = 0;
			else i++;
			yield return new WaitForSeconds(deck.animSpeed);
		}
		StartCoroutine(EnableGame());
	}

	IEnumerator AnimateCardPlacement(CardController card, float wait) {

		yield return new WaitForSeconds(wait * 0.3f); //Initial delay
		
		// With animSpeed 0.07, time runs 0, 0.07 … 0.98, which is 15 steps of 0.07 s each.
		for (float time = 0f; time <= 1f; time += deck.animSpeed) {
			gc.IsAnimating = true;
			Vector3 currentPos = Vector3.Lerp(card.startPos, card.endPos, time);
			if (deck.curve > 0) {
				float cTime =  Time.time * 0.25f;
				currentPos.y += deck.curve * Mathf.Sin( cTime * Mathf.PI);
			}
			card.transform.localPosition = currentPos;
			yield return new WaitForSeconds(deck.animSpeed);
		}
		// Each card's coroutine starts EnableGame when it finishes, so EnableGame runs once per
		// placed card.
		StartCoroutine(EnableGame());
	}
	
}
