/*
 * Shows a message panel that grows from half to full size when it starts and whose buttons Init
 * wires into one of several layouts: run a caller's action, send the player to the store, or only
 * offer closing. Init must be called by whoever creates the panel, and the close and action
 * buttons end by destroying the panel's game object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class ConfirmationManager : MonoBehaviour
{
    public RectTransform messagePanel;

    public Text mainMessage;
    public Button actionButton;
    public Button closeButton;
    public Button buyButton;
    public Button okButton;
    public Image currencyImg;
    public Text amountText;
    public Sprite silverSprite;
    public Sprite goldSprite;
    public GameObject facebookButton;
    public bool facebookShareAvatar;

    static Dictionary<string, int> DIALOG_POS_FOR_TUTORIAL;

    void Start()
    {
        StartCoroutine(OpenMessagePanel());
        // The share button stays only when the player is logged in to Facebook and this panel was
        // set to offer sharing the avatar.
        if(!ServerData.Instance.my_player.fb_loggedIn || !facebookShareAvatar)
        {
            facebookButton.SetActive(false);
        }
    }

	IEnumerator OpenMessagePanel()
	{
        messagePanel.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        // MoveTowards returns the target exactly once it is within one step, so this exact test
        // does end; at 2 units per second over a distance of about 0.87 the growth takes about
        // 0.43 seconds.
        while (messagePanel.localScale.x != 1)
        {
            messagePanel.localScale = Vector3.MoveTowards(messagePanel.localScale, Vector3.one, Time.deltaTime * 2);
            yield return null;
        }
	}

    /// <summary>
    /// An empty message keeps the prefab's text. Later blocks override button visibility set
    /// earlier, so their order matters.
    /// </summary>
    public void Init(string message, UnityEngine.Events.UnityAction action, string currencyType="", int cost=0, string buttonName="")
    {
        Util.AddCloseDialogToBackButton(DestroyPanel);
        if (message != string.Empty)
        {
            mainMessage.text = message;
        }
        okButton.gameObject.SetActive(false);
        buyButton.onClick.AddListener(() =>
        {
            OpenStore();
        });
        // Without an action the panel becomes a store prompt, and a named currency replaces the
        // message.
        if (action != null)
        {
            actionButton.onClick.AddListener(action);
            actionButton.onClick.AddListener(() => { DestroyPanel(); });
            buyButton.gameObject.SetActive(false);
        }
        else
        {
            actionButton.gameObject.SetActive(false);
            buyButton.gameObject.SetActive(true);
            if (currencyType != string.Empty)
            {
                mainMessage.text = "You don't have enough " + currencyType + ". Go to Store to purchase";
            }
        }
        closeButton.onClick.AddListener(() =>
        {
            DestroyPanel();
        });

        // An empty currency type is not null, so it reaches the switch and falls to the default
        // gold sprite; only "silver" picks the silver one.
        if (currencyType != null)
        {
            switch (currencyType)
            {
                case "silver":
                    currencyImg.sprite = silverSprite;
                    break;
                case "gold":
                default:
                    currencyImg.sprite = goldSprite;
                    break;
            }
        }
        if (cost != 0)
        {
            amountText.text = cost.ToString();
        }


        // With no action, currency or cost, only the close button is left.
        if (action == null && currencyType == string.Empty && cost == 0)
        {
            actionButton.gameObject.SetActive(false);
            buyButton.gameObject.SetActive(false);
        }

        // With an action but no currency or cost, the OK button replaces the action button and
        // runs only the action.
        if (action != null && currencyType == string.Empty && cost == 0)
        {
            actionButton.gameObject.SetActive(false);
            okButton.gameObject.SetActive(true);
            okButton.onClick.AddListener(action);
            buyButton.gameObject.SetActive(false);
        }

        // The label is set even in layouts where the OK button stays hidden.
        if (buttonName != string.Empty)
        {
            okButton.GetComponentInChildren<Text>().text = buttonName;
        }
    }

    public void OpenStore()
    {
        Util.loadScene(Values.scenes[Values.scn_storeScreen]);
    }

    public void DestroyPanel()
    {
        Destroy(this.gameObject);
    }

    public void OnButton_FacebookPost()
    {
        ServerData.Instance.FB_connect.Brag_NewAvatar();
    }
}
