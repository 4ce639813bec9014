using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Message dialog with one button (or two on the 2-button prefab). A button closes it and runs
/// that button's callback.
/// </summary>
public class GenericMsgScr : MonoBehaviour
{
	public Text messageText;
	public Button button;
	public Text buttonText;
	public Button button2;
	public Text button2Text;
	public bool destroyOnClose = false;

	UnityAction callback;
	UnityAction callback2;

	/// <summary>
	/// buttonLabel null or empty keeps the default "OK".
	/// </summary>
	public void init(string message, string buttonLabel = null, UnityAction onClose = null)
	{
		Show(message, buttonLabel, onClose);
		if (button2)
			button2.gameObject.SetActive(false);
	}

	/// <summary>
	/// Two buttons, for example ("Later", "Rate", onLater, onRate).
	/// </summary>
	public void init(string message, string buttonLabel, string button2Label, UnityAction onButton, UnityAction onButton2)
	{
		Show(message, buttonLabel, onButton);
		button2.gameObject.SetActive(true);
		button2Text.text = button2Label;
		callback2 = onButton2;
		button2.onClick.RemoveAllListeners();
		button2.onClick.AddListener(() => {
			callback = callback2;
			close();
		});
	}

	void Show(string message, string buttonLabel, UnityAction onClose)
	{
		gameObject.SetActive(true);
		messageText.text = message;
		buttonText.text = string.IsNullOrEmpty(buttonLabel) ? "OK" : buttonLabel;
		callback = onClose;
		callback2 = null;
		showButton(true);
		button.onClick.RemoveAllListeners();
		button.onClick.AddListener(close);
	}

	public void close()
	{
		// The callback is taken first: it may open this dialog again, or close it a second time.
		UnityAction action = callback;
		callback = callback2 = null;
		if (destroyOnClose)
			Destroy(gameObject);
		else
			gameObject.SetActive(false);
		if (action != null)
			action();
	}

	public void setDestroyOnClose(bool destroy)
	{
		destroyOnClose = destroy;
	}

	public void showButton(bool show)
	{
		button.gameObject.SetActive(show);
	}
}
