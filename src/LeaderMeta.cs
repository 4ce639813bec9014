/*
 * Holds one leaderboard row: rank, username, win and loss totals, user id.
 */
using UnityEngine;

public class LeaderMeta {
	public int rank;
	public string username;
	public int totalWins;
    public int totalLosses;
    public string userId;
}
