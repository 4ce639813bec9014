/*
 * Shows a yes/no prompt that fades in over about half a second and runs a caller's action on yes.
 * The object starts hidden until CreateButton is called, and pressing no clears every colour and
 * hides it again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class YesNoButton : MonoBehaviour
{
	public Button YesButton;
	public Button NoButton;
	public Text messageText;
	public Color panelColor;
	public Color yesColor;
	public Color noColor;

	UnityEngine.Events.UnityAction buttonAction;

	Image panelImage;

	public LoadingScript loadScreen;
	
	// Use this for initialization
	void Awake ()
	{
		panelImage = GetComponent<Image>();
		gameObject.SetActive(false);

		if(loadScreen)
		{
			loadScreen.gameObject.SetActive(false);
		}
	}
	
	public void OnButtonPressNo ()
	{
		foreach (Image img in GetComponentsInChildren<Image>())
		{
			img.color = Color.clear;
		}
		foreach (Text txt in GetComponentsInChildren<Text>())
		{
			txt.color = Color.clear;
		}
		YesButton.interactable = false;
		NoButton.interactable = false;
		panelImage.enabled = false;
		gameObject.SetActive(false);
	}

	public void OnButtonPressYes()
	{
		// The prompt stays open after yes; only the loading screen, if assigned, is shown over it.
		buttonAction();
		if(loadScreen)
		{
			loadScreen.gameObject.SetActive(true);
			loadScreen.LoadScreenOn();
		}
	}

	public void CreateButton(string message,UnityEngine.Events.UnityAction action)
	{
		gameObject.SetActive(true);
		buttonAction = action;
		messageText.text = message;
		StartCoroutine(ShowWindow());
		panelImage.enabled = true;
	}

	IEnumerator ShowWindow()
	{
		// Ten steps of 0.1 alpha, one every 0.05 seconds, and the buttons stay non-interactive
		// until the last. The panel follows only while the step is below its target alpha, so it
		// stops at the last step below that alpha.
		for (float i = 0; i < 1; i+=.1f)
		{
			Color white = new Color(1,1,1,i);
			Color black = new Color(0,0,0,i);
			foreach (Image img in GetComponentsInChildren<Image>())
			{
				if(img != panelImage && img != YesButton.image && img != NoButton.image)
				{
					img.color = white;
				
				}
			}
			foreach (Text txt in GetComponentsInChildren<Text>())
			{
				txt.color = black;
			}
			YesButton.image.color = new Color(yesColor.r,yesColor.g,yesColor.b,i);
			NoButton.image.color = new Color(noColor.r,noColor.g,noColor.b,i);

			if(i < panelColor.a)
			  panelImage.color = new Color(panelColor.r,panelColor.g,panelColor.b,i);

			yield return new WaitForSeconds(.05f);
		}
		YesButton.interactable = true;
		NoButton.interactable = true;
	}
}
