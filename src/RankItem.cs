/// <summary>
/// A tournament leaderboard row: the same row as leaderboard_PlayerPanel, filled from a LeaderMeta.
/// </summary>
public class RankItem : leaderboard_PlayerPanel {

	public void init(LeaderMeta leader)
	{
		rankText.text = leader.rank.ToString();
		playerNameText.text = leader.username;
		winsText.text = leader.totalWins.ToString();
	}
}
