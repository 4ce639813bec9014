/*
 * Runs the card collection screen: it waits for server data, sorts every collection into one of
 * four lists (available, locked, claimed or limited), then fills the matching tabbed panels a few
 * entries at a time. CreateCollection decides the tutorial mode before InitCollections, because
 * that mode picks how the available list is sorted. Panels are filled by LoadCollections, which
 * rebinds each panel's Load More button to add more entries. Card images are queued in
 * availCollImages and drawn in batches by LoadImages, which uses canLoadMore and the static
 * totalLoaded counter to pace itself. Update also polls the shared PVP state and starts a battle
 * when it changes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

public class CardCollectionsManager : MonoBehaviour
{
	public GameObject availablePanel;
	public GameObject lockedPanel;
	public GameObject claimedPanel;
	public GameObject limitedPanel;

	public Button availableButton;
	public Button lockedButton;
	public Button claimedButton;
	public Button limitedButton;

	public Text availNotAvailText;
	public Text lockedNotAvailText;
	public Text claimNotAvailText;
	public Text limitedNotAvailText;

	public GenericMsgScr genericMessage;
	
	/// <summary>
	/// Static, so its value is shared across instances; InitCollections resets it to zero.
	/// </summary>
	public static int totalCardsAtBeginning;
	/// <summary>
	/// Static flag that CreateCollection sets when the lock tutorial is the one to run; it changes
	/// which tutorial is shown and whether the limited count is logged.
	/// </summary>
	public static bool lockTut;

	public GameObject blocker;

	public CardCollectionTutorial tutorial;
	PlayerData player;
	ServerData server;

	/// <summary>
	/// The four lists are filled only by appending in InitCollections, then reordered by the sort
	/// methods; the Go-to-tab methods read them later.
	/// </summary>
	List<CollectionsMeta> availableCollections = new List<CollectionsMeta>();
	List<CollectionsMeta> lockedCollections = new List<CollectionsMeta>();
	List<CollectionsMeta> claimedCollections = new List<CollectionsMeta>();
	List<CollectionsMeta> limitedCollections = new List<CollectionsMeta>();
	List<CollectionsMeta> totalCollections = new List<CollectionsMeta>();

	public List<CollectionDetail> availCollPanel = new List<CollectionDetail>();

	public ScrollRect scrollRect;
	/// <summary>
	/// Cleared by Update but not read anywhere else.
	/// </summary>
	bool runOnce = true;
	/// <summary>
	/// False while LoadImages is running and true once its queue is drained; LoadCollections and
	/// LoadMore start a new image batch only when it is true.
	/// </summary>
	bool canLoadMore = false;
	/// <summary>
	/// Public static counter that LoadImages waits on; it resets it to zero before and after each
	/// batch and waits until something else raises it to the batch size.
	/// </summary>
	public static int totalLoaded = 0;

	public CardInfo openedCard;
	public static bool isScrolling = false;

	/// <summary>
	/// Active plus revoked limited collections, as counted by SortCollectionsByTimer; it drives the
	/// number on the limited tab badge.
	/// </summary>
	int totalLimitedCollections = 0;
	public GameObject limitedNotiImage;

	public delegate void TabChange ();
	/// <summary>
	/// Static event raised by TabChanging on every tab switch; any listener added elsewhere runs
	/// then.
	/// </summary>
	public static TabChange OnTabChange = null;

	GameSound sounds = null;

	public List<Image> availImages = new List<Image> ();
	public List<CardMeta> availCardMetas = new List<CardMeta> ();
	/// <summary>
	/// Queue of images still to draw; LoadImages takes entries from the front and replaces the list
	/// with a new empty one when done.
	/// </summary>
	public List<CollectionImages> availCollImages = new List<CollectionImages> ();

	/// <summary>
	/// Each tab builds its panel once; the Go-to-tab methods check and set these flags so that
	/// later visits do not add duplicate entries.
	/// </summary>
	bool availLoaded = false;
	bool lockedLoaded = false;
	bool claimedLoaded = false;
	bool limitedLoaded = false;

	/// <summary>
	/// Tabs stay disabled until CreateCollection has server data, since the tab handlers read the
	/// lists it fills.
	/// </summary>
	void Start ()
	{
		blocker.SetActive (false);

		EnableDisableTabs (false);
		scrollRect = availablePanel.GetComponentInParent<ScrollRect> ();
		StartCoroutine (CreateCollection ());

		if (GameObject.Find ("musicObj") != null) {
			GameObject.Find ("musicObj").GetComponent<GameMusic> ().StartMusic (Values.musicNames.newMusic);
		}

		if (GameObject.Find ("soundObj") != null) {
			sounds = GameObject.Find ("soundObj").GetComponent<GameSound> ();
		}
	}

	public bool isTutorialModeOn = false;
	string tutorialText = "Welcome to Card Collection! Collect the displayed cards to receive a reward.";

	/// <summary>
	/// Polled every frame, so each PVP state is changed before it is acted on; otherwise the same
	/// branch would run again on the next frame.
	/// </summary>
	void Update ()
	{
		if (scrollRect.velocity.y < 5f || scrollRect.velocity.y > -5f){
			if (runOnce) {
				runOnce = false;
			}
		}

		// Setting the state before acting means the next frame does not repeat the blood point,
		// the shield, the history creation or the battle load (the steal panel is gone by now).
		if (ServerData.Instance.pvpServerData.currentPVPState == ServerData.Instance.pvpServerData.pvp_newHistory) {
			ServerData.Instance.pvpServerData.currentPVPState = ServerData.Instance.pvpServerData.pvp_pause;
			BattleForCardsPanel.LoadBattle (ServerData.Instance.my_player.chosenVictim);
			ServerData.Instance.pvpServerData.CreateNewPVPHistory ();
		} else if (ServerData.Instance.pvpServerData.currentPVPState == ServerData.Instance.pvpServerData.pvp_begin) {
			// Moving to state 4 first keeps this branch from running again while the stealing
			// battle loads; ResetInputAxes clears held input so it does not carry into the battle.
			ServerData.Instance.pvpServerData.currentPVPState = 4;
			Input.ResetInputAxes();
			Util.LoadStealingBattle(ServerData.Instance.my_player.chosenVictim);
		}
	}

	public bool spinTut = false;
	public bool battleTut = false;
	public bool profileTut = false;
	/// <summary>
	/// Yields one frame at a time until the server reports it is ready, then caches the server and
	/// player and turns the tabs back on.
	/// </summary>
	IEnumerator CreateCollection ()
	{
		while (!Values.serverInitComplete ()) {
			yield return null;
		}
		server = ServerData.Instance;
		player = ServerData.Instance.my_player;
		EnableDisableTabs (true);


		tutorial = this.gameObject.GetComponent<CardCollectionTutorial> ();
		tutorial.enabled = false;

		// Only one tutorial is picked per visit, in the order spinner, card stealing, lock. The
		// stealing and lock tutorials are marked done and saved at once, while the spinner flag is
		// left for other code to clear.
		if (!player.spinnerTutDone || !player.cardStealingTutDone || !player.lockTutDone) {
			tutorial.enabled = true;

			if (!player.spinnerTutDone) {
				spinTut = true;
			} else if (!player.cardStealingTutDone) {
				battleTut = true;
				player.cardStealingTutDone = true;
				player.savePlayer ();
			} else if (!player.lockTutDone) {
				lockTut = true;
				player.lockTutDone = true;
				player.savePlayer ();
			}
		}
		// Scrolling is turned off during a tutorial; the mode must be known before
		// InitCollections, which uses it to pick the sort order.
		if (tutorial.enabled) {
			scrollRect.enabled = false;
			isTutorialModeOn = true;
		} else {
			isTutorialModeOn = false;
		}

		InitCollections ();
		// Only the available tab is built now, five entries to start; the other tabs load when
		// first opened.
		LoadCollections (availableCollections, availablePanel, 5, CollectionState.AVAILABLE);
		if (!isTutorialModeOn || lockTut) {
			Debug.Log("LIMITED COLLECTIONS AFTER:" + limitedCollections.Count);
		}

		EnablePanel (availablePanel);
		// A non-interactable button with a red label marks the active tab, the same way the
		// Go-to-tab methods do it.
		availableButton.interactable = false;
		availableButton.gameObject.GetComponentInChildren<Text> ().color = Color.red;

		StartCoroutine (LoadImages (5));

		if (tutorial.enabled && !lockTut){
			tutorial.ShowBeginTutorial ();
		}

		if (tutorial.enabled && lockTut) {
			tutorial.ShowLockTutorial ();
		}

		// The request to open the limited tab is cleared even when a tutorial stops the jump, so
		// it does not fire on a later visit.
		if (HomeScreenManager.goToLimited) {
			if (!tutorial.enabled) {
				GoToLimited ();
			}
			HomeScreenManager.goToLimited = false;
		}
		// Set last so that GoToAvailable does not build the available panel a second time.
		availLoaded = true;
	}

	/// <summary>
	/// Sorts every server collection into one list. Limited collections go to the limited list
	/// whatever the player's level; the others need both the unlock level and the unlock season,
	/// and a season index below 1 counts as 1. For example, a level 10 player in season 1 sees a
	/// level 8, season 2 collection as locked.
	/// </summary>
	public void InitCollections ()
	{
		int playerLevel = player.level;
		int playerSeason = player.seasonIdx;

		if (playerSeason < 1) {
			playerSeason = 1;
		}

		totalCardsAtBeginning = 0;
		// first labeling collections as locked or available
		totalCollections = ServerData.Instance.all_collections.cardCollections;
		for (int i = 0; i < totalCollections.Count; i++) {
			if (totalCollections [i].isLimited) {
				limitedCollections.Add (totalCollections [i]);
			} else if (playerLevel >= totalCollections [i].unlockLevel) {
				if (playerSeason >= totalCollections [i].unlockSeason) {
					availableCollections.Add (totalCollections [i]);
				} else {
					lockedCollections.Add (totalCollections [i]);
				}
			} else {
				lockedCollections.Add (totalCollections [i]);
			}
		}

		// go through player's claimed collections and move them to the claimed panel
		foreach (KeyValuePair<string, PlayerCollectionData> item in player.collectionsDict) {
			string itemKey = item.Key;
			for (int i = 0; i < totalCollections.Count; i++) {
				if (itemKey == totalCollections [i].objectID) {
					if (!claimedCollections.Contains (totalCollections [i])) {
						claimedCollections.Add (totalCollections [i]);
					}
					if (availableCollections.Contains (totalCollections [i])) {
						availableCollections.Remove (totalCollections [i]);
					}
					if (limitedCollections.Contains (totalCollections [i])) {
						limitedCollections.Remove (totalCollections [i]);
					}
					break;
				}
			}
		}

		// Uses the tutorial flag set in CreateCollection: tutorials put type 2 collections first,
		// and normal visits put the most complete collections first.
		if (availableCollections.Count > 0) {
			if (isTutorialModeOn) {
				SortCollectionsByAbility (availableCollections);
			} else {
				SortCollectionsByClaimStatus (availableCollections);
			}
		}

		if (limitedCollections.Count > 0) {
			SortCollectionsByTimer (limitedCollections);
		}
	}

	/// <summary>
	/// Sorts the collections by ability.
	/// This is used to prioritize collections by the tutorial.
	/// </summary>
	/// <param name="collections">Collections.</param>
	public void SortCollectionsByAbility (List<CollectionsMeta> collections)
	{
		if (collections.Count > 1) {
			for (int j = 0; j < collections.Count; j++) {
				CardMeta c = server.cardsMetaList [collections [j].cards [0]];
				if (c.type == 2) {
					collections.Insert (0, collections [j]);
					collections.RemoveAt (j + 1);
				}
			}
		}
	}

	/// <summary>
	/// Runs the same move-to-front loop on integers and logs the list before and after: 2,1,3,5,8,5
	/// with target 5 becomes 5,5,2,1,3,8.
	/// </summary>
	public void TestSort ()
	{
		List<int> list = new List<int>();
		list.Add (2);
		list.Add (1);
		list.Add (3);
		list.Add (5);
		list.Add (8);
		list.Add (5);
		int testInt = 5;
		Debug.Log ("BEFORE: ");
		for (int i = 0; i < list.Count; i++) {

			Debug.Log (list [i]);
		}
		for (int i = 0; i < list.Count; i++) {
			if (list [i] == testInt) {
				list.Insert (0, list [i]);
				list.RemoveAt (i + 1);
			}
		
		}
		Debug.Log ("AFTER: ");
		for (int i = 0; i < list.Count; i++) {
			Debug.Log (list [i]);
			
		}
	}

	/// <summary>
	/// Bubble sort by ascending unlockLevel; after each swap pass a check pass scans for any pair
	/// still out of order and starts another pass if it finds one.
	/// </summary>
	public void SortCollectionsByLevel (List<CollectionsMeta> collections)
	{
		bool b = false;
		
		if (collections.Count > 1) {
			while (!b) {
				for (int i = 0; i < collections.Count - 1; i++) {
					if (collections [i].unlockLevel > collections [i + 1].unlockLevel) {
						CollectionsMeta c = collections [i + 1];
						collections [i + 1] = collections [i];
						collections [i] = c;
					}
				}
				
				b = true;
				
				for (int i = 0; i < collections.Count - 1; i++) {
					if (collections [i].unlockLevel > collections [i + 1].unlockLevel) {
						b = false;
					}
				}
			}
		}

	}

	/// <summary>
	/// Sets each collection's collectedPercentage to the share of its non-null card ids that the
	/// player owns, then bubble sorts the list so the largest share comes first. For example,
	/// owning 3 of 4 cards gives 0.75, which sorts ahead of 0.5.
	/// </summary>
	void SortCollectionsByClaimStatus (List<CollectionsMeta> collections)
	{
		// go through each collection to check how many cards the player has
		int totalCards = 0;
		int playerHas = 0;

		foreach (CollectionsMeta collection in collections) {
			for (int i = 0; i < collection.cards.Length; i++) {
				// Empty card slots are not counted in the total, so they do not lower the
				// percentage.
				if (collection.cards [i] != null) {
					totalCards++;
					CardMeta currentCard = ServerData.Instance.cardsMetaList [collection.cards [i]];
					CardData cardData = GetCardData (currentCard);
					if (cardData != null) {
						playerHas++;
					}
				}
			}
			collection.collectedPercentage = ((float)playerHas/((float)totalCards));
			totalCards = 0;
			playerHas = 0;
		}
		bool b = false;
		
		if (collections.Count > 1) {
			while (!b) {
				for (int i = 0; i < collections.Count - 1; i++) {
					if (collections [i].collectedPercentage < collections [i + 1].collectedPercentage) {
						CollectionsMeta c = collections [i + 1];
						collections [i + 1] = collections [i];
						collections [i] = c;
					}
				}
				
				b = true;
				
				for (int i = 0; i < collections.Count - 1; i++) {
					if (collections [i].collectedPercentage < collections [i + 1].collectedPercentage) {
						b = false;
					}
				}
			}
		}
	}


	/// <summary>
	/// Splits limited collections by time left on the server clock. Those with more than 3 seconds
	/// left are active; those that ended within the last 604800 seconds (seven days) are kept as
	/// invalid; those that ended earlier are dropped. Collections whose expiry year is not past the
	/// year threshold are treated as revoked. The list is rebuilt as active (soonest to expire
	/// first), then revoked, then invalid.
	/// </summary>
	void SortCollectionsByTimer (List<CollectionsMeta> collections)
	{
		List<CollectionsMeta> activeLimitedCollections = new List<CollectionsMeta>();
		List<CollectionsMeta> invalidLimitedCollections = new List<CollectionsMeta>();
		List<CollectionsMeta> revokedLimitedCollections = new List<CollectionsMeta>();

		foreach (CollectionsMeta collection in collections) {
			if (collection.isLimited) {
				if (collection.expiredAt.Year > 2014) {
					TimeSpan span = collection.expiredAt.Subtract (ServerData.Instance.GetCurrentServerTime ());
					float seconds = (float)span.TotalSeconds;
					if (seconds > 3f) {
						if (!activeLimitedCollections.Contains (collection)) {
							activeLimitedCollections.Add (collection);
						}
					} else if (seconds >= -604800f) {
						if (!invalidLimitedCollections.Contains (collection)) {
							invalidLimitedCollections.Add (collection);
						}
					}
				} else {
					if (!revokedLimitedCollections.Contains (collection)) {
						revokedLimitedCollections.Add (collection);
					}
				}
			}
		}

		bool endSort = false;
		if (activeLimitedCollections.Count > 1) {
			while (!endSort) {
				for (int i = 0; i < activeLimitedCollections.Count - 1; i++) {
					// Server time is read again for every comparison, so each pass works from the
					// current clock.
					TimeSpan span1 = activeLimitedCollections [i].expiredAt.Subtract (ServerData.Instance.GetCurrentServerTime ());
					float seconds1 = (float)span1.TotalSeconds;

					TimeSpan span2 = activeLimitedCollections [i + 1].expiredAt.Subtract (ServerData.Instance.GetCurrentServerTime ());
					float seconds2 = (float)span2.TotalSeconds;

					if (seconds1 > seconds2) {
						CollectionsMeta c = activeLimitedCollections [i + 1];
						activeLimitedCollections [i + 1] = activeLimitedCollections [i];
						activeLimitedCollections [i] = c;
					}
				}

				endSort = true;

				for (int i = 0; i < activeLimitedCollections.Count - 1; i++) {
					TimeSpan span1 = activeLimitedCollections [i].expiredAt.Subtract (ServerData.Instance.GetCurrentServerTime ());
					float seconds1 = (float)span1.TotalSeconds;
					
					TimeSpan span2 = activeLimitedCollections [i + 1].expiredAt.Subtract (ServerData.Instance.GetCurrentServerTime ());
					float seconds2 = (float)span2.TotalSeconds;
					
					if (seconds1 > seconds2) {
						endSort = false;
					}
				}
			}
		}

		// Invalid (recently expired) collections are shown in the list but not counted on the
		// badge.
		totalLimitedCollections = activeLimitedCollections.Count + revokedLimitedCollections.Count;

		if (totalLimitedCollections > 0) {
			UpdateLimitedCollectionsNoti ();
		}

		// The caller passes limitedCollections itself, so both calls clear the same list before it
		// is refilled in the new order.
		collections.Clear ();
		limitedCollections.Clear ();

		foreach (var activeCollection in activeLimitedCollections) {
			if (!limitedCollections.Contains (activeCollection)) {
				limitedCollections.Add (activeCollection);
			}
		}
		foreach (var revokeCollection in revokedLimitedCollections) {
			if (!limitedCollections.Contains (revokeCollection)) {
				limitedCollections.Add (revokeCollection);
			}
		}
		foreach (var validCollection in invalidLimitedCollections) {
			if (!limitedCollections.Contains (validCollection)) {
				limitedCollections.Add (validCollection);
			}
		}
	}

	/// <summary>
	/// Builds collection entries into the panel. Each panel keeps one Load More Panel child, so
	/// childCount minus one is the number of entries already built. On the first call with 12
	/// collections and amount 5, min is 0 and max is 5, so five entries are made and the button is
	/// bound to add two more at a time.
	/// </summary>
	void LoadCollections (List<CollectionsMeta> collections, GameObject panel, int amount, CollectionState state)
	{
		GameObject loadMoreObj = panel.transform.Find ("Load More Panel").gameObject;
		Button loadMoreButton = loadMoreObj.GetComponentInChildren<Button> ();

		int childAmount = 0;
		int childCount = panel.transform.childCount;
		int min = 0;
		int max = 0;

		// get the max / min ....  for looping

		if (collections.Count <= amount) {
			childAmount = collections.Count;
		} else {
			childAmount = amount;
		}

		if (childCount <= 1) {
			min = 0;
			max = childAmount;
		} else {
			// Number of collections not yet built; when it is no larger than the batch size, the
			// loop runs to the end of the list.
			int remaining = collections.Count - (childCount - 1);
			min = childCount - 1;

			if (remaining > childAmount) {
				max = min + childAmount + 1;
			} else {
				max = collections.Count;
			}
		}

		for (int i = min; i < max; i++) {
			GameObject coll = GameObject.Instantiate (Resources.Load<GameObject> ("Prefabs/CardCollections/Collection Panel (New)")) as GameObject;

			CollectionDetail collectionScript = coll.GetComponent<CollectionDetail> ();

			coll.transform.SetParent (panel.transform, false);
			coll.transform.SetAsLastSibling ();

			// Each entry is built from a prefab under Resources and placed after its siblings, so
			// the list keeps the collection order.
			collectionScript.Init (collections [i], state);
		}

		childCount = panel.transform.childCount;

		// Keeps the Load More button last while entries remain. Old listeners are removed so each
		// click runs a single load, and the lambda holds on to this list, panel and state.
		if (childCount - 1 < collections.Count) {
			loadMoreObj.transform.SetAsLastSibling ();
			loadMoreButton.onClick.RemoveAllListeners ();
			loadMoreButton.onClick.AddListener (() => {
				LoadCollections (collections, panel, 2, state);
			});
		} else {
			loadMoreObj.SetActive (false);
		}
		CheckNoCollections ();

		// A new image batch starts only when the previous LoadImages run has finished, so two runs
		// never take from the queue at once.
		if (canLoadMore) {
			StartCoroutine (LoadImages (5));
		}
   	}

	void LoadMoreButton ()
	{
		if (availCollImages.Count <= 0) {
			StartCoroutine (LoadImages (5));
		}
	}

	/// <summary>
	/// Waits frame by frame for any running image batch to finish before starting a new one.
	/// </summary>
	IEnumerator LoadMore ()
	{
		while (!canLoadMore) {
			yield return null;
		}
		StartCoroutine (LoadImages (5));
	}

	#region UTILITY
	/// <summary>
	/// Each panel sits inside a parent view, so the parents are switched: all four are hidden, then
	/// only the target is shown.
	/// </summary>
	void EnablePanel (GameObject panel)
	{
		availablePanel.transform.parent.gameObject.SetActive (false);
		lockedPanel.transform.parent.gameObject.SetActive (false);
		claimedPanel.transform.parent.gameObject.SetActive (false);
		limitedPanel.transform.parent.gameObject.SetActive (false);

		panel.transform.parent.gameObject.SetActive (true);
	}

	/// <summary>
	/// Looks up the player's copy of a card by meta id, first in myCards and then in myDeck, and
	/// returns the first match found or null if there is none.
	/// </summary>
	CardData GetCardData (CardMeta cardMeta)
	{
		CardData cardData = null;
		foreach (KeyValuePair<string, CardData> item in ServerData.Instance.my_player.myCards) {
			CardData playerCard = item.Value;
			
			if (playerCard.cardMetaId == cardMeta.objectID) {
				cardData = playerCard;
				break;
			}
		}
		
		if (cardData == null) {
			foreach (KeyValuePair<string, CardData> item in ServerData.Instance.my_player.myDeck) {
				CardData playerCard = item.Value;
				
				if (playerCard.cardMetaId == cardMeta.objectID) {
					cardData = playerCard;
					break;
				}
			}
		}

		return cardData;
	}

	/// <summary>
	/// Switches the Button components themselves, leaving the interactable flags that mark the
	/// active tab as they are.
	/// </summary>
	void EnableDisableTabs (bool enable)
	{
		if (!enable) {
			availableButton.enabled = false;
			lockedButton.enabled = false;
			claimedButton.enabled = false;
			limitedButton.enabled = false;
		} else {
			availableButton.enabled = true;
			lockedButton.enabled = true;
			claimedButton.enabled = true;
			limitedButton.enabled = true;
		}
	}

	/// <summary>
	/// Plays the tab sound if a sound object was found in Start, then raises OnTabChange if
	/// anything is listening.
	/// </summary>
	public void TabChanging ()
	{
		if (sounds) {
			sounds.PlayTabSound ();
		}
		if (OnTabChange != null) {
			OnTabChange ();
		}
	}

	public void SetFontColorToRed (Text text)
	{
		text.color = Color.red;
	}

	public void SetFontColorToGrey (Text text)
	{
		text.color = Color.grey;
	}

	#endregion

	#region CLICK FUNCTIONS
	/// <summary>
	/// Clears the saved spinner tutorial state so the next CreateCollection run starts that
	/// tutorial again.
	/// </summary>
	public void ActivateTutorial ()
	{
		if (PlayerPrefs.HasKey ("ActivateCCTutorial")) {
			PlayerPrefs.DeleteKey ("ActivateCCTutorial");
		}
		player.spinnerTutDone = false;
		player.savePlayer ();
	}

	public void ActivateStealTutorial ()
	{
		if (PlayerPrefs.HasKey ("ActivateBFCTutorial")) {
			PlayerPrefs.DeleteKey ("ActivateBFCTutorial");
		}
		player.cardStealingTutDone = false;
		player.savePlayer ();
	}

	/// <summary>
	/// Static so it can be called without an instance; it works through ServerData.Instance instead
	/// of the cached player.
	/// </summary>
	public static void ActivateLockTutorial(){
		if (PlayerPrefs.HasKey ("ActivateLockTutorial")) {
			PlayerPrefs.DeleteKey ("ActivateLockTutorial");
		}
		ServerData.Instance.my_player.lockTutDone = false;
		ServerData.Instance.my_player.savePlayer ();
	}

	#endregion
	/// <summary>
	/// Passing false to SetParent keeps the object's local layout values, so it fits the parent's
	/// layout.
	/// </summary>
	public void PlaceCollections (GameObject obj, GameObject parent)
	{
		obj.transform.SetParent (parent.transform, false);
	}

	/// <summary>
	/// Returns the distinct, non-empty card ids of every collection that the player's level and
	/// season unlock and that is not yet claimed, in the order they are first met. Unlike
	/// InitCollections, limited collections are not set apart here.
	/// </summary>
	public static List<string> GetAllAvailableTarotCardsInCollection ()
	{
		int playerLevel = ServerData.Instance.my_player.level;
		int playerSeason = ServerData.Instance.my_player.seasonIdx;
		
		if (playerSeason < 1) {
			playerSeason = 1;
		}

		List<CollectionsMeta> allCollections = ServerData.Instance.all_collections.cardCollections;

		List<CollectionsMeta> availableCollections = new List<CollectionsMeta> ();

		List<string> goingToGetCards = new List<string> ();

		for (int i = 0; i < allCollections.Count; i++) {
			if (playerLevel >= allCollections [i].unlockLevel && playerSeason >= allCollections [i].unlockSeason) {
				availableCollections.Add (allCollections [i]);
			}
		}

		foreach (KeyValuePair<string, PlayerCollectionData> dictItem in ServerData.Instance.my_player.collectionsDict) {
			string itemKey = dictItem.Key;
			for (int i = 0; i < allCollections.Count; i++) {
				if (itemKey == allCollections [i].objectID) {
					if (availableCollections.Contains (allCollections [i])) {
						availableCollections.Remove (allCollections [i]);
					}
					break;
				}
			}
		}

		foreach (CollectionsMeta collection in availableCollections) {
			foreach (string cardMetaID in collection.cards) {
				if (cardMetaID != null && cardMetaID != string.Empty && !goingToGetCards.Contains(cardMetaID)) {
					goingToGetCards.Add (cardMetaID);
				}
			}
		}

		return goingToGetCards;
	}

	public List<CollectionDetail> VisibleCollections ()
	{
		List<CollectionDetail> collectionDetails = new List<CollectionDetail> ();

		foreach (Transform child in availablePanel.transform) {
			CollectionDetail coll = child.GetComponent<CollectionDetail>();
			if (coll != null) {
				collectionDetails.Add (coll);
			}

		}

		var scroll = availablePanel.GetComponentInParent<ScrollRect>().verticalNormalizedPosition;
		float div = 1f / collectionDetails.Count;
		int yw = (int)((1f - scroll) / div);

		return null;
	}

	public void CheckImages ()
	{
		int count = 0;
		foreach (var avail in availImages) {
			
			if (avail.gameObject.activeInHierarchy && avail.sprite.name == "backcard") {
				count++;
			}
		}
	}

	/// <summary>
	/// Shows the loading overlay and draws queued images in batches of up to amountAtOnce, always
	/// from the front of the queue. After each batch it yields until totalLoaded reaches the batch
	/// size. With 7 queued and batches of 5, it draws 5 and waits, then draws 2 and waits, then
	/// sets canLoadMore and hides the overlay.
	/// </summary>
	public IEnumerator LoadImages (int amountAtOnce)
	{
		Util.showLoading (null);

		int count = 0;
		totalLoaded = 0;

		canLoadMore = false;

		while (availCollImages.Count > 0) {
			var collImg = availCollImages [0];

			int amount = 0;

			if (availCollImages.Count < amountAtOnce) {
				amount = availCollImages.Count;
			} else {
				amount = amountAtOnce;
			}

			for (int i = 0; i < amount; i++) {
					// Card types 1 and 3 to 5 pass a border, type 2 passes a pentagram, and any
					// other type passes true with neither.
					switch (availCollImages [0].cardMeta.type) {
					case 1:
					case 3:
					case 4:
					case 5:

						availCollImages [0].cardMeta.loadImageToSprite (null, availCollImages [0].image, availCollImages [0].frameType, null, false, availCollImages [0].border, null);
						availCollImages [0].cardMeta.loadImageToSprite (null, availCollImages [0].image, availCollImages [0].frameType, null, false, availCollImages [0].border, null);

						break;
					case 2:
						availCollImages [0].cardMeta.loadImageToSprite (null, availCollImages [0].image, availCollImages [0].frameType, null, false, null, availCollImages [0].pentagram);
						break;
					default:
						availCollImages [0].cardMeta.loadImageToSprite (null, availCollImages [0].image, availCollImages [0].frameType, null, true, null, null);
						break;
					}

				availCollImages.RemoveAt (0);
			}

			while (totalLoaded < amount) {
				yield return null;
			}
			totalLoaded = 0;
		}
		canLoadMore = true;
		availCollImages = new List<CollectionImages> ();

		Util.hideLoading (null);
	}

	/// <summary>
	/// A panel counts as empty when its only child is the Load More Panel; its no-collections text
	/// is shown then.
	/// </summary>
	public void CheckNoCollections ()
	{
		if (availablePanel.transform.childCount > 1) {
			availNotAvailText.gameObject.SetActive (false);
		} else {
			availNotAvailText.gameObject.SetActive (true);
		}

		if (lockedPanel.transform.childCount > 1) {
			lockedNotAvailText.gameObject.SetActive (false);
		} else {
			lockedNotAvailText.gameObject.SetActive (true);
		}

		if (claimedPanel.transform.childCount > 1) {
			claimNotAvailText.gameObject.SetActive (false);
		} else {
			claimNotAvailText.gameObject.SetActive (true);
		}

		if (limitedPanel.transform.childCount > 1) {
			limitedNotAvailText.gameObject.SetActive (false);
		} else {
			limitedNotAvailText.gameObject.SetActive (true);
		}
	}

	/// <summary>
	/// Switches to the limited tab. Limited collections are built with the AVAILABLE state, and
	/// only on the first visit because of limitedLoaded.
	/// </summary>
	public void GoToLimited ()
	{
		availablePanel.transform.parent.gameObject.SetActive (false);
		lockedPanel.transform.parent.gameObject.SetActive (false);
		claimedPanel.transform.parent.gameObject.SetActive (false);
		limitedPanel.transform.parent.gameObject.SetActive (true);

		availableButton.interactable = true;
		lockedButton.interactable = true;
		claimedButton.interactable = true;
		limitedButton.interactable = false;

		SetFontColorToRed(limitedButton.gameObject.GetComponentInChildren<Text>());
		SetFontColorToGrey(availableButton.gameObject.GetComponentInChildren<Text>());
		SetFontColorToGrey(lockedButton.gameObject.GetComponentInChildren<Text>());
		SetFontColorToGrey(claimedButton.gameObject.GetComponentInChildren<Text>());

		TabChanging ();
		if (!limitedLoaded) {
			limitedLoaded = true;
			LoadCollections (limitedCollections, limitedPanel, 5, CollectionState.AVAILABLE);
		}
	}

	/// <summary>
	/// Same pattern as the other tab handlers: show this tab's parent, lock and redden its button,
	/// grey the rest, raise the tab change, then build the panel once.
	/// </summary>
	public void GoToLocked ()
	{
		availablePanel.transform.parent.gameObject.SetActive (false);
		lockedPanel.transform.parent.gameObject.SetActive (true);
		claimedPanel.transform.parent.gameObject.SetActive (false);
		limitedPanel.transform.parent.gameObject.SetActive (false);

		availableButton.interactable = true;
		lockedButton.interactable = false;
		claimedButton.interactable = true;
		limitedButton.interactable = true;

		SetFontColorToGrey(limitedButton.gameObject.GetComponentInChildren<Text>());
		SetFontColorToGrey(availableButton.gameObject.GetComponentInChildren<Text>());
		SetFontColorToRed(lockedButton.gameObject.GetComponentInChildren<Text>());
		SetFontColorToGrey(claimedButton.gameObject.GetComponentInChildren<Text>());
		TabChanging ();
		if (!lockedLoaded) {
			lockedLoaded = true;
			LoadCollections(lockedCollections, lockedPanel, 5, CollectionState.LOCKED);
		}
	}

	public void GoToClaimed ()
	{
		availablePanel.transform.parent.gameObject.SetActive (false);
		lockedPanel.transform.parent.gameObject.SetActive (false);
		claimedPanel.transform.parent.gameObject.SetActive (true);
		limitedPanel.transform.parent.gameObject.SetActive (false);

		availableButton.interactable = true;
		lockedButton.interactable = true;
		claimedButton.interactable = false;
		limitedButton.interactable = true;

		SetFontColorToGrey(limitedButton.gameObject.GetComponentInChildren<Text>());
		SetFontColorToGrey(availableButton.gameObject.GetComponentInChildren<Text>());
		SetFontColorToGrey(lockedButton.gameObject.GetComponentInChildren<Text>());
		SetFontColorToRed(claimedButton.gameObject.GetComponentInChildren<Text>());
		TabChanging ();
		if (!claimedLoaded) {
			claimedLoaded = true;
			LoadCollections(claimedCollections, claimedPanel, 5, CollectionState.CLAIMED);
		}
	}

	public void GoToAvailable ()
	{
		availablePanel.transform.parent.gameObject.SetActive (true);
		lockedPanel.transform.parent.gameObject.SetActive (false);
		claimedPanel.transform.parent.gameObject.SetActive (false);
		limitedPanel.transform.parent.gameObject.SetActive (false);

		availableButton.interactable = false;
		lockedButton.interactable = true;
		claimedButton.interactable = true;
		limitedButton.interactable = true;

		SetFontColorToGrey(limitedButton.gameObject.GetComponentInChildren<Text>());
		SetFontColorToRed(availableButton.gameObject.GetComponentInChildren<Text>());
		SetFontColorToGrey(lockedButton.gameObject.GetComponentInChildren<Text>());
		SetFontColorToGrey(claimedButton.gameObject.GetComponentInChildren<Text>());
		TabChanging ();
		if (!availLoaded) {
			availLoaded = true;
			LoadCollections(availableCollections, availablePanel, 5, CollectionState.AVAILABLE);
		}
	}

	/// <summary>
	/// Shows the badge with the count when there is at least one active or revoked limited
	/// collection, and hides it otherwise.
	/// </summary>
	void UpdateLimitedCollectionsNoti ()
	{
		if (totalLimitedCollections > 0) {
			limitedNotiImage.SetActive (true);
			limitedNotiImage.GetComponentInChildren<Text> ().text = totalLimitedCollections + "";
		} else {
			limitedNotiImage.SetActive (false);
		}

	}

	/// <summary>
	/// Turns the full-screen blocker on or off; Start hides it at launch.
	/// </summary>
	public void EnableDisableBlocker (bool enabled)
	{
		blocker.SetActive (enabled);
	}
}
