using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Shared helpers: scene loading, the phone's back button, countdowns, vectors, sorting layers,
/// analytics and the loading overlay.
/// </summary>
public static class Util
{
	//sorting layers (see tag manager); layersArray[n] is the name of layer n
	public static string sortingLayer2 = "Layer2";
	public static string sortingLayer3 = "Layer3";
	public static string sortingLayer4 = "Layer4";
	public static string sortingLayer5 = "Layer5";
	public static string sortingLayer6 = "Layer6";
	public static string sortingLayer7 = "Layer7";
	public static string sortingLayer9 = "Layer9";
	public static string[] layersArray = {"Default","Layer1","Layer2","Layer3","Layer4","Layer5","Layer6","Layer7","Layer8","Layer9"};
	// The reward card sits above the reward window (layer 5) with its children one layer up, the
	// particles above both; the foreground is the top layer.
	public static int l_rewardsObjects = 6;
	public static int l_rewardsParticles = 8;
	public static int l_foreground = 9;

	public static string backButtonLastScene;
	public static string backButtonCurrentScene;
	// Close actions of the open dialogs, newest last: the phone's back button runs the newest one.
	static List<UnityAction> backButtonActions = new List<UnityAction>();

	// Taps reach the game through its handlers, or as a touch on a named object (the start's "touch"): tapPressed
	// for one frame, tapHit the collider under it (no physics here to ray-cast).
	public static bool tapPressed;
	public static RaycastHit tapHit;

	static LoadingScript sceneLoading;

	public static void loadScene(string name)
	{
		backButtonLastScene = Application.loadedLevelName;
		backButtonCurrentScene = name;
		backButtonActions.Clear();
		SceneManager.LoadScene(name);
	}

	/// <summary>
	/// Battle scene for a quest (isPVP false) or against a player. A steal battle keeps
	/// my_player.chosenVictim; a quest battle has none.
	/// </summary>
	public static void loadBattleScene(bool isPVP)
	{
		Values.isBattlePVP = isPVP;
		if (!isPVP)
			ServerData.Instance.my_player.chosenVictim = null;
		loadScene(Values.scenes[Values.scn_battle]);
	}

	public static void LoadStealingBattle(ChosenVictimInfo victim)
	{
		ServerData.Instance.my_player.chosenVictim = victim;
		loadBattleScene(true);
	}

	public static void AddCloseDialogToBackButton(UnityAction closeAction)
	{
		backButtonActions.Add(closeAction);
	}

	// For close methods taking onX: the back button closes as the X button does.
	public static void AddCloseDialogToBackButton(UnityAction<bool> closeAction)
	{
		AddCloseDialogToBackButton(() => closeAction(true));
	}

	public static void ResetPhysicalBackButton()
	{
		if (backButtonActions.Count > 0)
			backButtonActions.RemoveAt(backButtonActions.Count - 1);
	}

	//###################################################
	//				TIME
	//###################################################

	/// <summary>
	/// Writes the time left into text every second, then calls callback at zero.
	/// </summary>
	public static IEnumerator CountDown(double seconds, Text text, UnityAction callback, string prefix = "", bool showDays = false, string suffix = null, bool showHours = true, bool showSeconds = true)
	{
		float end = Time.time + (float)seconds;
		while (Time.time < end)
		{
			if (text != null)
				text.text = prefix + TimeText(end - Time.time, showDays, showHours, showSeconds) + suffix;
			yield return new WaitForSeconds(1f);
		}
		if (text != null)
			text.text = prefix + TimeText(0, showDays, showHours, showSeconds) + suffix;
		if (callback != null)
			callback();
	}

	static string TimeText(double seconds, bool showDays, bool showHours, bool showSeconds)
	{
		long left = (long)Math.Ceiling(Math.Max(0, seconds));
		string s = string.Empty;
		if (showDays && left >= 86400)
		{
			s = left / 86400 + "d ";
			left %= 86400;
		}
		if (showHours)
		{
			s += (left / 3600).ToString("00") + ":";
			left %= 3600;
		}
		s += (left / 60).ToString("00");
		if (showSeconds)
			s += ":" + (left % 60).ToString("00");
		return s;
	}

	public static string CountDownNoRoutine(double seconds)
	{
		return TimeText(seconds, false, true, true);
	}

	/// <summary>
	/// Time left until endDate as text, or null once it has passed.
	/// </summary>
	public static string CountdownGenerator(DateTime endDate)
	{
		float left = GetRemainingTimeInSeconds(endDate);
		return left > 0 ? CountDownNoRoutine(left) : null;
	}

	public static float GetRemainingTimeInSeconds(DateTime endDate)
	{
		return (float)endDate.Subtract(ServerData.Instance.GetCurrentServerTime()).TotalSeconds;
	}

	/// <summary>
	/// How long ago time was, for example "5m ago".
	/// </summary>
	public static string CalculateTimeStamp(DateTime time)
	{
		TimeSpan ago = ServerData.Instance.GetCurrentServerTime().Subtract(time);
		if (ago.TotalMinutes < 1)
			return "just now";
		if (ago.TotalHours < 1)
			return (int)ago.TotalMinutes + "m ago";
		if (ago.TotalDays < 1)
			return (int)ago.TotalHours + "h ago";
		return (int)ago.TotalDays + "d ago";
	}

