/*
 * Shows one expandable question-and-answer row: Init fills both texts and records whether the row
 * is last, and ShowAnswer toggles the answer's visibility.
 */
using UnityEngine;
using UnityEngine.UI;

public class QAManager : MonoBehaviour {

    public Text questionText;
    public Text answerText;
    public Button questionButton;
    public bool isLast;

    bool answerShown;

	// Use this for initialization
	void Start () {
	
	}

    public void Init(QuestionAnswers qa , bool isLast)
    {
        questionText.text = qa.question;
        answerText.text = qa.answer;
        this.isLast = isLast;
    }

    public void ShowAnswer()
    {
        if(!answerShown)
        {
            answerText.gameObject.SetActive(true);
        }
        else
        {
            answerText.gameObject.SetActive(false);
        }


        answerShown = !answerShown;

        // For the last row, after 0.1 seconds the enclosing ScrollRect is moved to the bottom,
        // since a normalized position of 0 is the bottom.
        if(isLast)
        {
            Invoke("MoveScrollRect" , 0.1f);
        }
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    void MoveScrollRect()
    {
        ScrollRect tempScroll = transform.parent.GetComponentInParent<ScrollRect>();

        if(tempScroll)
        {
            tempScroll.verticalNormalizedPosition = 0;
        }
    }
}
