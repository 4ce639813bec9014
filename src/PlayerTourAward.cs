using System;

/// <summary>
/// A tournament reward the player has earned but not claimed yet.
/// </summary>
public class PlayerTourAward
{
	public int tourId;
	public DateTime endDate;
	public int rank;
	public int goldAward;
	public int silverAward;
	public string awardedCardId;
}
