/*
 * Holds one help question and answer read from a RestObject, together with its order and help
 * type; each missing key gets a fallback value.
 */
using UnityEngine;

public class QuestionAnswers : MonoBehaviour {

    public string question;
    public string answer;
    public int order;
    public int helpType;


    public QuestionAnswers(RestObject restObj)
    {
        if(restObj.ContainsKey("question"))
        {
            this.question = restObj.Get<string>("question");
        }
        else
        {
            this.question = "No Question Found!";
        }

        if(restObj.ContainsKey("answer"))
        {
            this.answer = restObj.Get<string>("answer");
        }
        else
        {
            this.answer = "No Answer Found!";
        }

        if(restObj.ContainsKey("order"))
        {
            this.order = restObj.Get<int>("order");
        }
        else
        {
            // -1 marks an order or help type that is absent from the record.
            this.order = -1;
        }

        if(restObj.ContainsKey("helpType"))
        {
            this.helpType = restObj.Get<int>("helpType");
        }
        else
        {
            this.helpType = -1;
        }
    }
}
