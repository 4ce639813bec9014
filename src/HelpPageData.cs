/*
 * Sorts a raw list of help entries into six lists of FAQ items, one per help section.
 */
using System.Collections.Generic;

public class HelpPageData
{
    public List<QuestionAnswers> homeScreenFAQList = new List<QuestionAnswers>();
    public List<QuestionAnswers> battleFAQList = new List<QuestionAnswers>();
    public List<QuestionAnswers> match3FAQList = new List<QuestionAnswers>();
    public List<QuestionAnswers> memoryFAQList = new List<QuestionAnswers>();
    public List<QuestionAnswers> tournamentFAQList = new List<QuestionAnswers>();
    public List<QuestionAnswers> myDeckFAQList = new List<QuestionAnswers>();

    /// <summary>
    /// Each element must be a Dictionary&lt;string, object&gt;. It is wrapped in a RestObject and
    /// parsed into a QuestionAnswers. Its helpType is then matched against the Values.hp_*
    /// constants, and the item goes to the matching list. Entries whose type matches no section are
    /// dropped, and each list keeps the order of the input. An empty input leaves all six lists
    /// empty.
    /// </summary>
    public HelpPageData (List<object> faqList)
    {
        homeScreenFAQList = new List<QuestionAnswers>();	
        battleFAQList = new List<QuestionAnswers>();
        match3FAQList = new List<QuestionAnswers>();
        memoryFAQList = new List<QuestionAnswers>();
        tournamentFAQList = new List<QuestionAnswers>();
        myDeckFAQList = new List<QuestionAnswers>();
        	
	    foreach (object obj in faqList) {
		    RestObject rObj = new RestObject(obj as Dictionary<string, object>);
            QuestionAnswers qA = new QuestionAnswers (rObj);

            if (qA.helpType == Values.hp_homeScreen) {
                homeScreenFAQList.Add (qA);
            } else if (qA.helpType == Values.hp_battle) {
                battleFAQList.Add (qA);
            } else if (qA.helpType == Values.hp_match3) {
                match3FAQList.Add (qA);
            } else if (qA.helpType == Values.hp_memory) {
                memoryFAQList.Add (qA);
            } else if (qA.helpType == Values.hp_tournament) {
                tournamentFAQList.Add (qA);
            } else if (qA.helpType == Values.hp_myDeck) {
                myDeckFAQList.Add (qA);
            }			
	    }
    }
}
