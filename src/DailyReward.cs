/*
 * Builds the daily reward strip. Init clears mainPanel's children, compares server time with the
 * player's last received date, resets the consecutive-claim count after a gap, then spawns one
 * reward panel per slot. The static doneLoadingDailyReward flag is false while Init runs and true
 * once it finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class DailyReward : MonoBehaviour {

	private float secondsInDay = 86400f;

	public GameObject mainPanel;
	public static bool claimedFromDailyQuest;
	public static bool doneLoadingDailyReward;
	public static bool justClaimed = false;

	void Start () {

		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void Init(int amount){
		doneLoadingDailyReward			=	false;

		PlayerData currentPlayer = ServerData.Instance.my_player;

		foreach(Transform _go in mainPanel.transform)
		{

			GameObject.Destroy(_go.gameObject);
		}
		gameObject.SetActive(true);

		DateTime currentTime = ServerData.Instance.GetCurrentServerTime();
		DateTime compTime = currentPlayer.dailyReceivedDate;

		// A stored date whose year is below this threshold is replaced by one two days back, so
		// the gap check below resets the streak.
		if (compTime.Year < 2015)
		{
			compTime = currentTime.AddSeconds((int)(-2 * secondsInDay));

			currentPlayer.dailyReceivedDate = compTime;
			currentPlayer.savePlayer ();

		}

		TimeSpan diff = currentTime.Subtract (compTime);
		// Integer division counts whole days. 100000 seconds gives 1, which keeps the streak,
		// while 172800 gives 2 and resets it.
		int elapsedTimeDays	=	(int)diff.TotalSeconds / (int)secondsInDay;

		if(elapsedTimeDays > 1){
			currentPlayer.consDailyReceived = 0;
			currentPlayer.savePlayer ();
		}

		int current	=	currentPlayer.consDailyReceived;
		for(int x = 0; x < amount; x++){
			bool isClaimable = false;
			GameObject dRP = Instantiate(Resources.Load<GameObject>("Prefabs/HomeScreen/DailyRewardPanel"));
			
			dRP.transform.SetParent(mainPanel.transform, false);
			// With consDailyReceived at 3, slots 0 to 2 are marked claimable.
			if(x < current){
				isClaimable = true;
			}
			dRP.GetComponent<DailyRewardPanel>().Init(x, isClaimable);
		}
		doneLoadingDailyReward	=	true;

	}

	public void DestroyPanel(){
		Destroy (gameObject);
	}
}
