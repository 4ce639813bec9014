/*
 * Runs the expiry countdown for a limited collection. Init is called from
 * CollectionDetail.ActivateTimer; it works out the seconds left until expiredAt by server time and
 * starts Util.CountDown on this object's Text. When the countdown ends, the callback calls
 * HandleExpiredCollections on the owning detail.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class TimerScript : MonoBehaviour {

	public bool isTimer;
    public DateTime timer;
	public CollectionDetail collDetail;

	void Start () {
	}

	// Update is called once per frame
	void Update () {
	
	}

	void OnEnable () {
	}

   public void Init(CollectionsMeta collection, CollectionDetail collDetail) {
        isTimer = true;
        timer = collection.expiredAt;
		this.collDetail = collDetail;
		// isTimer was just set to true, so this block always runs.
		if (isTimer) {
			TimeSpan ts = timer.Subtract(ServerData.Instance.GetCurrentServerTime());
			float remainingTime = (float)ts.TotalSeconds;
            StartCoroutine(Util.CountDown(remainingTime, GetComponent<Text>(), ()=> {
				collDetail.HandleExpiredCollections(); 
			}, "expires in: ",false, null, true, true));
		}
    }

	void OnDisable () {
	}
}
