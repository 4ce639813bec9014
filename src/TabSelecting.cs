/*
 * Switches the deck builder between the character, abilities and artifacts tabs. Each tab method
 * activates its own panel group and deactivates the other two, points the top and bottom
 * ScrollRects at that group's panels, and colours the tab labels. It also records the active panel
 * names in static strings, shows that tab's tutorial step in tutorial mode if it has not been
 * shown, and asks deckBuilderRef to load the tab's images. Awake caches the panel RectTransforms
 * and starts on the character tab.
 */
using UnityEngine;
using UnityEngine.UI;

public class TabSelecting : MonoBehaviour {

    /// <summary>
    /// Element 0 of each array is the top scroll content and element 1 is the bottom one, so each
    /// array needs at least two entries. Every element is toggled with its tab.
    /// </summary>
    public GameObject[] characterPanels, abilitiesPanels, artifactsPanels;

    public ScrollRect topScrollPanel, botScrollPanel;

    public Color activeColor, inactiveColor;

    public Text characterText, abilitiesText, artifactsText;

    RectTransform characterPanelRect, abilitiesPanelRect, artifactsPanelRect;
    RectTransform topCharacterPanelRect, topAbilitiesPanelRect, topArtifactsPanelRect;

    bool debugMode = false;
    MyCardTutorial tutorial;
    DeckBuilder deckBuilder;
    public DeckBuilder deckBuilderRef;
    /// <summary>
    /// Static names of the active tab's panels, reset to the character tab in Awake and changed by
    /// each tab method, so other code can read them without a reference to this component.
    /// </summary>
    public static string currentScrollPanelName;
    public static string currentTopPanelName;

    GameSound sounds;

    void Awake() {
        currentScrollPanelName = "Character Scroll Panel";
        currentTopPanelName = "Character PanelDeck";

        topCharacterPanelRect = characterPanels[0].GetComponent<RectTransform>();
        topAbilitiesPanelRect = abilitiesPanels[0].GetComponent<RectTransform>();
        topArtifactsPanelRect = artifactsPanels[0].GetComponent<RectTransform>();

        characterPanelRect = characterPanels[1].GetComponent<RectTransform>();
        abilitiesPanelRect = abilitiesPanels[1].GetComponent<RectTransform>();
        artifactsPanelRect = artifactsPanels[1].GetComponent<RectTransform>();

        // Only the ScrollRect contents are set here. The panels' active states stay as laid out in
        // the scene until a tab method runs.
        topScrollPanel.content = topCharacterPanelRect;
        botScrollPanel.content = characterPanelRect;

        if (Values.music == null) {
            debugMode = true;
        }
    }

    void Start() {
        tutorial = this.gameObject.GetComponent<MyCardTutorial>();
        deckBuilder = this.gameObject.GetComponent<DeckBuilder>();

        if (GameObject.Find("soundObj") != null){
            sounds = GameObject.Find("soundObj").GetComponent<GameSound>();
        }
    }

    public void CharacterTab() {

        if (sounds){sounds.PlayTabSound();}

        // Fetches the DeckBuilder if a tab is pressed before Start has cached it.
        if (deckBuilder == null) {
            deckBuilder = this.gameObject.GetComponent<DeckBuilder>();
        }

        currentScrollPanelName = "Character Scroll Panel";
        currentTopPanelName = "Character PanelDeck";
        foreach (GameObject go in characterPanels) {
            go.SetActive(true);
        }

        foreach (GameObject go in abilitiesPanels) {
            go.SetActive(false);
        }

        foreach (GameObject go in artifactsPanels) {
            go.SetActive(false);
        }

        ChangeScrollPanel(topCharacterPanelRect, characterPanelRect);

        characterText.color = activeColor;
        abilitiesText.color = inactiveColor;
        artifactsText.color = inactiveColor;

        if (DeckBuilder.isTutorialModeOn) {
            // The tutorial component is looked up again on each press, and its step is shown only
            // while charShown is false.
            tutorial = this.gameObject.GetComponent<MyCardTutorial>();
            if (!tutorial.charShown) {
                tutorial.ShowCharacterTabTutorial();
            }
        }
		// Images load after the panel switch, through the inspector-assigned deckBuilderRef rather
		// than the component fetched above.
		deckBuilderRef.LoadCharactersImages ();
    }

	public void AbilitesTab(){

        if (sounds){sounds.PlayTabSound();}

        if (deckBuilder == null) {
            deckBuilder = this.gameObject.GetComponent<DeckBuilder>();
        }

        currentScrollPanelName = "Abilities Scroll Panel";
        currentTopPanelName = "Abilities PanelDeck";
        foreach (GameObject go in characterPanels) {
            go.SetActive(false);
        }

        foreach (GameObject go in abilitiesPanels) {
            go.SetActive(true);
        }

        foreach (GameObject go in artifactsPanels) {
            go.SetActive(false);
        }

        ChangeScrollPanel(topAbilitiesPanelRect, abilitiesPanelRect);

        characterText.color = inactiveColor;
        abilitiesText.color = activeColor;
        artifactsText.color = inactiveColor;

        if (DeckBuilder.isTutorialModeOn) {
            tutorial = this.gameObject.GetComponent<MyCardTutorial>();
            if (!tutorial.abiShown) {
                tutorial.ShowAbilitiesTabTutorial();
            }
        }
		deckBuilderRef.LoadAbilitiesImages ();
    }

	public void ArtifactsTab(){

        if (sounds){sounds.PlayTabSound();}

        if (deckBuilder == null) {
            deckBuilder = this.gameObject.GetComponent<DeckBuilder>();
        }

        currentScrollPanelName = "Artifacts Scroll Panel";
        currentTopPanelName = "Artifacts PanelDeck";
        foreach (GameObject go in characterPanels) {
            go.SetActive(false);
        }

        foreach (GameObject go in abilitiesPanels) {
            go.SetActive(false);
        }

        foreach (GameObject go in artifactsPanels) {
            go.SetActive(true);
        }

        ChangeScrollPanel(topArtifactsPanelRect, artifactsPanelRect);

        characterText.color = inactiveColor;
        abilitiesText.color = inactiveColor;
        artifactsText.color = activeColor;
        if (DeckBuilder.isTutorialModeOn) {
            tutorial = this.gameObject.GetComponent<MyCardTutorial>();
            if (!tutorial.artShown) {
                tutorial.ShowArtifactTabTutorial();
            }
        }
		deckBuilderRef.LoadArtifactImages ();
    }

    /// <summary>
    /// Both contents are replaced together so that dragging either ScrollRect moves the panels of
    /// the tab now shown.
    /// </summary>
    void ChangeScrollPanel(RectTransform topPanel, RectTransform botPanel) {
        topScrollPanel.content = topPanel;
        botScrollPanel.content = botPanel;
    }
}
