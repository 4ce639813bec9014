using System.Collections.Generic;

/// <summary>
/// Stands in for the phone's local notifications: nothing is shown here; cancelled ids
/// (Values.ln_*) are kept in cancelledIds.
/// </summary>
public static class LocalNotificationUtil
{
	public static List<int> cancelledIds = new List<int>();

	public static void CancelLocalNotification(int id)
	{
		cancelledIds.Add(id);
	}
}
