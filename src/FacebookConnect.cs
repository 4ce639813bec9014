using System.Collections.Generic;
using Facebook.Unity;

/// <summary>
/// The game's Facebook helper (ServerData.FB_connect): logs the player in and brags about a new
/// avatar. Without a signed-in Facebook user the player stays a guest.
/// </summary>
public class FacebookConnect
{
	public void init()
	{
		FB.LogInWithReadPermissions(new List<string>() { "public_profile", "email", "user_friends" }, OnLogin);
	}

	void OnLogin(ILoginResult result)
	{
		PlayerData player = ServerData.Instance.my_player;
		if (!FB.IsLoggedIn || !result.ResultDictionary.ContainsKey("user_id"))
		{
			UnityEngine.Debug.Log("Facebook login failed: " + (result.Cancelled ? "cancelled" : result.Error));
			return;
		}
		player.fb_loggedIn = true;
		player.fb_id = result.ResultDictionary["user_id"].ToString();
		player.platformFB = "facebook";
		ServerData.Instance.facebookAddToUser = true;
		ServerData.Instance.LoadFBPicture(player.fb_id, null);
	}

	/// <summary>
	/// Shares the player's new avatar with Facebook friends; a player not logged in is asked to log
	/// in first.
	/// </summary>
	public void Brag_NewAvatar()
	{
		PlayerData player = ServerData.Instance.my_player;
		if (!FB.IsLoggedIn)
		{
			init();
			return;
		}
		CardMeta avatar = player.getAvatarMeta();
		FB.AppRequest(player.username + " has chosen " + (avatar != null ? avatar.name : "a new avatar") + " in the Demimonde. Join the fight!",
			null, null, null, null, string.Empty, "My new avatar", null);
		Util.LogEvents(Values.al_facebookShare);
	}
}
