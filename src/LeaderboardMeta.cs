using UnityEngine;

/// <summary>
/// Plain holder for one leaderboard row; it stores values and has no behaviour of its own.
/// </summary>
public class leaderboardMeta : MonoBehaviour
{
	/*** fields ***/
	
	/// <summary>
	/// The rank.
	/// </summary>
	public int rank;
	
	/// <summary>
	/// The name of the player.
	/// </summary>
	public string playerName;

    public int classId;

    ///<summary>
    ///The number of Wins for player.
	///</summary>
    public int wins;	
	
	/// <summary>
	/// The identifier of the player.
	/// </summary>
	public string playerId;
}
