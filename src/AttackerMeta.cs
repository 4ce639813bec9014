/// <summary>
/// A player who attacked the local player, with the notification that reported it.
/// </summary>
public class AttackerMeta
{
	public string objectID;
	public string name;
	public string avatarCardID;
	public RestObject notificationObject;
}
