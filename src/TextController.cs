/*
 * Shows the Text component's original text followed by the shared static Counter, and redraws it
 * when other code sets isUpdate.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextController : MonoBehaviour {
	public static int Counter = 0;
	public static bool isUpdate;
	
	private Text guiTxt;
	private string defaultString;
	
	void Start () {
		guiTxt = GetComponent<Text>();
		defaultString = guiTxt.text;
		UpdateText();
	}
	void Update () {
		if (isUpdate) {
			UpdateText();
			// The flag is cleared after a single refresh.
			isUpdate = false;
		}
	}
	public void UpdateText() {
		guiTxt.text = defaultString + TextController.Counter;
	}
}
