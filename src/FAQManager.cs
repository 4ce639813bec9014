/*
 * Opens the FAQ window with a grow animation and, once it has fully opened, fills its scroll list
 * with one question-and-answer panel per entry. It also registers the device back button to close
 * it, and on close it tells the HelpButton.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class FAQManager : MonoBehaviour {
	public RectTransform rectTrans;
	public GameObject scrollPanel;
	public Text comingSoonText;
	private ServerData server;
	private Vector3 initialScale = new Vector3(1f, 0.05f, 1f);
	private Vector3 fullScale = new Vector3(1f, 1f, 1f);

	// Use this for initialization
	void Start () {
	
	}

	public void Init(List<QuestionAnswers> faqList){
		server = ServerData.Instance;
		Util.AddCloseDialogToBackButton(()=>{CloseButton();});
		// The window scales vertically from 5% to full height, and the panels are only created in
		// the completion callback.
		StartCoroutine(Util.OpenWindowWithRect(rectTrans,initialScale, fullScale,()=>{CreateQAPanels(faqList);}));
	}

	public void CreateQAPanels(List<QuestionAnswers> faqList){
		Debug.Log (faqList.Count);
		if (faqList.Count > 0) {
			int i = 0;
			bool isListEnd = false;
			foreach (QuestionAnswers faq in faqList) {
				GameObject newFAQ = (GameObject)Instantiate (Resources.Load<GameObject> ("Prefabs/HomeScreen/Q&APanel"));
				newFAQ.transform.SetParent (scrollPanel.transform, false);
				// Only the final entry is passed isListEnd = true, so QAManager can treat the last
				// panel differently.
				if (i == faqList.Count - 1) {
					isListEnd = true;
				}
				newFAQ.GetComponent<QAManager> ().Init (faq, isListEnd);
				++i;
			}
		} else {
			// An empty list shows the coming-soon text in place of the scroll area.
			comingSoonText.gameObject.SetActive (true);
			scrollPanel.gameObject.SetActive (false);
		}
	}

	public void FillInText(string text){

	}


	public void CloseButton(){
		Util.ResetPhysicalBackButton();
		// The HelpButton is looked up by type after Destroy is called. Destroy takes effect at the
		// end of the frame, so the rest of this method still runs.
		Destroy(this.gameObject);
		HelpButton helpButton = (HelpButton)FindObjectOfType(typeof(HelpButton));
		
		if(helpButton)
		{
			helpButton.CloseFAQ();
		}
	}

	public void MoveScrollPanelToBottom(){
		ScrollRect scrollRect = scrollPanel.GetComponentInParent<ScrollRect>();
		
		if (scrollRect) {
			// In a ScrollRect a normalized vertical position of 0 is the bottom edge.
			scrollRect.verticalNormalizedPosition = 0f;
		}
	}
}
