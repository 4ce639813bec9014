/*
 * Runs the main menu. On start it shows the build label and touches ServerData.Instance. It keeps
 * the main panel's buttons disabled until Values reports that server initialization is complete,
 * then hides the loading text. Handlers load scenes by index into Values.scenes, quit, reset the
 * tutorial flags, and toggle a sub-panel that scales open or closed vertically. Only one panel
 * animation runs at a time, because each toggle stops the previous coroutine through its stored
 * handle.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class MainMenu : MonoBehaviour {
    public Text loading;
    public Text versionObj;
    public RectTransform mainPanel;
    public RectTransform subPanel;

    private ServerData srvr;
    private bool dataLoaded;

    private string version = "B 93";
    private bool isSubPanelOpen = true;
    private Coroutine subPanelRoutine;

    void Start ()
    {
        versionObj.text = version;
        
        initServer();
        StartCoroutine(OnLoading ());
    }

    void Update ()
    {
    }

    IEnumerator OnLoading ()
    {
        // Collected once and reused after the wait, so the same buttons that were disabled are
        // enabled again.
        Button[] buttons = mainPanel.gameObject.transform.GetComponentsInChildren<Button>();
        foreach(Button button in buttons)
        {
            button.interactable = false;
        }
        // Polled once per frame; if initialization never completes, the buttons stay disabled.
        while(!Values.serverInitComplete())
        {
            yield return null;
        }

        dataLoaded = true;
        loading.gameObject.SetActive(false);

        foreach(Button button in buttons)
        {
            button.interactable = true;
        }
    }

    public void ChangeToScene (int sceneChange) {
        Util.loadScene(Values.scenes[sceneChange]);
    }

    public void Quit ()
    {
        Application.Quit();
    }

    public void initServer()
    {
        Debug.Log("Loading Server");
        srvr = ServerData.Instance;
    }

    public void OpenSubPanel()
    {
        // The flag starts true, so the first call flips it to false and runs Open, and the next
        // call runs Close.
        isSubPanelOpen = !isSubPanelOpen;
        if (!isSubPanelOpen)
        {
            // StopCoroutine by name matches only coroutines started by name, so the running one is
            // stopped by its handle.
            if (subPanelRoutine != null) StopCoroutine(subPanelRoutine);
            subPanelRoutine = StartCoroutine(Open());
        }
        else
        {
            if (subPanelRoutine != null) StopCoroutine(subPanelRoutine);
            subPanelRoutine = StartCoroutine(Close());
        }
    }

    IEnumerator Open()
    {
        subPanel.gameObject.SetActive(true);
        subPanel.localScale = new Vector3(1, 0, 1);
        // MoveTowards lands exactly on the target once it is within a step, so the float
        // comparison does end; at 5 units per second a full open takes 0.2 seconds.
        while (subPanel.localScale.y != 1)
        {
            subPanel.localScale = Vector3.MoveTowards(subPanel.localScale, Vector3.one, Time.deltaTime * 5f);
            yield return null;
        }
    }

    IEnumerator Close()
    {
        while (subPanel.localScale.y != 0)
        {
            subPanel.localScale = Vector3.MoveTowards(subPanel.localScale, new Vector3(1, 0, 1), Time.deltaTime * 5f);
            yield return null;
        }
        // Deactivated only after the scale reaches 0; Open activates it again before growing it.
        subPanel.gameObject.SetActive(false);
    }

    public void RestartTutorial()
    {
        ServerData.Instance.my_player.setTutorialState(ServerData.Instance.my_player.t_mainMenu);
        if (PlayerPrefs.HasKey("ActivateCCTutorial"))
            PlayerPrefs.DeleteKey("ActivateCCTutorial");
        if (PlayerPrefs.HasKey("ActivateBFCTutorial"))
            PlayerPrefs.DeleteKey("ActivateBFCTutorial");
        if (PlayerPrefs.HasKey("ActivateEnhanceTutorial"))
            PlayerPrefs.DeleteKey("ActivateEnhanceTutorial");
        if (PlayerPrefs.HasKey("ActivateEvolveTutorial"))
            PlayerPrefs.DeleteKey("ActivateEvolveTutorial");
    }
}
