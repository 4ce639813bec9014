using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Stands in for the Google Play Games service (sign-in, leaderboards, achievements): there is no
/// Play Games account here, so sign-in signs nobody in, the leaderboard and achievement screens
/// show nothing, and achievement reports are kept in reportedAchievements.
/// </summary>
public static class GameCenterUtil
{
	public static List<KeyValuePair<string, float>> reportedAchievements = new List<KeyValuePair<string, float>>();

	public static void GPGSignIn()
	{
		Debug.Log("Play Games sign-in: service not available, nobody signed in");
	}

	public static void ShowLeaderboard()
	{
	}

	public static void LoadAchievement()
	{
	}

	public static void ReportAchievement(string achievementId, float progress)
	{
		reportedAchievements.Add(new KeyValuePair<string, float>(achievementId, progress));
	}
}
