/*
 * Shows one opponent card in the PvP or tournament selection list and starts a battle against it.
 * AssignCardData must run first. It stores the card data, yes/no button and rematch panel that
 * OnClick and YesNoFunction use later. It also loads the card art, border, symbol sprite, name and
 * level text, and bonus badge. OnClick opens the rematch panel's new-match view with YesNoFunction
 * as the confirm callback, which sends the battle validation request and disables the Yes button.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;


public class PVP_cardUI : MonoBehaviour
{
    ServerData srvr;
    private CardData data;
    public Image cardUIImage;
    public Image symbolImage;
    public Image backgroundImage;
    public Image borderImage;
    public Text levelText;
    private YesNoButton yesNoButton;
    private Rematch_panel rematchPanel;
    private GameSound sounds;
    public GameObject blocker;
    private int tourId;

    public Image facebookIcon;
    public GameObject bonusPanel;
    public Text bonusText;
    public Button cardButton;
    public GameObject starPanel;
    public GameObject starObj;

    void Awake()
    {

        // The PVPMain_Canvas lookup is tried first and Tournament_Canvas second, so the same
        // component works in both scenes; the chosen canvas must have a child named "blocker".
        srvr = ServerData.Instance;
        GameObject canvas = GameObject.Find("PVPMain_Canvas");
        if(canvas == null) {
            canvas = GameObject.Find ("Tournament_Canvas");
        } 
        blocker = canvas.transform.FindChild ("blocker").gameObject;
    }

    public void OnClick()
    {
        // The rematch panel is opened only for cards that carry a player object id.
        if (!string.IsNullOrEmpty(data.playerObjectId))
        {
            UnityEngine.Events.UnityAction call = delegate
            {
                YesNoFunction();
            };
            if (data != null)
            {
                if (!string.IsNullOrEmpty(data.playerObjectId))
                {
                    rematchPanel.CreateNewMatchPanel(data, YesNoFunction, cardUIImage, symbolImage);
                }

            }
        }
    }

    void YesNoFunction()
    {
        // Pending input is cleared before the validation request goes out.
        Input.ResetInputAxes();
        Util.handleTouch();
        srvr.pvpServerData.ValidatePVPBattle(data.playerObjectId,data.name,data.cardDataObjectId,tourId,data.points, data);
        // The Yes button is disabled after sending, so a second tap cannot send another validation
        // for the same card.
        yesNoButton.YesButton.interactable = false;
    }

    public void AssignCardData(CardData _data, YesNoButton _yesNoButton, Rematch_panel _rematchPanel, int tourID = -1)
    {
        // The Facebook icon is only switched on here, never off, so it keeps its prefab state when
        // facebookId is empty.
        if(!string.IsNullOrEmpty(_data.facebookId))
        {
            facebookIcon.gameObject.SetActive (true);
            ServerData.Instance.LoadFBPicture(_data.facebookId, facebookIcon);
        }

        symbolImage.color = Color.clear;
        yesNoButton = _yesNoButton;
        rematchPanel = _rematchPanel;
        data = _data;
        tourId = tourID;
        CardMeta cm = srvr.cardsMetaList[_data.cardMetaId];
        // The border starts hidden and is shown by the load callback only if the loaded border
        // sprite exists and has a non-empty name.
        borderImage.gameObject.SetActive (false);

        cm.loadImageToSprite(null, cardUIImage, 0, delegate {
            if(borderImage != null)
                borderImage.gameObject.SetActive((borderImage.sprite != null 
                    && !string.IsNullOrEmpty(borderImage.sprite.name)));
        }, false,borderImage);

        string levelString = data.name.ToString();
        if (data.level > 0)
        {
            // For example, name "Ann" at level 3 gives "Ann", "Level 3" and a trailing newline;
            // level 0 or below shows the name alone.
            levelString = levelString +System.Environment.NewLine+ "Level " + data.level.ToString()+ System.Environment.NewLine;
        }

        levelText.text = levelString;
        int type = srvr.cardsMetaList[_data.cardMetaId].symbolType;
        // symbolType is 1-based: type 1 maps to symbolNames[0].
        Sprite sprite = Resources.Load<Sprite>("Sprites/Match3Symbols/i_" + Values.symbolNames[type - 1]);
        symbolImage.overrideSprite = sprite;
        // The sprite is assigned but the image stays fully transparent.
        symbolImage.color = Color.clear;

        // A tourID above 0 shows the card's points as the bonus, while the default -1 and 0 show
        // extraGold; in both cases the badge also needs difficulty above 0 and a bonusPanel.
        if (tourID > 0)
        {
            if (_data.points > 0 && bonusPanel && _data.difficulty > 0)
            {
                bonusPanel.gameObject.SetActive(true);
                bonusText.text = "+" +_data.points.ToString();
            }
        }
        else
        {
            if (_data.extraGold > 0 && bonusPanel && _data.difficulty > 0)
            {
                bonusPanel.gameObject.SetActive(true);
                bonusText.text = "+" +_data.extraGold.ToString();
            }
        }
    }

    IEnumerator AlphaChange()
    {
        // Alpha starts at 0 and rises by 0.1 every 0.1 seconds while it is at most 1, fading in
        // the card, background and blood-coloured text together.
        float alpha = 0f;
        while (alpha <= 1)
        {
            Color FormColor = new Color(1, 1, 1, alpha);
            cardUIImage.color = FormColor;
            if (alpha < 8)
            {
                backgroundImage.color = new Color(0.9f, 0.9f, 0.9f, alpha);
            }
            levelText.color = new Color(Values.color_Blood.r, Values.color_Blood.g, Values.color_Blood.b, alpha);
            yield return new WaitForSeconds(.1f);
            alpha += .1f;
        }
    }

    private void DisableAll()
    {
        // Card, symbol, background and text are all made fully transparent.
        Color FormColor = Color.clear;
        cardUIImage.color = FormColor;
        symbolImage.color = FormColor;
        backgroundImage.color = FormColor;
        levelText.color = FormColor;
    }

    private void CreateStars(int amount, GameObject parent)
    {
        // One star prefab is instantiated per unit of amount, and passing false to SetParent keeps
        // the prefab's local layout under parent.
        for (int i = 0; i < amount; i++)
        {
            GameObject tmp = Instantiate(Resources.Load<GameObject>("Prefabs/PVPMain/Star"));
            tmp.transform.SetParent(parent.transform,false);
        }
    }
}
