using UnityEngine;
using UnityEngine.UI; 

public class leaderboards_UI : MonoBehaviour {

    // reference to server
    ServerData srvr;  

    // UI references
    public GameObject leaderboardPanel;              // this is the panel that arranges the vertical layout, should have vertical layout group component and content size fitter component 
    public GameObject playerPanel;
    bool dataLoaded = false;
    bool dataRetrieved =false;

	// Use this for initialization
	void Start () {
        srvr = ServerData.Instance;
	}

    // Update is called once per frame
    void Update () {
        // Requests the daily leaderboard once, only after all startup data is in.
        if(srvr.allStartupDataLoaded && !dataLoaded) {
            dataLoaded = true;
			srvr.LoadLeaderboards_Daily();
        }
        
        // Builds the panels once, on the first frame the list is non-empty; an empty leaderboard
        // never builds anything.
        if (srvr.my_player.leaderboard_DailyMeta.Count > 0 && !dataRetrieved)
        {
            dataRetrieved = true;
            LoadData();
         
        }
	}

	void LoadData () {
        // Rows are added in list order, so the layout group shows them in the order the server
        // returns.
        foreach (leaderboardMeta Data in srvr.my_player.leaderboard_DailyMeta) {
			
			GameObject newPlayer = (GameObject) Instantiate (playerPanel);
            newPlayer.transform.SetParent(leaderboardPanel.transform, false);
			leaderboard_PlayerPanel panelData = newPlayer.GetComponent<leaderboard_PlayerPanel>();

            panelData.FillPlayerData(Data);
		}
	}
}
