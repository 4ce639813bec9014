/*
 * Fills one leaderboard row's rank, name and wins texts from a leaderboardMeta; classImage is left
 * unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class leaderboard_PlayerPanel : MonoBehaviour {


    public Text rankText;
    public Text playerNameText;
    public Text winsText;
    public Image classImage;

    
   public void FillPlayerData(leaderboardMeta data) {
        this.rankText.text = data.rank.ToString();
        this.playerNameText.text = data.playerName;
        this.winsText.text = data.wins.ToString();
    }

   
}
