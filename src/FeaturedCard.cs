/*
 * One swipeable slide in the home screen's featured carousel. Init sizes the slide and picks what
 * it shows and what a tap does from FeaturedMeta.linkType. The options are a store or special
 * pack, a specific card, a tournament, the limited collection, a web URL or event quests. With no
 * usable meta, the slide shows a random active character card. Drag callbacks clear canOpen, and
 * every tap handler checks it, so ending a swipe doesn't also trigger the slide. A swipe asks
 * HomeScreenManager to rotate to the neighbouring slide. At either end, the slide first moves
 * itself to the other end of the sibling order and renumbers every slide. Expiring slides run a
 * countdown whose callback marks them EXPIRED.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class FeaturedCard: MonoBehaviour, IPointerDownHandler, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerUpHandler {
	public CardMeta cardMeta;
	public Text timerText;
	public Text timeLeftText;
	public int featuredType;
	public string featuredPackId;

	private Image image;
	private Vector2 startPos;
	private bool swipeLeft;
	/// <summary>
	/// This slide's position among the carousel's children. UpdateIndex refreshes it on every slide
	/// whenever the order changes.
	/// </summary>
	private int childIndex;
	/// <summary>
	/// Cleared while dragging and restored once the swipe has been handled.
	/// </summary>
	private bool canOpen = true;

	public FeaturedMeta featuredMeta;
	private StoreData specialPack;
	private HomeScreenManager homeScreen;
	// Use this for initialization
	void Start () {
		image = gameObject.GetComponent<Image>();
	}


	public void Init(FeaturedMeta featuredMeta, float width, float height)
	{
		// Read before anything else because the slide name and the swipe logic depend on it.
		childIndex = gameObject.transform.GetSiblingIndex ();
		gameObject.name = "Feature " + childIndex;
		LayoutElement layoutElement = gameObject.GetComponent<LayoutElement>();

		layoutElement.minWidth = width;
		layoutElement.minHeight = height;

		layoutElement.preferredWidth = width;
		layoutElement.preferredHeight = height;

		// A meta whose platform is fplat_iOS is rejected. Only the local parameter is cleared, so
		// the slide falls back to a random card and the featuredMeta field is left unassigned.
		bool isPassedEvent = true;
		if (featuredMeta != null) {
			if (featuredMeta.platform == Values.fplat_iOS) {
				isPassedEvent = false;
			}
		}
		if (!isPassedEvent) {
			featuredMeta = null;
		} else {
			this.featuredMeta = featuredMeta;
		}

		// A card-detail link with an empty card list has nothing to show, so it is also treated as
		// no meta.
		if (featuredMeta != null && featuredMeta.linkType == Values.f_cardDetail) {
			if(featuredMeta.specificCards.Count <= 0){
				featuredMeta = null;
			}
		}

		if (featuredMeta == null) {
			// Keeps drawing random entries until it reaches an active card. If cardMeta is already
			// set and active, it is kept.
			while (cardMeta == null || !cardMeta.isActive) {
				cardMeta = ServerData.Instance.cardsMetaCharsList
					[UnityEngine.Random.Range(0,ServerData.Instance.cardsMetaCharsList.Count)];
			}

			cardMeta.loadImageToSprite(null, gameObject.GetComponent<Image>());
			gameObject.GetComponent<Button>().onClick.AddListener (
				() => {OpenFeaturedCard(cardMeta);});
			featuredType = 0;
		} else {
			featuredType = featuredMeta.linkType;
			if(featuredMeta.linkType == Values.f_store){
				InitFeatureStore();
			} else if(featuredMeta.linkType == Values.f_cardDetail){
				InitSpecificCards();
			} else if(featuredMeta.linkType == Values.f_tournament){
				InitFeatureTournament();
			} else if(featuredMeta.linkType == Values.f_collection){
				InitFeatureCollection();
			} else if(featuredMeta.linkType == Values.f_url){
				InitFeatureURL();
			} else if(featuredMeta.linkType == Values.f_quest){
				InitEventQuests();
			} else if(featuredMeta.linkType == Values.f_specialStore){
				InitSpecialStore();
			} else if(featuredMeta.hasURL) {
				ServerData.Instance.loadImageToObj(true,null,gameObject.GetComponent<Image>(),featuredMeta.url);
			} else {
				while (cardMeta == null || !cardMeta.isActive) {
					cardMeta = ServerData.Instance.cardsMetaCharsList
						[UnityEngine.Random.Range(0,ServerData.Instance.cardsMetaCharsList.Count)];
				}

				cardMeta.loadImageToSprite(null, gameObject.GetComponent<Image>());
			}

			// FeaturedMeta uses DateTime.MinValue when no time is given. This year test therefore
			// starts a countdown only for metas with a real expiry date.
			if(featuredMeta.availableUntil.Year > 2014){
				// Seconds from the current server time until availableUntil, which is negative
				// once the date has passed.
				double currentRemainingTime = featuredMeta.availableUntil.Subtract(ServerData.Instance.GetCurrentServerTime()).TotalSeconds;
				timerText.gameObject.SetActive(true);
				timeLeftText.gameObject.SetActive(true);
				StartCoroutine(Util.CountDown(currentRemainingTime,timerText,ChangeTimerText,string.Empty,false,null,true,true));
				Debug.Log ("TIME LEFT: " + currentRemainingTime);
				StartCoroutine (Util.CountDown (currentRemainingTime, timerText, ChangeTimerText, string.Empty,true,null,true,true));
				
			}
		}
	}

	public void OpenFeaturedCard(CardMeta cardMeta)
	{
		if (canOpen) {
			OpenCardDetail.cardDataObjectID = string.Empty;
			OpenCardDetail.cardMetaObjectID = cardMeta.objectID;
		
			OpenCardDetail openCard = (OpenCardDetail)FindObjectOfType (typeof(OpenCardDetail));
		
			if (openCard != null) {
				openCard.OpenCardDetailPanel (null, null);
			}
		}
	}

	public void OnPointerDown(PointerEventData data)
	{
		startPos = data.position;
	}

	public void OnPointerUp(PointerEventData data)
	{
	}

	public void OnBeginDrag(PointerEventData data)
	{
		canOpen = false;
	}

	public void OnDrag(PointerEventData data)
	{
		canOpen = false;
	}

	/// <summary>
	/// A negative horizontal movement since pointer-down counts as a left swipe towards the next
	/// index. Any other movement, including zero, counts as a right swipe.
	/// </summary>
	public void OnEndDrag(PointerEventData data)
	{
		float xDiff = data.position.x - startPos.x;
		HomeScreenManager home = (HomeScreenManager)FindObjectOfType (typeof(HomeScreenManager));
		if (xDiff < 0) {
			swipeLeft = true;
		} else {
			swipeLeft = false;
		}
		if (swipeLeft) {
			// At the last child the slide becomes the first sibling, and the rotation uses the
			// renumbered index. For example, with 4 slides, index 3 becomes 0 and the call is
			// RotateFeaturedCard(0, 1, true).
			if (childIndex == home.featuredCardMainPanel.transform.childCount - 1) {
				MoveToFirstSibling ();
				StartCoroutine(home.RotateFeaturedCard (childIndex, childIndex + 1,true));
			} else {
				StartCoroutine(home.RotateFeaturedCard (childIndex, childIndex + 1,false));
			}

		} else {
			// Mirror case: the slide at the lowest index the home screen reports moves to the end
			// before rotating backwards.
			if (childIndex == home.GetMinFeaturedCardChildIndex()) {
				MoveToLastSibling ();
				StartCoroutine(home.RotateFeaturedCard (childIndex, childIndex - 1,true));
			} else {
				StartCoroutine(home.RotateFeaturedCard (childIndex, childIndex - 1,false));
			}
		}
		canOpen = true;
	}

	//instead of ServerData.loadImagetoObj
	public IEnumerator LoadFeaturedImage(Image image) {
		if(featuredMeta != null){
			Texture2D texture = null;
			
			texture = new Texture2D(4, 4, TextureFormat.RGB24, false);
			
			
			string url = featuredMeta.url.AbsoluteUri;
			Debug.Log(url);
			WWW www = new WWW(url);
			
			yield return www;
				
			if (www != null){
				www.LoadImageIntoTexture(texture);
				
				Rect r = new Rect(0f, 0f, texture.width, texture.height);
				Sprite mysprite = Sprite.Create(texture, r, new Vector2(0.5f, 0.5f),100.0f);
				
				image.sprite = mysprite;
			}
		}
	}
	
	public void OpenOtherScenes(string scene){
		if(canOpen){
			Util.loadScene (scene);
		}
	}
	
	public void GoToQuestEvents(){
		if(canOpen){
			// Opens the episode selection only when season 0 exists, and selects it first.
			if(ServerData.Instance.seasonsDict.ContainsKey(0)){
				ServerData.Instance.my_player.seasonIdx = 0;
				OpenOtherScenes(Values.scenes[Values.scn_epiSelection]);
			}
		}
	}

	public void GoToTournament() {
		if(canOpen){
			OpenOtherScenes(Values.scenes[Values.scn_tournament]);
		}
	}

	public void GoToLimitedCollection() {
		if(canOpen){
			// The static flag tells the collection scene to open on its limited section.
			HomeScreenManager.goToLimited = true;
			OpenOtherScenes(Values.scenes[Values.scn_cardCollection]);
		}
	}

	public void OpenURL() {
		if (canOpen && !string.IsNullOrEmpty(featuredMeta.stringUrl)) {
			Application.OpenURL(featuredMeta.stringUrl);
		}
	}

	public void InitFeatureStore(){
		if (featuredMeta.hasURL) {
			ServerData.Instance.loadImageToObj (true, null, gameObject.GetComponent<Image> (), featuredMeta.url);
		}
		// With no packId the slide opens the store screen. With a packId a tap goes straight to
		// buying that pack.
		if (featuredMeta.packId == string.Empty) {
			gameObject.GetComponent<Button> ().onClick.AddListener (() => {
				OpenOtherScenes (Values.scenes [Values.scn_storeScreen]);
			});
		} else {
			gameObject.GetComponent<Button> ().onClick.AddListener (() => {
				ShowSpecialStoreConfirmation ();
			});
		}
	}

	public void InitSpecificCards(){
		if (featuredMeta.specificCards.Count > 0) {
			// Picks one random id from the list and looks it up in cardsMetaList. The listener is
			// added only if the lookup returns a card.
			string chosenCard = featuredMeta.specificCards[UnityEngine.Random.Range(0,featuredMeta.specificCards.Count)];
			CardMeta featuredCard = ServerData.Instance.cardsMetaList[chosenCard];
			if(featuredCard != null){
				featuredCard.loadImageToSprite(null,gameObject.GetComponent<Image>());
				gameObject.GetComponent<Button>().onClick.AddListener(()=>{OpenFeaturedCard(featuredCard);});
			}
		}
	}

	public void InitFeatureTournament() {
		if (featuredMeta.hasURL) {
			ServerData.Instance.loadImageToObj (true, null, gameObject.GetComponent<Image> (), featuredMeta.url);
		}
		gameObject.GetComponent<Button> ().onClick.AddListener (() => {
			GoToTournament ();
		});
	}

	public void InitFeatureCollection() {
		if (featuredMeta.hasURL) {
			ServerData.Instance.loadImageToObj (true, null, gameObject.GetComponent<Image> (), featuredMeta.url);
		}
		gameObject.GetComponent<Button> ().onClick.AddListener (() => {
			GoToLimitedCollection ();
		});
	}

	public void InitFeatureURL() {
		if (featuredMeta.hasURL) {
			ServerData.Instance.loadImageToObj (true, null, gameObject.GetComponent<Image> (), featuredMeta.url);
		}
		gameObject.GetComponent<Button> ().onClick.AddListener (() => {
			OpenURL ();
		});
	}

	public void InitEventQuests(){
		if (featuredMeta.hasURL) {
			ServerData.Instance.loadImageToObj (true, null, gameObject.GetComponent<Image> (), featuredMeta.url);
		}
		gameObject.GetComponent<Button> ().onClick.AddListener (() => {
			GoToQuestEvents();
		});
	}

	/// <summary>
	/// Expiry callback for the countdowns. Quest and store slides lose their tap action. Other link
	/// types keep theirs.
	/// </summary>
	private void ChangeTimerText(){
		timeLeftText.gameObject.SetActive(false);
		timerText.text = "EXPIRED";
		if (featuredMeta.linkType == Values.f_quest || featuredMeta.linkType == Values.f_store) {
			gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
		}
	}

	public void MoveToFirstSibling()
	{
		transform.SetAsFirstSibling ();
		UpdateIndex ();
	}

	public void MoveToLastSibling()
	{
		transform.SetAsLastSibling ();
		UpdateIndex ();
	}

	/// <summary>
	/// Renumbers every child of the carousel panel, so each child must carry a FeaturedCard. It
	/// then refreshes the indicator dots.
	/// </summary>
	private void UpdateIndex()
	{
		HomeScreenManager home = (HomeScreenManager)FindObjectOfType (typeof(HomeScreenManager));
		foreach (Transform child in home.featuredCardMainPanel.transform) {
			FeaturedCard featuredCard = child.gameObject.GetComponent<FeaturedCard>();
			featuredCard.childIndex = child.GetSiblingIndex();
		}
		home.SetAlphaForDots (-1);
	}

	public void PlayButtonSound()
	{
		if(GameObject.Find("soundObj") != null)
		{
			GameObject.Find("soundObj").GetComponent<GameSound>().PlayButtonSound();
		}
	}

	public void InitSpecialStore()
	{
		if (featuredMeta.hasURL) {
			ServerData.Instance.loadImageToObj(true,null,gameObject.GetComponent<Image>(),featuredMeta.url);
		}
		// The offer window starts when the player's account was created. For example, with 24
		// hours (86400 s) and an account 10 hours (36000 s) old, 50400 s remain.
		double secondsPassed = ServerData.Instance.GetCurrentServerTime().Subtract(ServerData.Instance.my_player.createdAt).TotalSeconds;
		double seconds = featuredMeta.hours*3600 - secondsPassed;

		timerText.gameObject.SetActive(true);
		timeLeftText.gameObject.SetActive(true);
		StartCoroutine(Util.CountDown(seconds,timerText,ChangeTimerText,string.Empty,true,null,true,true));
		featuredPackId = featuredMeta.packId;
		gameObject.GetComponent<Button>().onClick.AddListener(()=>{ShowSpecialStoreConfirmation();});
	}

	private void ShowSpecialStoreConfirmation(){
		if (canOpen) {
			specialPack = null;
			// Linear search of the store entries for the pack id. If none matches, nothing
			// happens.
			foreach (StoreData packData in ServerData.Instance.store.storeData) {
				if (packData.objectId == featuredMeta.packId) {
					specialPack = packData;
					break;
				}
			}
			if (specialPack != null) {
				int pox;
				pox = UnityEngine.Random.Range (0, 10);
				homeScreen = (HomeScreenManager)FindObjectOfType (typeof(HomeScreenManager));
				BuyButton ();

			}		
		}
	}

	public void BuyButton(){
		InAppStore.BuyProduct (specialPack);
	}

	public void EnableText(){
		timeLeftText.enabled = true;
		timerText.enabled = true;
	}

	public void DisableText(){
		timeLeftText.enabled = false;
		timerText.enabled = false;
	}

	/// <summary>
	/// Returns the slide to the random-card state: it clears timers, listeners and pack data, then
	/// rebinds a tap on the card.
	/// </summary>
	public void ResetFeaturedCard(){
		timeLeftText.gameObject.SetActive(false);
		timerText.gameObject.SetActive(false);
		gameObject.GetComponent<Button>().onClick.RemoveAllListeners();
		featuredType = 0;
		featuredPackId = string.Empty;

		while (cardMeta == null || !cardMeta.isActive) {
			cardMeta = ServerData.Instance.cardsMetaCharsList
				[UnityEngine.Random.Range(0,ServerData.Instance.cardsMetaCharsList.Count)];
		}
		
		cardMeta.loadImageToSprite(null, gameObject.GetComponent<Image>());
		gameObject.GetComponent<Button>().onClick.AddListener (
			() => {OpenFeaturedCard(cardMeta);});
	}
}
