/*
 * Fills a profile panel from the shared player record and runs a username change. Update waits
 * until the player record is valid, then calls init once, which writes the name, lock count, card
 * count over inventory slots, power-up counts and Facebook picture. OnButton_ChangeName sends the
 * typed name to the server for validation and locks the input field. The result comes back through
 * the static flags isNameValid and isNameInvalid, which Update reads on a later frame. On success
 * Update stores the name, refreshes the top bar and disconnects a connected chat client.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ProfilePanel : MonoBehaviour
{
	ServerData srvr;
	public Text[] match3Totals;
	public Text[] memTotals;
	public Text lockTotal;
	public Text cardTotal;
	public Text username;

	bool isReady;

	public GameObject nameObject;
	public InputField nameInputField;
	public Button nameYesButton;

	public GameObject nameTakenObject;

	/// <summary>
	/// Update reads and clears each flag on the frame it finds it set, so each result is handled
	/// once.
	/// </summary>
	public static bool isNameValid;
	public static bool isNameInvalid;

	GameSound sounds;
	public TopBar_Canvas topBar;
	public Image facebookImage;
  
	public void init ()
	{
		isNameValid = false;
		isNameInvalid = false;
		srvr = ServerData.Instance;
		if (GameObject.Find ("soundObj") != null) {
			sounds = GameObject.Find ("soundObj").GetComponent<GameSound> ();
		}
		username.text = srvr.my_player.username;
		lockTotal.text = srvr.my_player.locks.ToString ();
		cardTotal.text = srvr.my_player.GetCardTotal ().ToString () + "/" + ServerData.Instance.my_player.inventorySlot;

		// The Yes button is enabled only when the text is non-empty and differs from the current
		// name; for example, with the name "abc", typing "abc" disables it.
		nameInputField.onValueChange.AddListener (delegate(string a) {
			if (nameInputField.text == srvr.my_player.username || nameInputField.text == string.Empty) {
				nameYesButton.interactable = false;
			} else {
				nameYesButton.interactable = true;
			}
			return;
		});

			// One index runs through the elite values and then the common values, so match3Totals
			// needs as many entries as both lists together; 2 elite and 3 common values fill
			// entries 0 to 4.
			int i = 0;

			foreach (var value in srvr.my_player.m3ElitePowerUps) {
				match3Totals [i].text = value.ToString ();
				i++;

			}

			foreach (var value in srvr.my_player.m3CommonPowerUps) {
				match3Totals [i].text = value.ToString ();
				i++;

			}
			// Reset so that the memory totals start again at slot 0.
			i = 0;
			foreach (var value in srvr.my_player.memElitePowerUps) {
				memTotals [i].text = value.ToString ();
				i++;
			}

			foreach (var value in srvr.my_player.memCommonPowerUps) {
				memTotals [i].text = value.ToString ();
				i++;
			}
			if (srvr.my_player.fb_loggedIn) {
				facebookImage.gameObject.SetActive(true);
				if (srvr.my_player.fb_ProfilePictureSprite != null) {
					facebookImage.sprite = srvr.my_player.fb_ProfilePictureSprite;
				}
			} else {
				facebookImage.gameObject.SetActive(false);
			}
		transform.parent.GetComponent<Canvas> ().sortingOrder = 10;
	}

	void Update ()
	{
		// The isReady guard stops init from running every frame, which would add another
		// value-change listener on each call.
		if (ServerData.Instance.my_player.isValid && !isReady) {
			isReady = true;
			init ();
		}

		if (isNameValid) {
			isNameValid = false;
			srvr.my_player.setUserName (nameInputField.text);
			nameInputField.interactable = true;
			nameTakenObject.SetActive (false);
			nameObject.SetActive (false);
			username.text = srvr.my_player.username;
			topBar.ChangeName ();

			if(ServerData.Instance.chatConnected)
			{
				ServerData.Instance.canDisconnectChat = true;
				ServerData.Instance.chatClient.Disconnect();
			}

		}

		// Only the warning is shown and the field re-enabled, so the player can try another name.
		if (isNameInvalid) {
			isNameInvalid = false;
			nameTakenObject.SetActive (true);
			nameInputField.interactable = true;
		}

	}

	public void OnButton_EditName ()
	{
		// Setting the text fires the value-change listener when the text changes, and that
		// listener disables Yes while the text equals the current name.
		nameInputField.text = srvr.my_player.username;
	}

	public void OnButton_ChangeName ()
	{
		if (sounds) {
			sounds.PlayButtonSound ();
		}
		srvr.ValidateUsername (nameInputField.text);
		// The field stays locked until Update handles one of the result flags.
		nameInputField.interactable = false;
		nameTakenObject.SetActive (false);
	}
}
