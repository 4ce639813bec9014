/// <summary>
/// One Facebook invite sent by the local player; the invitee fields stay empty until the invited
/// friend has joined.
/// </summary>
public class FacebookInviteMeta
{
	public string inviteeFacebookID;
	public string inviteeID = string.Empty;
	public string inviteeName;
	public bool goldClaimed;
	public RestObject inviteePO;
	public RestObject recordPO;
}
