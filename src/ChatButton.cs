using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


/// <summary>
/// Opens the chat panel inside a given panel and initialises it once its slide-in has finished.
/// </summary>
public class ChatButton : MonoBehaviour
{
    public GameObject backButton;
    public GameObject arrowLeft;
    public GameObject arrowRight;
    public Canvas mainCanvas;
    public GameObject chatNotification;

    GameObject chatPanel;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// This is used for the Map screen Episode Selection
    /// This pushes the map to the back and instantiates the map at the top
    /// Map is rendered slightly smaller
    /// Map can be revised in the ChatManager.cs
    /// </summary>
    public void OpenChat(GameObject mainPanel)
    {
        StartCoroutine(OpenChatWindow(mainPanel));
    }

    public IEnumerator OpenChatWindow(GameObject mainPanel)
    {      
        chatNotification.SetActive(false);
        GameObject chatPanelObj = Instantiate(Resources.Load<GameObject>("Prefabs/Chat/Chat Panel")) as GameObject;
        chatPanel = chatPanelObj;
        chatPanelObj.transform.SetParent(mainPanel.transform, false);

        ChatManager chatManager = chatPanelObj.GetComponent<ChatManager>();

        GetComponent<Button>().interactable = false;

        // On the episode selection scene the canvas renders as a screen overlay, and the back and
        // arrow colliders are off while the panel moves.
        if (Application.loadedLevelName == Values.scenes[Values.scn_epiSelection]) {
            //render the map canvas as a screen overlay
            transform.parent.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;

            //disable input while on map animation 
            if (backButton) {
                backButton.GetComponent<BoxCollider2D>().enabled = false;
            }
            if (arrowLeft) {
                arrowLeft.GetComponent<BoxCollider>().enabled = false;
            }
            if (arrowRight) {
                arrowRight.GetComponent<BoxCollider>().enabled = false;
            }
        }
        StartCoroutine(chatManager.MoveChatPanel());

        // Init runs only after the panel reports it has finished moving.
        while (!chatManager.doneMovingChat)
        {
            yield return null;
        }

        if (Application.loadedLevelName == Values.scenes[Values.scn_epiSelection])
        { 
            // Init gets 1 for season index 1 and 2 for any other season on that scene. Every other
            // scene gets 0.
            if (ServerData.Instance.my_player.seasonIdx == 1)
            {
                chatManager.Init(1);
            }
            else
            {
                chatManager.Init(2);
            }
        }
        else  
        {
            chatManager.Init(0);
        }
    }
}
