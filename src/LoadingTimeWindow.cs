/*
 * Shows a panel listing how long each startup load and processing step took, read from the
 * ServerData singleton. Init makes the panel visible and rebuilds its text from the current
 * values. CloseWindow only hides the panel, so Init must run again to show fresh figures.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingTimeWindow : MonoBehaviour {
	public Text loadingTimeText;

	/// <summary>
	/// Sum of the same twelve timings listed in the text, recalculated on each Init call.
	/// </summary>
	float totalLoadingTime;

	public void Init(){
		gameObject.SetActive (true);
		// Includes both server and processing times, for example config 0.50 plus meta data 1.25
		// with the rest zero gives 1.75.
		totalLoadingTime = ServerData.Instance.configLoadingTime + ServerData.Instance.metaDataLoadingTime + ServerData.Instance.playerDataLoadingTime + ServerData.Instance.friendListLoadingTime + ServerData.Instance.dailyNewsLoadingTime + ServerData.Instance.fbLoadingTime + ServerData.Instance.constantLoadingTime + ServerData.Instance.storeLoadingTime + ServerData.Instance.featuresLoadingTime + ServerData.Instance.tournamentLoadingTime + ServerData.Instance.metaDataProcessingTime + ServerData.Instance.playerDataProcessingTime;
		// The "0.00" format rounds each value to two decimals, so 1.257 shows as "1.26".
		loadingTimeText.text = "Config:      "+ServerData.Instance.configLoadingTime.ToString("0.00")+
			"\nMeta Data Server:   "+ServerData.Instance.metaDataLoadingTime.ToString("0.00")+
			"\nMeta Data Process: "+ServerData.Instance.metaDataProcessingTime.ToString("0.00")+
			"\nPlayer Data Server: "+ServerData.Instance.playerDataLoadingTime.ToString("0.00")+
			"\nPlayer Data Process: "+ServerData.Instance.playerDataProcessingTime.ToString("0.00")+
			"\nFriend list: "+ServerData.Instance.friendListLoadingTime.ToString("0.00")+
			"\nDaily News:  "+ServerData.Instance.dailyNewsLoadingTime.ToString("0.00")+
			"\nFacebook:    "+ServerData.Instance.fbLoadingTime.ToString("0.00")+
			"\nConstant:    "+ServerData.Instance.constantLoadingTime.ToString("0.00")+
			"\nStore:       "+ServerData.Instance.storeLoadingTime.ToString("0.00")+
			"\nFeatures:    "+ServerData.Instance.featuresLoadingTime.ToString("0.00")+
			"\nTournament:  "+ServerData.Instance.tournamentLoadingTime.ToString("0.00")+
			"\nTOTAL:       "+totalLoadingTime.ToString("0.00");
	}

	public void CloseWindow(){
		gameObject.SetActive (false);
	}
}
