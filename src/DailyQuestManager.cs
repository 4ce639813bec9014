using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// The daily quests window: one row per quest with its progress, claimable once complete, plus the
/// daily login reward when it is ready. A claimed quest pays the daily gold and silver and is
/// replaced by another quest from the server's dailyQuests, of a type no other open quest has;
/// quests are drawn anew at dailyQuestResetDate.
/// </summary>
public class DailyQuestManager : MonoBehaviour {

	public Transform questPanel;
	public Text resetTimerText;

	// Indexed by Values.dq_*; {0} is the amount to reach.
	static string[] questTexts = {"", "play {0} match-3 quests", "play {0} hidden object quests", "play {0} battle quests",
		"win {0} match-3 quests", "win {0} hidden object quests", "win {0} battle quests", "gain {0} level(s)",
		"evolve {0} card(s)", "enhance {0} card(s)", "use {0} potion(s)", "use {0} weapon(s)", "use {0} power-up(s)",
		"fight {0} pvp battle(s)", "win {0} pvp battle(s)", "spin the wheel {0} time(s)"};

	PlayerData player;
	HomeScreenManager homeScreen;

	/// <summary>
	/// afterClaim is true when the rows are rebuilt after a claim: the home screen's badge is then
	/// recounted, while a fresh window registers its back-button close and reset countdown.
	/// </summary>
	public void Init(List<DailyQuestsMeta> quests, List<int> progress, bool afterClaim)
	{
		player = ServerData.Instance.my_player;
		homeScreen = FindObjectOfType(typeof(HomeScreenManager)) as HomeScreenManager;
		foreach (Transform row in questPanel)
		{
			Destroy(row.gameObject);
		}

		for (int i = 0; i < quests.Count; i++)
		{
			int index = i;
			int amount = quests[i].amountCompleted;
			string text = quests[i].questType > 0 && quests[i].questType < questTexts.Length ? string.Format(questTexts[quests[i].questType], amount) : "daily quest";
			AddRow(text + "  " + Mathf.Min(progress[i], amount) + "/" + amount, progress[i] >= amount, () => ClaimQuest(index));
		}
		if (homeScreen != null)
		{
			AddRow("daily login reward", homeScreen.CanClaimDaily(), ClaimDailyReward);
			if (afterClaim)
			{
				homeScreen.CheckDailyQuest();
			}
		}

		if (!afterClaim)
		{
			Util.AddCloseDialogToBackButton(DestroyPanel);
			StartCoroutine(Util.CountDown(Util.GetRemainingTimeInSeconds(player.dailyQuestResetDate), resetTimerText, () => {
				resetTimerText.text = "new quests are ready";
			}, "new quests in "));
		}
	}

	void AddRow(string text, bool claimable, UnityEngine.Events.UnityAction claim)
	{
		GameObject row = (GameObject)Instantiate(Resources.Load("Prefabs/DailyQuest/DailyQuestRow"));
		row.transform.SetParent(questPanel, false);
		row.GetComponentInChildren<Text>().text = text;
		Button claimButton = row.GetComponentInChildren<Button>();
		claimButton.interactable = claimable;
		claimButton.onClick.AddListener(claim);
	}

	public void ClaimQuest(int index)
	{
		if (index < 0 || index >= player.dailyQuestMeta.Count || player.dailyQuestProgress[index] < player.dailyQuestMeta[index].amountCompleted)
		{
			return;
		}
		DailyQuestsMeta quest = player.dailyQuestMeta[index];
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("questType", quest.questType);
		Util.LogEvents(Values.al_dailyQuestClaim, parameters);

		player.AddGold(Values.dailyGold);
		player.AddSilver(Values.dailySilver);
		TopBar_Canvas topBar = FindObjectOfType(typeof(TopBar_Canvas)) as TopBar_Canvas;
		if (topBar)
		{
			topBar.ChangeGold();
			topBar.ChangeSilver();
		}

		int slot = player.RemoveDailyQuest(quest);
		new RestObject("dailyQuests").FindAsync(null, (bool success, List<RestObject> results, string error) => {
			List<DailyQuestsMeta> pool = new List<DailyQuestsMeta>();
			if (success)
			{
				foreach (RestObject row in results)
				{
					int type = row.Get<int>("questType");
					if (!player.dailyQuests.Contains(row.ObjectId) && !player.dailyQuestsDone.Contains(row.ObjectId)
					    && !player.dailyQuestMeta.Exists(q => q.questType == type))
					{
						DailyQuestsMeta newQuest = new DailyQuestsMeta();
						newQuest.objectId = row.ObjectId;
						newQuest.questType = type;
						newQuest.amountCompleted = row.Get<int>("amountCompleted");
						pool.Add(newQuest);
					}
				}
			}
			else
			{
				Debug.Log(error);
			}
			if (pool.Count > 0)
			{
				player.AddNewQuest(pool[Random.Range(0, pool.Count)], slot, quest.questType);
			}
			player.savePlayer();
			if (this != null)
			{
				Init(player.dailyQuestMeta, player.dailyQuestProgress, true);
			}
		});
	}

	/// <summary>
	/// Opens the daily reward window, which claims the reward itself once its list is ready.
	/// </summary>
	public void ClaimDailyReward()
	{
		if (homeScreen != null && homeScreen.CanClaimDaily())
		{
			DailyReward.claimedFromDailyQuest = true;
			homeScreen.OpenDailyReward();
			DestroyPanel();
		}
	}

	public void DestroyPanel()
	{
		Util.ResetPhysicalBackButton();
		Destroy(gameObject);
	}
}