	//###################################################
	//				VALUES FROM THE SERVER CONSTANTS
	//###################################################

	// Rarity 10, 20, 30, 40 (common to legendary) sells for cardCostForSelling[0..3].
	public static int GetSilverValue(int rarity)
	{
		if (Values.cardCostForSelling.Count == 0)
			return 0;
		return Values.cardCostForSelling[Mathf.Clamp(rarity / 10 - 1, 0, Values.cardCostForSelling.Count - 1)];
	}

	// Levels carry over between stages, so each stage raises the cap by maxLevelPerStage.
	public static int GetMaxCardLevel(int stage)
	{
		return stage * Values.maxLevelPerStage;
	}

	// seasonLvlUnlock is indexed by season; a season it does not list has no level requirement.
	public static int getSeasonLevelUnlockValue(int season)
	{
		return season >= 0 && season < Values.seasonLvlUnlock.Count ? Values.seasonLvlUnlock[season] : 0;
	}

	// One letter per test, for example "P..." = PvP tutorial first.
	public static char GetABTestParam(string abTest, int index)
	{
		return abTest != null && index >= 0 && index < abTest.Length ? abTest[index] : '\0';
	}

	//###################################################
	//				LOGS AND ANALYTICS
	//###################################################

	public static void LogEvents(string eventName, Dictionary<string, object> properties = null)
	{
		if (!Values.IsAllowedToSendToAmplitude(eventName))
			return;
		if (properties == null)
			Amplitude.Instance.logEvent(eventName);
		else
			Amplitude.Instance.logEvent(eventName, properties);
	}

	public static void logD(string message)
	{
		Debug.Log(message);
	}

	public static void logR(object message)
	{
		Debug.Log(message);
	}

	//###################################################
	//				TOUCH
	//###################################################

	public static bool handleTouch()
	{
		return tapPressed;
	}

	public static void resetTouch()
	{
		tapPressed = false;
	}

	public static bool checkForHit(out RaycastHit hit, int distance)
	{
		hit = tapHit;
		return hit.collider != null;
	}

	//###################################################
	//				LOADING OVERLAY
	//###################################################

	public static void showLoading(Canvas canvas = null)
	{
		LoadingScript loading = GetLoading(canvas, true);
		loading.gameObject.SetActive(true);
		loading.LoadScreenOn();
	}

	public static void hideLoading(Canvas canvas = null)
	{
		LoadingScript loading = GetLoading(canvas, false);
		if (loading != null)
		{
			loading.LoadScreenOff();
			loading.gameObject.SetActive(false);
		}
	}

	// The "Loading" child of the canvas, or without a canvas the scene's own overlay.
	static LoadingScript GetLoading(Canvas canvas, bool create)
	{
		Transform t = canvas != null ? canvas.transform.Find("Loading") : (sceneLoading != null ? sceneLoading.transform : null);
		if (t == null && create)
		{
			t = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Utilities/Loading"))).transform;
			t.name = "Loading";
			if (canvas != null)
				t.SetParent(canvas.transform, false);
			else
				sceneLoading = t.GetComponent<LoadingScript>();
		}
		return t != null ? t.GetComponent<LoadingScript>() : null;
	}

	//###################################################
	//				VECTORS AND LAYOUT
	//###################################################

	// Moves obj along x and/or y in proportion to the screen aspect, from the 4:3 layout.
	public static void aspectPos(GameObject obj, bool x, bool y)
	{
		float ratio = ((float)Screen.width / Screen.height) / 1.33f;
		Vector3 pos = obj.transform.position;
		if (x)
			pos.x *= ratio;
		if (y)
			pos.y /= ratio;
		obj.transform.position = pos;
	}

	public static Vector3 AssignVec(GameObject obj, float x)
	{
		Vector3 v = obj.transform.position;
		return new Vector3(x, v.y, v.z);
	}

	public static Vector3 AssignVec(Vector3 v, float x, float y)
	{
		return new Vector3(x, y, v.z);
	}

	public static Vector3 AssignVecY(Vector3 v, float y)
	{
		return new Vector3(v.x, y, v.z);
	}

	public static Vector3 AssignVecZ(Vector3 v, float z)
	{
		return new Vector3(v.x, v.y, z);
	}

	// A copy of v moved by the given offsets.
	public static Vector3 CopyVec(Vector3 v, float x = 0f, float y = 0f, float z = 0f)
	{
		return new Vector3(v.x + x, v.y + y, v.z + z);
	}

	public static Vector3 CopyVecY(Vector3 v, float y)
	{
		return new Vector3(v.x, v.y + y, v.z);
	}

	/// <summary>
	/// Scales the window from one scale to the other over a quarter second, then calls onOpened.
	/// </summary>
	public static IEnumerator OpenWindowWithRect(RectTransform rect, Vector3 fromScale, Vector3 toScale, UnityAction onOpened)
	{
		for (float t = 0f; t < 1f; t += Time.deltaTime / 0.25f)
		{
			rect.localScale = Vector3.Lerp(fromScale, toScale, t);
			yield return null;
		}
		rect.localScale = toScale;
		if (onOpened != null)
			onOpened();
	}
}
