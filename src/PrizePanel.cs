using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One prize tier of the tournament: its ranks, gold, silver, card and other awards. Once the
/// tournament is over, the tier holding the player's rank is marked.
/// </summary>
public class PrizePanel : MonoBehaviour {

	public Text rankText;
	public Text goldText;
	public Text silverText;
	public Text otherText;
	public Image cardImage;
	public GameObject yourPrize;

	public void Init(TournamentAwardMeta award, bool tournamentOver)
	{
		// A bottom of 0 or below is open-ended, as in HomeScreenManager.CheckTournamentAwards.
		if (award.rankTierBottom <= 0)
			rankText.text = "rank " + award.rankTierTop + "+";
		else if (award.rankTierBottom == award.rankTierTop)
			rankText.text = "rank " + award.rankTierTop;
		else
			rankText.text = "rank " + award.rankTierTop + " - " + award.rankTierBottom;

		goldText.text = award.goldReward.ToString();
		silverText.text = award.silverReward.ToString();
		otherText.text = award.otherAwardText ?? string.Empty;

		cardImage.gameObject.SetActive(award.cardIdRewards.Count > 0);
		if (award.cardIdRewards.Count > 0 && ServerData.Instance.cardsMetaList.ContainsKey(award.cardIdRewards[0]))
		{
			ServerData.Instance.cardsMetaList[award.cardIdRewards[0]].loadImageToSprite(null, cardImage);
		}

		TourServerData tour = ServerData.Instance.tourServerData;
		int rank = tour.playerRank;
		yourPrize.SetActive(tournamentOver && tour.tourUserMeta != null && rank >= award.rankTierTop
			&& (award.rankTierBottom <= 0 || rank <= award.rankTierBottom));
	}
}
