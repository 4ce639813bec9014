/// <summary>
/// Plain data holder for one chat entry: the sender's username, avatarObjectId, message text and a
/// moderator flag.
/// </summary>
public class ChatClass
{
	public string username;
	public string avatarObjectId;
	public string message;
	public bool isModerator;
}
