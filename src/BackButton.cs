using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scene's back button ("backBtn"). Quests go back to the episode list, the match-3 and memory
/// quests to the quest map; battles, the spinner and the card screens go back to the scene they
/// came from; everything else goes to the home screen.
/// </summary>
public class BackButton : MonoBehaviour {

	void Start()
	{
		Button button = GetComponent<Button>();
		if (button != null)
		{
			button.onClick.AddListener(backButtonLogic);
		}
	}

	public static void backButtonLogic()
	{
		string current = Application.loadedLevelName;
		string last = Util.backButtonLastScene;
		string target = Values.scenes[Values.scn_homeScreen];

		if (current == Values.scenes[Values.scn_quests])
		{
			target = Values.scenes[Values.scn_epiSelection];
		}
		else if (current == Values.scenes[Values.scn_match3] || current == Values.scenes[Values.scn_memory])
		{
			target = Values.scenes[Values.scn_quests];
		}
		else if ((current == Values.scenes[Values.scn_battle] || current == Values.scenes[Values.scn_wheelOfFortune]
		          || current == Values.scenes[Values.scn_evolveScreen] || current == Values.scenes[Values.scn_enhanceScreen])
		         && !string.IsNullOrEmpty(last) && last != current && last != Values.scenes[Values.scn_battle]
		         && last != Values.scenes[Values.scn_match3] && last != Values.scenes[Values.scn_memory])
		{
			// A quest battle returns to the quest map, a PvP one to the PvP or tournament menu, a
			// steal to the collections.
			target = last;
		}
		Util.loadScene(target);
	}
}
