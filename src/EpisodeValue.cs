/*
 * Shows a countdown to an episode's end date and hides the timer's parent object when no time
 * remains.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class EpisodeValue : MonoBehaviour
{
	public int episodeValue;
	public Text episodeTimeText;

	// Use this for initialization
	void Start () {
	
	}
	
	public void setEpisodeTimerText(DateTime endDate){
		float remainingTime = Util.GetRemainingTimeInSeconds(endDate);
		// With time left, the parent is shown and Util.CountDown runs as a coroutine with
		// disableLockOnExpire as its callback.
		if(remainingTime > 0)
		{
			episodeTimeText.transform.parent.gameObject.SetActive(true);
			StartCoroutine(Util.CountDown(remainingTime, episodeTimeText, disableLockOnExpire));
		}
		else
		{
			disableLockOnExpire();
		}
	}

	void disableLockOnExpire()
	{
		episodeTimeText.transform.parent.gameObject.SetActive(false);
	}

	// Update is called once per frame
	void Update () {
	
	}
}
