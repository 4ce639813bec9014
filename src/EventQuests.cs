using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Button into the event season (season 0); shown only while that season exists and is not the
/// one on show.
/// </summary>
public class EventQuests : MonoBehaviour {

	private Action callback;

	public void init(Action callback)
	{
		this.callback = callback;
		GetComponent<Button>().onClick.AddListener(OnButtonPress);
	}

	public void checkShowButton()
	{
		ServerData srvr = ServerData.Instance;
		gameObject.SetActive(srvr.seasonsDict.ContainsKey(0) && srvr.my_player.seasonIdx != 0);
	}

	public void OnButtonPress()
	{
		if (callback != null)
		{
			callback();
		}
	}
}
