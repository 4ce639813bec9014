using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

// class to handle Power Ups Dropdown behaivor
public class powerUpsDropdown : MonoBehaviour 
{
    public enum GameType{
        matchThree = 0,
        memoryMatch
    }

    private ServerData srvr;

    public GameObject dividerPanel;
    public GameObject itemButton;
    public GameObject rectPanel;

    private bool isReady = false;
    private List<GameObject> elites = new List<GameObject>();
    private List<GameObject> commons = new List<GameObject>();
    public GameType gameType;

	void Start () 
    {
        srvr = ServerData.Instance;
	}
	
	void Update () 
    {
        // create list if it hasnt been and if there are power ups in the player`s list
        if(srvr.my_player.isValid && !isReady && (srvr.my_player.elitePowerUps.Count > 0 || srvr.my_player.commonPowerUps.Count > 0))
        {
            isReady = true;
            CreateDropDown();
        }
	}

    // Creates the power up drowdown with available power ups
    private void CreateDropDown()
    {
        // for elites
        int num = 0;
        // create and setup divider for elites
        GameObject m_dividerPanel = (GameObject)Instantiate(dividerPanel);
        m_dividerPanel.SetActive(true);
        m_dividerPanel.GetComponentInChildren<Text>().text = "elite";
        // SetParent keeps world space by default, which can change the scale, so local scales are
        // reset to one below.
        m_dividerPanel.transform.SetParent(rectPanel.transform);
        m_dividerPanel.transform.localScale = Vector3.one;
        foreach (RectTransform p in m_dividerPanel.GetComponentsInChildren<RectTransform>())
            p.localScale = Vector3.one;

        // create elite power up buttons
        foreach(int pUpId in srvr.my_player.elitePowerUps)
        {
            GameObject newButton = (GameObject)Instantiate(itemButton);
            // The name holds the button's index within its section, not pUpId. The click handler
            // parses it back, and the index restarts at 0 for commons, so _isElite tells the two
            // sections apart.
            newButton.name = num.ToString();
            newButton.SetActive(true);
            newButton.GetComponentInChildren<Text>().text = num.ToString();
            // newButton is declared inside the loop, so each listener captures its own button.
            newButton.GetComponent<Button>().onClick.AddListener(() => OnButtonPressUsePowerUp(newButton.name , true));

            //setup button
            newButton.transform.SetParent(rectPanel.transform);
            newButton.transform.localScale = Vector3.one;
            foreach (RectTransform p in newButton.GetComponentsInChildren<RectTransform>())
                p.localScale = Vector3.one;

            elites.Add(newButton);

            num++;
        }

        // for commons
        num = 0;

        // create and setup divider panel for commons
        m_dividerPanel = (GameObject)Instantiate(dividerPanel);
        m_dividerPanel.SetActive(true);
        m_dividerPanel.GetComponentInChildren<Text>().text = "common";
        m_dividerPanel.transform.SetParent(rectPanel.transform);
        m_dividerPanel.transform.localScale = Vector3.one;
        foreach (RectTransform p in m_dividerPanel.GetComponentsInChildren<RectTransform>())
            p.localScale = Vector3.one;

        // create common power up buttons
        foreach (int pUpId in srvr.my_player.commonPowerUps)
        {
            GameObject newButton = (GameObject)Instantiate(itemButton);
            newButton.name = num.ToString();
            newButton.SetActive(true);
            newButton.GetComponentInChildren<Text>().text = num.ToString();
            newButton.GetComponent<Button>().onClick.AddListener(() => OnButtonPressUsePowerUp(newButton.name, false));

            //setup button
            newButton.transform.SetParent(rectPanel.transform);
            newButton.transform.localScale = Vector3.one;
            foreach (RectTransform p in newButton.GetComponentsInChildren<RectTransform>())
                p.localScale = Vector3.one;

            commons.Add(newButton);

            num++;
        }
    }

    // gets called when a power up button is pressed, get the power up id that was pressed
    private void OnButtonPressUsePowerUp(string _val , bool _isElite)
    {
        // _val always comes from num.ToString(), so the parse succeeds.
        int pUpId = int.Parse(_val);
    }
}
