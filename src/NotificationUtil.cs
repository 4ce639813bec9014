using System.Collections.Generic;

/// <summary>
/// Keeps one collection notice per collection in the player's notifications, which the home
/// screen's news feed shows. A notice is found by the collection name its message carries inside
/// a color tag.
/// </summary>
public static class NotificationUtil
{
	public static void CheckAndCreateCollection(string collectionName, string message)
	{
		PlayerData player = ServerData.Instance.my_player;
		NotificationMeta noti = player.listOfNotis.Find(n => IsCollectionNoti(n, collectionName));
		if (noti == null)
		{
			noti = new NotificationMeta();
			noti.type = Values.n_collection;
			player.listOfNotis.Add(noti);
		}
		// A changed state (almost complete -> complete) replaces the message and counts as new.
		if (noti.message != message)
		{
			noti.message = message;
			noti.createdAt = ServerData.Instance.GetCurrentServerTime();
		}
	}

	public static void CheckAndRemoveCollectionNoti(string collectionName)
	{
		List<NotificationMeta> notis = ServerData.Instance.my_player.listOfNotis;
		foreach (NotificationMeta noti in notis.FindAll(n => IsCollectionNoti(n, collectionName)))
		{
			noti.DeleteNotification();
			notis.Remove(noti);
		}
	}

	static bool IsCollectionNoti(NotificationMeta noti, string collectionName)
	{
		return noti.type == Values.n_collection && noti.message != null && noti.message.Contains(">" + collectionName + "</color>");
	}
}
