/*
 * Handles the claim button on one collection panel. ClaimButton reads the reward card from the
 * first CardInfo below this object and the collection id from the parent CollectionDetail. It
 * saves the claim through the player data, opens a reward window, marks the panel claimed and
 * moves it to the claimed tab of the CardCollectionsManager. It then updates notifications,
 * analytics, achievements and a claim counter kept in PlayerPrefs. Start must run before
 * ClaimButton, since it sets the manager and detail references.
 */
using UnityEngine;

public class ClaimCollectionReward : MonoBehaviour
{
    public CardMeta rewardCardMeta;
    public string cardDataID = string.Empty;

    private string collectionID;
    private string playerID;
    private PlayerData player;

    private CardCollectionsManager cardCollectionPanel;
	private CollectionDetail collectionDetail;

    private GameSound sounds;

    // Use this for initialization
    void Start()
    {
        cardCollectionPanel = GameObject.Find("Script").GetComponent<CardCollectionsManager>();
        collectionDetail = transform.parent.gameObject.GetComponent<CollectionDetail>();

        playerID = ServerData.Instance.my_player.playerObjectId;
        player = ServerData.Instance.my_player;

        if (GameObject.Find("soundObj") != null)
        {
            sounds = GameObject.Find("soundObj").GetComponent<GameSound>();
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void InitRewardCard(CardMeta card)
    {
        rewardCardMeta = card;
    }

    public void ClaimButton()
    {
        if (sounds)
        {
            sounds.PlayButtonSound();
        }

        // The manager's blocker object is turned on at the start of a claim; nothing in this class
        // turns it off.
        cardCollectionPanel.blocker.SetActive(true);

        rewardCardMeta = transform.GetComponentInChildren<CardInfo>().cardMeta;

        collectionID = transform.GetComponentInParent<CollectionDetail>().collectionID;
        // The claim is saved before the reward window opens and before the panel changes state.
        ServerData.Instance.my_player.savePlayerCollectionData(collectionID);

        OpenRewardWindow();

		collectionDetail.collectionState = CollectionState.CLAIMED;
		collectionDetail.UpdateCollectionState(collectionDetail.collectionState);

		// transform.parent is the collection panel itself, so the whole panel moves to the claimed
		// tab.
		cardCollectionPanel.PlaceCollections (transform.parent.gameObject, cardCollectionPanel.claimedPanel);

        // Check if No Reward Collections are already claimed.. Just deactivate no reward collections button if there are no other collections to claim
        cardCollectionPanel.CheckNoCollections();

        NotificationUtil.CheckAndRemoveCollectionNoti(collectionDetail.name);

        Util.LogEvents(Values.al_collectionRewardClaimed);

        GameCenterUtil.ReportAchievement(Values.ach_onecollectionAndroid, 100.0f);

        int iCnt = 0;

        // Counter trace: the first claim stores 1 and the second raises it to 2. From the third
        // claim on it stays 2, and the three-collections achievement is reported on every claim.
        if (!PlayerPrefs.HasKey("TotalCollectionClaim"))
        {
            PlayerPrefs.SetInt("TotalCollectionClaim", 1);
        }
        else
        {
            iCnt = PlayerPrefs.GetInt("TotalCollectionClaim");

            if (iCnt == 2)
            {
                GameCenterUtil.ReportAchievement(Values.ach_threecollectionsAndroid, 100.0f);
            }
            else if (iCnt < 2)
            {
                iCnt++;

                PlayerPrefs.SetInt("TotalCollectionClaim", iCnt);
            }
        }
	}

    private void AddRewardCardToPlayer(CardMeta card)
    {
        player.initPlayerCard(card);
    }

	private void AddOtherRewardsToPlayer()
	{
		player.xp += collectionDetail.rewardXP;
		player.gold += collectionDetail.rewardGold;
		player.silver += collectionDetail.rewardSilver;
		player.savePlayer();
    }

    private void OpenRewardWindow()
    {
        // Loaded from Resources by path, so the prefab must stay at that path inside a Resources
        // folder; the window is created at 90% scale and given silver, gold and XP from the detail
        // plus the reward card's id.
        GameObject rewardCollectionWindow = Resources.Load<GameObject>("Prefabs/Reward/rewardWindow");

		GameObject rewardWindow = (GameObject)Instantiate (rewardCollectionWindow);
		rewardWindow.transform.localScale = new Vector3(0.9f, 0.9f, 0.9f);
		rewardWindow.GetComponent<RewardsPF> ().init (collectionDetail.rewardSilver, collectionDetail.rewardGold, collectionDetail.rewardXP, false, rewardCardMeta.objectID);
    }
}
