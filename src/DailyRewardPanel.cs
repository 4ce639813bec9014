/*
 * Shows one day's slot of a consecutive-login reward track and lets the player claim it. Init
 * decides the slot's look from the day index, the claimed flag and the player's consDailyReceived
 * counter. For today's slot it runs a countdown, and when that ends EnableClaimButton turns the
 * slot claimable. ClaimDailyReward advances the counter, which cycles through 0 to 6, and then
 * pays out. Coin-only days add gold and silver straight away. Card days go through
 * OpenRewardWindow, which asks the server for a card and waits up to five seconds. Static flags on
 * DailyReward pass state between panels: justClaimed triggers the stamp animation, and
 * claimedFromDailyQuest triggers an automatic claim.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class DailyRewardPanel : MonoBehaviour {
	public Text dayText;
	public Text goldAmountText;
	public Text silverAmountText;
	public Button claimButton;
	public GameObject claimedImage;
	public Text timerText;
	public Text rarityText;
	public Text plusText;

	/// <summary>
	/// Set once in Init from the day index, and reused both for the direct payout and for the
	/// reward window on card days.
	/// </summary>
	private int goldRewarded;
	private int silverRewarded;

	public int dayNumber;
	public Image cardImage;
	
	private HomeScreenManager homeScreen;
	private PlayerData player;
	private CardMeta rewardCard;
	/// <summary>
	/// Read in Init from entry 2 or 3 of Values.dailyRewardCardDays. It is sent with the server
	/// card request and also picks the rarity of the fallback random card.
	/// </summary>
	private int cardRarity;
	private bool hasCardReward = false;

	private int rewardDay;

	// Use this for initialization
	void Start () {
	}

	void Update () {
	}

	/// <summary>
	/// Reads rewardDay, hasCardReward and the reward amounts that the claim methods use later, so
	/// it must run before any of them.
	/// </summary>
	public void Init(int day, bool claimed){
		rewardDay = day;

		// Entries 0 and 1 of dailyRewardCardDays are treated as the two card days, and entries 2
		// and 3 as their matching rarities.
		if (day == Values.dailyRewardCardDays[0] || day == Values.dailyRewardCardDays[1]) {
			if (day == Values.dailyRewardCardDays [0]) {
				cardRarity = Values.dailyRewardCardDays [2];
			} else {
				cardRarity = Values.dailyRewardCardDays [3];
			}
			rarityText.text = GetRarity(cardRarity);

			hasCardReward = true;
		}
		else{
			cardImage.gameObject.SetActive(false);
			rarityText.gameObject.SetActive(false);
			plusText.gameObject.SetActive(false);
		}

		player = ServerData.Instance.my_player;
		homeScreen = (HomeScreenManager) FindObjectOfType(typeof(HomeScreenManager));
		dayText.text = "DAY " + (day + 1) + " = ";
		// The per-day step is truncated to int before it is multiplied. For example, with
		// dailyGold 100 and dailyRate 0.25, day 3 gives 100 + 3 * 25 = 175.
		goldRewarded = Values.dailyGold + day * (int) (Values.dailyGold * Values.dailyRate);
		silverRewarded = Values.dailySilver + day * (int) (Values.dailySilver * Values.dailyRate);
		goldAmountText.text = goldRewarded.ToString ();
		silverAmountText.text = silverRewarded.ToString ();

		int consDailyReward = player.consDailyReceived;

		if (claimed) {
			claimedImage.SetActive (true);
			// Only the most recently claimed day (counter minus one) plays the stamp animation,
			// and the flag is cleared so it plays once.
			if(day == consDailyReward-1 && DailyReward.justClaimed){
				DailyReward.justClaimed = false;
				PlayClaimAnimation();
			}
			timerText.gameObject.SetActive(false);
			claimButton.gameObject.SetActive(false);
		}
		else{
			// An unclaimed day equal to the counter is today's slot: it shows the time left and
			// becomes claimable when the countdown ends. Unclaimed days below the counter leave
			// their controls as they are.
			if(day - consDailyReward == 0){
				claimedImage.SetActive(false);
				timerText.gameObject.SetActive(true);
				claimButton.gameObject.SetActive(false);
					
				float currentRemainingTime = homeScreen.GetRemainingTimeOnDaily();
				
				StartCoroutine(Util.CountDown(currentRemainingTime,timerText,()=>{
					EnableClaimButton();		
				},string.Empty,false,null,true,true));
			}
			else if(day - consDailyReward >= 1){
				claimedImage.SetActive(false);
				timerText.gameObject.SetActive(true);
				timerText.fontSize = 13;
				timerText.horizontalOverflow = HorizontalWrapMode.Wrap;
				timerText.color = Color.red;
				timerText.text = "need to log in " + (day + 1) + " days in a row";
				claimButton.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Reached from the countdown callback in Init. If claimedFromDailyQuest is set, it also starts
	/// an automatic claim.
	/// </summary>
	public void EnableClaimButton(){
		claimedImage.SetActive (false);
		timerText.gameObject.SetActive (false);
		claimButton.gameObject.SetActive (true);
		claimButton.onClick.AddListener (() => {ClaimDailyReward();});

		if (DailyReward.claimedFromDailyQuest) {
			StartCoroutine(ClaimFromDailyQuest());
		}
	}

	/// <summary>
	/// Does nothing without a connection. The analytics event records the counter before it is
	/// advanced.
	/// </summary>
	public void ClaimDailyReward(){
		bool hasInternet = ServerData.Instance.CheckInternetConnected (true, null);
		if (hasInternet) {
			DateTime time = ServerData.Instance.GetCurrentServerTime ();
			Dictionary<string, object> parameters = new Dictionary<string, object> ();
			parameters.Add ("Consecutive Day", player.consDailyReceived);
			Util.LogEvents (Values.al_dailyRewardClaim, parameters);

			// Keeps the counter in 0 to 6: a claim at 6 wraps it back to 0, and any lower value
			// goes up by one.
			if (player.consDailyReceived >= 6)
				player.consDailyReceived = 0;
			else
				player.consDailyReceived = player.consDailyReceived + 1;

			player.dailyReceivedDate = time;
			
			// Coin-only day: the currencies are credited, the top bar is refreshed and the player
			// is saved here.
			if(!hasCardReward){
				//give gold
				player.gold = player.gold + goldRewarded;
				if(goldRewarded > 0){
					Dictionary<string, object> goldParameters = new Dictionary<string, object>();
					goldParameters.Add("location", "daily reward");
					goldParameters.Add("amount", goldRewarded);
					Util.LogEvents(Values.al_goldEarned, goldParameters);
				}
				
				//give silver
				player.silver = player.silver + silverRewarded;
				if(silverRewarded > 0){
					Dictionary<string, object> silverParameters = new Dictionary<string, object>();
					silverParameters.Add("location", "Daily Reward");
					silverParameters.Add("amount", silverRewarded);
					Util.LogEvents(Values.al_silverEarned, silverParameters);
				}
				
				//updatetopbar
				homeScreen.topBar.ChangeGold ();
				homeScreen.topBar.ChangeSilver ();
				player.savePlayer ();
			}
			else{
				// Card day: no currency is added here. Both amounts go to CreateRewardWindow
				// together with the card, and the button is disabled so it can't be claimed twice.
				claimButton.interactable = false;
				Util.showLoading(null);
				if(homeScreen){
					homeScreen.mainPanel.gameObject.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
					// Started on homeScreen, so the wait lasts as long as the home screen rather
					// than this panel, which the Init(7) call below may rebuild.
					homeScreen.StartCoroutine(OpenRewardWindow());
				}
				//open rewards window while waiting for loader
			}
			
			// Read back by Init on the rebuilt panels, so the newly claimed day plays its stamp
			// animation.
			DailyReward.justClaimed = true;
			homeScreen.dailyRewardNoti.SetActive (false);
			homeScreen.CheckDailyReward ();
			// Reinitialises the DailyReward component two levels up the hierarchy.
			transform.parent.transform.parent.GetComponent<DailyReward> ().Init (7);
		}
	}

	public void PlayClaimAnimation(){
		StartCoroutine(ClaimAnimation());
	}

	/// <summary>
	/// MoveTowards limits the change in distance per frame. From (2,2,2) to (1,1,1) the distance is
	/// about 1.73, so at 5 units per second the shrink takes about 0.35 s.
	/// </summary>
	IEnumerator ClaimAnimation(){
		claimedImage.transform.localScale = new Vector3(2f,2f,2f);
		while(claimedImage.transform.localScale.x > 1f){
			claimedImage.transform.localScale = Vector3.MoveTowards(claimedImage.transform.localScale,Vector3.one,5f * Time.deltaTime);
			yield return null;
		}
	}

	public void OpenCard(CardMeta cardMeta)
	{
		OpenCardDetail.cardDataObjectID = string.Empty;
		OpenCardDetail.cardMetaObjectID = cardMeta.objectID;
		
		OpenCardDetail openCard = (OpenCardDetail) FindObjectOfType(typeof(OpenCardDetail));
		
		if(openCard != null)
		{
			openCard.OpenCardDetailPanel(null,null);
		}
	}

	/// <summary>
	/// Rarity 10 and any unknown value show COMMON. The other tiers use rich-text colour tags, so
	/// rarityText must have rich text enabled.
	/// </summary>
	private string GetRarity(int rarity){
		string toReturn = string.Empty;
		
		switch(rarity){
		case 10:
		default:
			toReturn = "COMMON";
			break;
		case 20:
			toReturn = "<color=blue>UNCOMMON</color>";
			break;
		case 30:
			toReturn = "<color=purple>RARE</color>";
			break;
		case 40:
			toReturn = "<color=yellow>LEGENDARY</color>";
			break;
		}
		return toReturn;
	}

	/// <summary>
	/// Polls the server flag every frame until it is set or five seconds have passed, then hides
	/// the loader either way.
	/// </summary>
	IEnumerator OpenRewardWindow () {
		ServerData.Instance.GetDailyRewardCard(cardRarity, rewardDay);
		float timer = 0f;
		while (!ServerData.Instance.gotDailyRewardCard) {
			timer += Time.deltaTime;
			if(timer >= 5f){
				break;
			}
			yield return null;
		}
		rewardCard = ServerData.Instance.dailyCard;
		// The flag and dailyCard are both reset so the next request starts clean.
		ServerData.Instance.gotDailyRewardCard = false;
		Util.hideLoading (null);

		// Staying under five seconds means the loop ended on the flag. Otherwise a random active
		// card of the same rarity stands in for the server's choice.
		if (timer < 5f) {
			Debug.Log ("Server Returned");
			rewardCard = ServerData.Instance.dailyCard;
			homeScreen.CreateRewardWindow (silverRewarded, goldRewarded, 0, false, rewardCard.objectID);
		} else {
			Debug.Log ("Server Never Returned. Picking random card");
			rewardCard = ServerData.Instance.GetRandomActiveCard(cardRarity);
			homeScreen.CreateRewardWindow (silverRewarded, goldRewarded, 0, false, rewardCard.objectID);
		}
		ServerData.Instance.dailyCard = null;
	}

	/// <summary>
	/// Waits until DailyReward reports that it has finished loading, then claims, and only after
	/// that clears the quest flag.
	/// </summary>
	IEnumerator ClaimFromDailyQuest () {
		while (!DailyReward.doneLoadingDailyReward) {
			yield return null;
		}
		ClaimDailyReward ();
		DailyReward.claimedFromDailyQuest = false;
	}
}
