/*
 * Holds one player's profile, currencies, tutorial flags, power-up counts, card lists and
 * daily-quest state in memory, and copies it to and from server records through RestObject.
 * Loading runs in steps. loadParseObject reads the account record and sets playerObjectId and
 * isValid. loadPlayerCard then fills the remaining fields, and its payload string is built from
 * playerObjectId. loadCardsFromList, which returns early until isValid is true, splits the cards
 * between the deck and the collection. Most mutators change a field and then call savePlayer,
 * which writes a broad set of fields back asynchronously. Blood point and energy timers are worked
 * out from last-used dates against ServerData's server clock, and daily quests are kept in
 * parallel lists that share one index.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Facebook.MiniJSON;
using UnityEngine.UI;

public class PlayerData
{

    /// <summary>
    /// Defaults to true, and loadPlayerCard sets it back to true when the record has no canPVP key;
    /// savePlayer writes it back under canPVP.
    /// </summary>
    public bool canPvP = true;

    /// <summary>
    /// Server object id of this player's record. loadParseObject sets it, and savePlayer,
    /// SaveToFacebookInvites and resetSeason use it to address the record.
    /// </summary>
    public string playerObjectId;
    public string unityId;
    public bool isLoading;
    /// <summary>
    /// Set to true by loadParseObject on a non-null record and by every successful save;
    /// loadCardsFromList refuses to load cards while it is false.
    /// </summary>
    public bool isValid = false;

    public string email;
    public string username;
    public int level;
    public int xp;
    /// <summary>
    /// savePlayer writes this and avatarCardMetaID as pointers only when they are non-null and
    /// non-empty, and the meta pointer only together with the card pointer.
    /// </summary>
    public string avatarCardID = null; // the object ID of the player card used as the avatar
    public string avatarCardMetaID = null; // the object ID of the card meta

    public int energy_current;
    public int energy_max;
    public int bloodPoints_current;
    public int bloodPoints_max;
    public int silver;
    public int gold;
    public int totalDeckPower = 0;
    public int locks = 0;
    public int totalPVPWins;
    public string developerPayLoadString;
    public int purchasedSilver = 0;
    public int purchasedGold = 0;
    public bool paidUser = false;
    public string lastVersion;
	public string serverTime = null;

    /// <summary>
    /// CheckNewCollections fills this with the name of the collection whose unlockLevel equals the
    /// current level, so the level-up dialog can show it.
    /// </summary>
    public string newCollName = string.Empty;
    public int seasonIdx = 1;

    public System.DateTime timeStamp;
    public System.DateTime serverDateTime;

    public System.DateTime shieldTimer;

    public System.DateTime dailyReceivedDate;

    public bool isVictor; // in pvp only. A victor is one who won most recently.

    public ChosenVictimInfo chosenVictim = null; // empty if none are chosen

    /// <summary>
    /// Keyed by questMapId; when the same id is loaded twice, the first entry stays and later ones
    /// are ignored.
    /// </summary>
    public Dictionary<string,PlayerQuestData> questsDict = new Dictionary<string, PlayerQuestData>(); // now the locations of the player quest data, it is no longer in the card data area
    public Dictionary<string,PlayerCollectionData> collectionsDict = new Dictionary<string, PlayerCollectionData>(); // the locations of the player collection data

    // All the cards that the user currently owns
    public CardDataList myCards = new CardDataList();
    /// <summary>
    /// Holds the cards whose inDeck flag is set, while myCards holds the rest; loadCardsFromList
    /// routes cards by that flag and VerifyCardLocations moves misplaced cards between the two
    /// lists.
    /// </summary>
    public CardDataList myDeck = new CardDataList();
    /// <summary>
    /// loadCardsFromList adds every loaded card here, whether it went to the deck or the
    /// collection.
    /// </summary>
    public CardDataList allCards = new CardDataList();
	
	// to keep track of new cards. Once they're put somewhere, they are no longer new!
	public List<CardData> newCards	= new List<CardData>();

    // attackerlist (on update the attack list will only show attacker< 24 hours old.
    public List<AttackerMeta> listOfAttackers = new List<AttackerMeta>();
    public List<AttackerMeta> finalListOfAttackers = new List<AttackerMeta>();
    public List<NotificationMeta> listOfNotis = new List<NotificationMeta>();

    public List<leaderboardMeta> leaderboard_DailyMeta = new List<leaderboardMeta>();

    #region power ups
    /// <summary>
    /// Each power-up list holds one count per power-up slot, addressed by slot index;
    /// loadPlayerCard replaces negative stored counts with 0.
    /// </summary>
    public List<int> commonPowerUps = new List<int>();
    public List<int> elitePowerUps = new List<int>();
    /// <summary>
    /// The m3 lists serve Values.miniGameType.match3 and the mem lists serve memoryMatch in every
    /// add and subtract method below; savePlayer writes only these four lists.
    /// </summary>
    public List<int> m3CommonPowerUps = new List<int>();
    public List<int> m3ElitePowerUps = new List<int>();
    public List<int> memCommonPowerUps = new List<int>();
    public List<int> memElitePowerUps = new List<int>();
    #endregion power ups

    /// <summary>
    /// leveling stuff
    /// </summary>
    public bool hasNewCollection = false;
    public bool isDirty = false; // has this player been modified since the last time it was saved?

    /// <summary>
    /// XP threshold for levels 1 and below. getXpFromLevel raises it by rateOfLevelChange per level
    /// up to 19 and by rateOfLevelChangeAfter20 per level from 20 on.
    /// </summary>
    public int level2XP = 20;
    public float rateOfLevelChange = 0.5f;
    public float rateOfLevelChangeAfter20 = 0.1f;

    #region Wheel related stuff
    public bool wheelDataLoaded = false;
    public WheelOfFortuneMeta wheelGameData = new WheelOfFortuneMeta();
    public string wheelCardSelectedId = null;
	/// <summary>
	/// The value tutorialMode takes when the server record has no mainTutProgress key.
	/// </summary>
	public int t_off;
    #endregion Wheel related stuff

    #region PVE related stuff
    public int episodeIdx;
    public int locationIdx;
    public int subLocationIdx;
    public string suggestedQuestMapObjectId; // pveLossTut : this is the suggested quest to use for PvE tut.... (not sure where to put this..)
    public int pvpLossCount;
    public int pveLossCount;
    #endregion

    #region facebook
    //https://developers.facebook.com/docs/unity/reference/current/FB.API
    // do not save the texture to server (may be 30 kb)
    public Texture fb_ProfilePictureSpriteTexture2D;
    public Sprite fb_ProfilePictureSprite;

    // saved to server: This only needs to be loaded once unless getting new friends
    public string fb_ProfilePictureID;
    public string fb_firstName;
    public string fb_lastName;
    public string fb_fullName;
    public string fb_id;

    // FB LoggedIn solely depends on logged in state.
    public bool fb_loggedIn;
	public List<string> fb_friendsList = new List<string>();
	#endregion

    #region tutorial
    /// <summary>
    /// -1 marks the tutorial state as unknown, so getTutorialState falls back to PlayerPrefs;
    /// loading a record always overwrites it.
    /// </summary>
    public int tutorialMode = -1;
    /// <summary>
    /// Stage values stored in tutorialMode; t_facebookLogin is also the PlayerPrefs default that
    /// getTutorialState uses.
    /// </summary>
    public int t_facebookLogin = 1;
	public int t_mainMenu = 2;
	public int t_pvpAttacked = 3;
	public int t_myCards = 4;
	public int t_store = 5;
    public int t_forcedTutEnd = 6;
    // these are the main tutorial parts
    public int mainTutorialState;

    public bool matchingTutDone = false;
    public bool cardCollectionTutDone = false;
    public bool spinnerTutDone = false;
    public bool evolveTutDone = false;
    public bool enhanceTutDone = false;
    public bool refillTutDone = false;
    public bool cardStealingTutDone = false;
    public bool lockTutDone = false;
    public bool questTutDone = false;
    #endregion tutorial

    public string deviceType; // iPhone or iPod or iPad
    public string platform; // the name of the build platform
    public string platformFB; // platform used for FB login and sign up
    public string deviceMake; // iPhone5,1 for iPhone 5 for example
    public string browser;

    #region new canon stuff

    public string canonName;

    #endregion canon stuff

    #region new bp and energy stuff

    // these should be created to equal the serverTime.now (the time stamp in playerdata is server cloud now())
	public DateTime lastBPUsedDate;
	/// <summary>
	/// Both dates are compared with ServerData's current server time by the RemainingTime methods,
	/// and SubtractBP and SubtractEnergy move them when a point is spent.
	/// </summary>
	public DateTime lastEnergyUsedDate;
	/// <summary>
	/// Seconds value read by SubtractBP: while blood points are below max, lastBPUsedDate is set
	/// back by Values.bpTimer minus this value, so time already counted toward the next point is
	/// kept; energyTimer plays the same role for energy.
	/// </summary>
	public float bpTimer = 0f;
	public float energyTimer = 0f;

    #endregion bp stuff

    #region version and debug
    public string version;
    public int debugEpisodeUnlock;
	public DateTime goldTweetedTime;
	public DateTime createdAt;
    #endregion version


    #region new chat tutorial
    public int customerServiceMessageType;
    public string customerServiceMessage;
    #endregion

    #region new notification firl
    public bool isNotificationOff;
	public List<string> registrationIds = new List<string>();
    #endregion

    #region new chat firl
    public bool canUseChat;
    public List<string> chatSubscribedChannels = new List<string>();
    #endregion chat firl

    #region A/B Testing
    public string ab_test;
    public bool pvpTutFirst = false;
    #endregion

    #region new wheel firl
    public List<string> dailyRewardCards = new List<string>();
    #endregion

    public int inventorySlot;
    
    #region facebook invites
	public List<string> fbInvites = new List<string>();
	public List<FacebookInviteMeta> fbInvitesMetas = new List<FacebookInviteMeta>();

    #region facebook email
    public string facebookEmail;
    #endregion

    #endregion facebook invites

    #region npc
    public bool isNPC = false;
    #endregion npc

    #region daily quests
    public double secondTillMidnight;
    public DateTime dailyQuestResetDate;
    public int previousQuestProgress;
    /// <summary>
    /// dailyQuests, dailyQuestMeta and dailyQuestProgress are parallel lists in which one index
    /// names the same quest in all three; CheckAndUpdateDailyQuest, RemoveDailyQuest and
    /// AddNewQuest depend on that alignment.
    /// </summary>
    public List<string> dailyQuests = new List<string>();
    public List<string> dailyQuestsDone = new List<string>();
    public List<DailyQuestsMeta> dailyQuestMeta = new List<DailyQuestsMeta>();
    public List<int> dailyQuestProgress = new List<int>();
    #endregion daily quests

    public List<string> starterPackBought = new List<string>();

    /// <summary>
    /// loadPlayerCard sets it to 0 when the key is missing, and savePlayer writes it back.
    /// </summary>
    public int consDailyReceived;

    /// <summary>
    /// Checks run in this order. A level below Values.kiipLevel blocks. Mode kiip_none blocks.
    /// kiip_unpaid admits only players who are not paid users, and kiip_paid admits only paid
    /// users. Any other mode admits everyone. Every admitted player must then also pass
    /// CanShowKiipAds.
    /// </summary>
    public bool IsReadyForKiipAds()
    {
        if (level < Values.kiipLevel)
        {
            return false;
        }

        if (Values.kiipAdsShownType == Values.kiip_none)
        {
            return false;
        }

        if (Values.kiipAdsShownType == Values.kiip_unpaid)
        {
            if (!paidUser)
            {
                return CanShowKiipAds();
            }
            else
            {
                return false;
            }
        }

        if (Values.kiipAdsShownType == Values.kiip_paid)
        {
            if (paidUser)
            {
                return CanShowKiipAds();
            }
            else
            {
                return false;
            }
        }

        return CanShowKiipAds();
    }

    #region free coins based on # of ads watched

    /// <summary>
    /// Starts at 1000, rises through IncreaseKiipProgress and drops to 0 through ResetKiipProgress;
    /// CanShowKiipAds is true once it reaches Values.kiipSkipTimes.
    /// </summary>
    public int kiipProgress = 1000;

    public void IncreaseKiipProgress(int value)
    {
        kiipProgress += value;
    }

    /// <summary>
    /// Plain threshold test: true when kiipProgress is greater than or equal to
    /// Values.kiipSkipTimes.
    /// </summary>
    private bool CanShowKiipAds()
    {
        if (kiipProgress >= Values.kiipSkipTimes)
        {
            return true;
        }
        return false;   
    }

    public void ResetKiipProgress()
    {
        kiipProgress = 0;
    }

    #endregion

    public PlayerData()
    {
    }

    /// <summary>
    /// Fills a fresh CardData from the meta and stores it in myCards through saveToServerObject.
    /// The card is added to newCards at most once. Unlike initPlayerCardToDeck, this path marks the
    /// card as new.
    /// </summary>
    public CardData initPlayerCard(CardMeta cd)
    {
        var pc = new CardData();
        pc.assignData(cd, this); // assign all findable fields already in
        pc.saveToServerObject(myCards); // by default, unity initialized cards are put in collection
                
        if (!newCards.Contains(pc)) // new card!
        {
            newCards.Add(pc);
        }

        return pc;
    }

    /// <summary>
    /// Same steps as initPlayerCard, but the card goes into myDeck and is not added to newCards.
    /// </summary>
    public CardData initPlayerCardToDeck(CardMeta cd)
    {
        var pc = new CardData(); 
        pc.assignDataToDeck(cd, this); // assign all findable fields already in
        pc.saveToServerObject(myDeck); // by default, unity initialized cards are put in the deck
                
        return pc;
    }

    /// <summary>
    /// load in the data from the corresponding parse fields
    /// </summary>
    /// <param name="player"></param>
    public void loadPlayerCard(RestObject player)
    {
		// The first block reads gold, silver, level, energy, blood points and xp without checking
		// that the keys exist. Each later field is read only when its key is present, and each has
		// its own fallback. Most flags fall back to false, but canPvP, canUseChat and questTutDone
		// fall back to true, and platform, platformFB and facebookEmail keep their current values.
		// Run loadParseObject first, because developerPayLoadString is built from playerObjectId.
		createdAt = player.CreatedAt.Value;
		gold = player.Get<int>("gold");
		silver = player.Get<int>("silver");
		level = player.Get<int>("level");

		// now only use energy current not max
		energy_current = player.Get<int>("energyCurrent");
		energy_max = player.Get<int>("energyMax");
		xp = player.Get<int>("xp");

		// now only use blood points current not max
		bloodPoints_current = player.Get<int>("bloodPointsCurrent");
		bloodPoints_max = player.Get<int>("bloodPointsMax");

        if (player.ContainsKey("canonName"))
        {
            canonName = player.Get<string>("canonName");
        }
        else
        {
            canonName = string.Empty;
        }

        if (player.ContainsKey("locks"))
		{
			locks = player.Get<int>("locks");
		}

        if (player.ContainsKey("canPVP"))
        {
            canPvP = player.Get<bool>("canPVP");
        }else{
            canPvP = true; // by default, everyone is allowed pvpattack
        }
        
		// When the key is missing, the shield ends at the device's local DateTime.Now, not at
		// server time.
		if (player.ContainsKey("ShieldedUntil"))
		{
            shieldTimer = player.Get<DateTime>("ShieldedUntil");
		}else{
			shieldTimer = DateTime.Now;
		}
        
		if (player.ContainsKey("DeckPower"))
			totalDeckPower = player.Get<int>("DeckPower");
		else
			totalDeckPower = 0;

        // Each stored count is parsed from its string form, so a non-numeric entry makes int.Parse
        // throw. A negative count becomes 0; for example, a stored [3, -1, 2] loads as [3, 0, 2].
        if (player.ContainsKey("commonPowerUps"))
        {
            List<object> list = player.Get<List<object>>("commonPowerUps");
            for (int i = 0; i < list.Count; i++)
            {
                int qty = int.Parse(list[i].ToString());
                if (qty < 0)
                {
                    commonPowerUps.Add(0);
                }
                else
                {
                    commonPowerUps.Add(qty);
                }
            }
        }

        if (player.ContainsKey("elitePowerUps"))
        {
            List<object> list = player.Get<List<object>>("elitePowerUps");
            for (int i = 0; i < list.Count; i++)
            {
                int qty = int.Parse(list[i].ToString());
                if (qty < 0)
                {
                    elitePowerUps.Add(0);
                }
                else
                {
                    elitePowerUps.Add(qty);
                }
            }
        }

        // The four mini-game lists are cleared before loading, so reloading replaces their
        // contents instead of adding to them, and a missing key leaves them empty.
        m3CommonPowerUps.Clear();
        if (player.ContainsKey("m3CommonPU"))
        {
            List<object> list = player.Get<List<object>>("m3CommonPU");
            for (int i = 0; i < list.Count; i++)
            {
                int qty = int.Parse(list[i].ToString());
                if (qty < 0)
                {
                    m3CommonPowerUps.Add(0);
                }
                else
                {
                    m3CommonPowerUps.Add(qty);
                }
            }
        }

        m3ElitePowerUps.Clear();
        if (player.ContainsKey("m3ElitePU"))
        {
            List<object> list = player.Get<List<object>>("m3ElitePU");
            for (int i = 0; i < list.Count; i++)
            {
                int qty = int.Parse(list[i].ToString());
                if (qty < 0)
                {
                    m3ElitePowerUps.Add(0);
                }
                else
                {
                    m3ElitePowerUps.Add(qty);
                }
            }
        }


        memCommonPowerUps.Clear();
        if (player.ContainsKey("memCommonPU"))
        {
            List<object> list = player.Get<List<object>>("memCommonPU");
            for (int i = 0; i < list.Count; i++)
            {
                int qty = int.Parse(list[i].ToString());
                if (qty < 0)
                {
                    memCommonPowerUps.Add(0);
                }
                else
                {
                    memCommonPowerUps.Add(qty);
                }
            }
        }

        memElitePowerUps.Clear();
        if (player.ContainsKey("memElitePU"))
        {
            List<object> list = player.Get<List<object>>("memElitePU");
            for (int i = 0; i < list.Count; i++)
            {
                int qty = int.Parse(list[i].ToString());
                if (qty < 0)
                {
                    memElitePowerUps.Add(0);
                }
                else
                {
                    memElitePowerUps.Add(qty);
                }
            }
        }

        // A missing reward date becomes DateTime.MinValue, which makes RemainingDailyRewardTime
        // strongly negative.
        if (player.ContainsKey("DailyRewardReceivedAt"))
            dailyReceivedDate = player.Get<DateTime>("DailyRewardReceivedAt");
        else
            dailyReceivedDate = DateTime.MinValue;

        if(player.ContainsKey("consDailyReceived"))
            consDailyReceived = player.Get<int>("consDailyReceived");
        else
            consDailyReceived = 0;

        // A missing usage date becomes DateTime.MinValue plus 110 years, a moment far before any
        // server time that RemainingTimeOnBP or RemainingTimeOnEnergy compares it with.
        if (player.ContainsKey("LastBPUsedAt"))
        {
            lastBPUsedDate = player.Get<DateTime>("LastBPUsedAt");
        }else{
            lastBPUsedDate = DateTime.MinValue.AddYears(110);
        }

        if (player.ContainsKey("LastEnergyUsedAt"))
        {
            lastEnergyUsedDate = player.Get<DateTime>("LastEnergyUsedAt");
        }else{
            lastEnergyUsedDate = DateTime.MinValue.AddYears(110);
        }

        // mainTutProgress is the stored form of tutorialMode; savePlayer writes tutorialMode back
        // under this same key.
        if (player.ContainsKey("mainTutProgress"))
        {
            tutorialMode = player.Get<int>("mainTutProgress");
        }else{
            tutorialMode = t_off;
        }

        // The stored key cardCollectionTutDone feeds matchingTutDone, and savePlayer writes
        // matchingTutDone back under that key; the field named cardCollectionTutDone is not set
        // here.
        if (player.ContainsKey("cardCollectionTutDone"))
        {
            matchingTutDone = player.Get<bool>("cardCollectionTutDone");
        }else{
            matchingTutDone = false;
        }

        // Spinner Tut Done
        if (player.ContainsKey("spinnerTutDone"))
            spinnerTutDone = player.Get<bool>("spinnerTutDone");
        else
            spinnerTutDone = false;

        if (player.ContainsKey("evolveTutDone"))
        {
            evolveTutDone = player.Get<bool>("evolveTutDone");
        }else{
            evolveTutDone = false;
        }

        if (player.ContainsKey("enhanceTutDone"))
        {
            enhanceTutDone = player.Get<bool>("enhanceTutDone");
        }else{
            enhanceTutDone = false;
        }

        if (player.ContainsKey("refillTutDone"))
        {
            refillTutDone = player.Get<bool>("refillTutDone");
        }else{
            refillTutDone = false;
        }

        if (player.ContainsKey("cardStealingTutDone"))
        {
            cardStealingTutDone = player.Get<bool>("cardStealingTutDone");
        }else{
            cardStealingTutDone = false;
        }

        if (player.ContainsKey("lockTutDone"))
        {
            lockTutDone = player.Get<bool>("lockTutDone");
        }else{
            lockTutDone = false;
        }

        if (player.ContainsKey("deviceType"))
        {
            deviceType = player.Get<string>("deviceType");
        }else{
            deviceType = string.Empty;
        }

        // platformFB
        if (player.ContainsKey("platform"))
        {
            platform = player.Get<string>("platform");
        }else{
            // keep the default
        }
        if(player.ContainsKey("platformFB"))
        {
            platformFB = player.Get<string>("platformFB");
        }else{
            // keep the default
        }
        
        if (player.ContainsKey("totalPVPWins"))
        {
            totalPVPWins = player.Get<int>("totalPVPWins");
        }else{
            totalPVPWins = 0;
        }

        // Built from playerObjectId, so loadParseObject must run first. If it has not, string
        // concatenation treats the null id as empty and only the suffix remains.
        developerPayLoadString = playerObjectId + "ynneP";

        // Tokens are cleared, then copied with a direct cast to string, so a non-string entry
        // throws InvalidCastException.
        registrationIds.Clear();
        if(player.ContainsKey("deviceTokens"))
        {
            List<object> deviceTokenList = player.Get<List<object>>("deviceTokens");
            for(int i=0; i< deviceTokenList.Count; i++)
            {
                string s = (string)deviceTokenList[i];
                registrationIds.Add(s);
            }
        }

        if (player.ContainsKey("goldTweetedTime"))
        {
            goldTweetedTime = player.Get<DateTime>("goldTweetedTime");
        }else{
            goldTweetedTime = DateTime.MinValue;
        }

        if (player.ContainsKey("customerServiceMessageType"))
        {
            customerServiceMessageType = player.Get<int>("customerServiceMessageType");
        }else{
            customerServiceMessageType = 0;
        }
        if(player.ContainsKey("customerServiceMessage"))
        {
            customerServiceMessage = player.Get<string>("customerServiceMessage");
        }else{
            customerServiceMessage = string.Empty;
        }
        if (player.ContainsKey("isNotificationOff"))
        {
            isNotificationOff = player.Get<bool>("isNotificationOff");
        }else{
            isNotificationOff = false;
        }

        if (player.ContainsKey("canUseChat"))
        {
            canUseChat = player.Get<bool>("canUseChat");
        }else{
            canUseChat = true;
        }

        if (player.ContainsKey("questTutDone"))
        {
            questTutDone = player.Get<bool>("questTutDone");
        }else{
            questTutDone = true;
        }

        // Only the character that Util.GetABTestParam returns for position 0 is checked. 'P' sets
        // pvpTutFirst; any other character, or a missing AB_test key, clears it.
        if (player.ContainsKey("AB_test"))
        {
            ab_test = player.Get<string>("AB_test");

            char results = Util.GetABTestParam(ab_test, 0);
            if (results == 'P')
            {
                pvpTutFirst = true;
            }
            else
            {
                pvpTutFirst = false;
            }
        }else{
            pvpTutFirst = false;
        }
        
        // fbEmail feeds email here and facebookEmail further down; savePlayer writes only email
        // back as fbEmail.
        if (player.ContainsKey("fbEmail"))
        {
            email = player.Get<string>("fbEmail");
        }else{
            email = string.Empty;
        }

        // A missing slot count starts the player at Values.maximumInventory.
        if (player.ContainsKey("inventorySlot"))
        {
            inventorySlot = player.Get<int>("inventorySlot");
        }else{
            inventorySlot = Values.maximumInventory;
        }

        if (player.ContainsKey("fbEmail"))
        {
            facebookEmail = player.Get<string>("fbEmail");
        }

        if (player.ContainsKey("isNPC"))
        {
            isNPC = player.Get<bool>("isNPC");
        }else{
            isNPC = false;
        }


        // The daily quest lists are cleared and refilled here, but dailyQuestMeta is not touched,
        // so the code that fills it must keep it aligned with dailyQuests.
        dailyQuests.Clear();
        if (player.ContainsKey("dailyQuests"))
        {
            List<object> lo = player.Get<List<object>>("dailyQuests");
            foreach (object item in lo)
            {
                dailyQuests.Add(item.ToString());
            }
        }

        // Progress entries are parsed with int.Parse, so a non-numeric entry throws; their order
        // must match dailyQuests.
        dailyQuestProgress.Clear();
        if (player.ContainsKey("dailyQuestProgress"))
        {
            List<object> lo = player.Get<List<object>>("dailyQuestProgress");
            foreach (object item in lo)
            {
                int p = int.Parse(item.ToString());
                dailyQuestProgress.Add(p);
            }
        }

        dailyQuestsDone.Clear();
        if (player.ContainsKey("dailyQuestDone"))
        {
            List<object> lo = player.Get<List<object>>("dailyQuestDone");  
            foreach (object item in lo)
            {
                dailyQuestsDone.Add(item.ToString());
            }
        }

        if (player.ContainsKey("dailyQuestResetDate"))
        {
            dailyQuestResetDate = player.Get<DateTime>("dailyQuestResetDate");
        }else{
            dailyQuestResetDate = DateTime.MinValue;
        }

        // Cleared first so a reload does not duplicate entries; each entry is stored as its string
        // form.
        starterPackBought.Clear();
        if (player.ContainsKey("starterPackBought"))
        {
            List<object> lo = player.Get<List<object>>("starterPackBought");
            foreach (object item in lo)
            {
                starterPackBought.Add(item.ToString());
            }
        }
        
    }


    /// <summary>
    /// load the cards collection from a json arrayList
    /// </summary>
    /// <param name="collection"></param>
    public void loadCardsFromList(ServerData serverData, List<object> playerCardsList)
    {
		// Both card lists are emptied and flagged as loading before the validity check, so an
		// early return leaves them empty, still loading and not valid. Each entry is wrapped in a
		// RestObject, loaded, and routed by its inDeck flag. New cards are recorded once in
		// newCards, and every card also goes into allCards. Both lists are marked valid only after
		// the whole loop has finished.
		Util.logR(" --- loadings cards from list ");
		
        myCards.Clear();
        myCards.isLoading = true;
        myCards.isValid = false;
		
		myDeck.Clear();
        myDeck.isLoading = true;
        myDeck.isValid = false;
		
        if(!isValid){
            Debug.Log(" --- LOADING CARDS WITHOUT VALID PLAYER! " +  username);
            return;
        }

        
        for(int i=0;i<playerCardsList.Count;i++){
			// An entry that is not a Dictionary<string, object> becomes null through the as cast
			// and is passed to RestObject as null.
			RestObject t = new RestObject(playerCardsList[i] as Dictionary<string, object>);
			CardData playerCard = new CardData();
			Util.logR(" adding card # " + i);
            playerCard.loadFromServerObject(t);
			Util.logR(t);
			
			// load them into the appropriate[myDeck or myCards] rather than passing in the collection
			if (playerCard.inDeck)
			{
				myDeck.addCard(playerCard);
			}
			else 
			{
                myCards.addCard(playerCard);
			}
			
			if (playerCard.isNew && (!newCards.Contains(playerCard)))
			{
				newCards.Add(playerCard);
			}

            allCards.addCard(playerCard); 
            
        }

        myCards.isLoading = false;
        myCards.isValid = true;
        
        myDeck.isLoading = false;
        myDeck.isValid = true;
    }
    
    public void loadQuestsFromList(ServerData serverData, List<object> playerQuests)
    {       
        // Builds one PlayerQuestData per entry and keys it by questMapId; a repeated id keeps the
        // entry already stored and silently drops the new one.
        for(int i=0;i<playerQuests.Count;i++)
        {
			RestObject t = new RestObject(playerQuests[i] as Dictionary<string, object>);
            PlayerQuestData newPlayerQuest = new PlayerQuestData();
            newPlayerQuest.loadFromServerObject(t);

            if (!questsDict.ContainsKey(newPlayerQuest.questMapId))
            {
                questsDict.Add(newPlayerQuest.questMapId, newPlayerQuest);
            }
        }
        Debug.Log("user quests history loaded");
    }

    public void loadCollectionsFromList(ServerData serverData, List<object> playerCollections)
    {
        // Works like loadQuestsFromList, keyed by collectionId, except that a repeated id is
        // logged.
        for (int i = 0; i < playerCollections.Count; i++)
        {
            RestObject t = new RestObject(playerCollections[i] as Dictionary<string, object>);
            PlayerCollectionData newPlayerCollection = new PlayerCollectionData();
            newPlayerCollection.loadFromServerObject(t);

            if (!collectionsDict.ContainsKey(newPlayerCollection.collectionId))
            {
                collectionsDict.Add(newPlayerCollection.collectionId,newPlayerCollection);
            }
            else
            {
                Debug.Log("CollectionID already exists!");
            }
                       
        }
        
    }

    public void addAvatar(CardData ci)
    {
        // Takes both ids from the card and saves at once, so the new avatar reaches the server in
        // the same call.
        avatarCardID = ci.cardDataObjectId;
		avatarCardMetaID = ci.cardMetaId;
        savePlayer(); //save the avatarID to server.
    }

    public bool hasAvatar()
    {
        // Only null counts as no avatar here; an empty id passes this check, although savePlayer
        // skips empty ids.
        if (avatarCardID == null)
        {
            Debug.Log("avatarCardID was not found");
            return false;
        }

        return true;
    }

    public CardData getAvatar()
    {
        // Only myDeck is searched, so the avatar is expected to sit in the deck.
        if (avatarCardID != null)
        {
            return myDeck.getCardbyID(avatarCardID);
        }else{
            return null;
        }
    }

    public CardMeta getAvatarMeta()
    {
        if (avatarCardMetaID != null)
        {
            // Looks up the meta in ServerData.Instance.cardsMetaList by the stored meta id; a null
            // id returns null without touching that list.
            return ServerData.Instance.cardsMetaList[avatarCardMetaID];
        }
        else
        {
            return null;
        }
    }

    public void setUserName(string s)
    {
        // problem with canon is (must be unique currently)
        username = s;
        // canonName keeps a lower-case copy of the name; savePlayer lower-cases it again before
        // writing, so both forms stay consistent.
        canonName = s.ToLower();
        savePlayer();
    }

    public void loadParseObject(RestObject p)
    {
        // A null record skips the whole body and leaves isValid and every field unchanged. A
        // non-null record sets playerObjectId and isValid, which loadPlayerCard's payload string
        // and loadCardsFromList depend on. level and xp default to 0 when their keys are missing.
        if(p != null){

        playerObjectId = p.ObjectId;
        isValid = true;
        username = p.Get<string>("username");        
        
		if (p.ContainsKey("level"))
        {
            level = p.Get<int>("level");
        }else{
            level = 0;
        }

        if (p.ContainsKey("xp"))
        {
            xp = p.Get<int>("xp");
        }else{
            xp = 0;
        }
        
        Util.logR("PLAYERDATA: loading fields from server object");
        // The avatar meta pointer is read only when the card pointer exists; both ids come from
        // the ObjectId of the pointed-to objects.
        if (p.ContainsKey("avatarCardId"))
        {
            RestObject po = p.Get<RestObject>("avatarCardId");
            avatarCardID = po.ObjectId;
            Util.logR("PLAYERDATA: loading fields: AVATARID: " + avatarCardID);
            if (p.ContainsKey("avatarCardMetaId"))
            {
                var RestObject = p.Get<RestObject>("avatarCardMetaId");
                avatarCardMetaID = RestObject.ObjectId;
            }
        }
		
        Util.logR("PLAYERDATA: continuing loading fields from server object");
		// now only use energy current not max
		if (p.ContainsKey("energyCurrent"))
		{		
        	energy_current = p.Get<int>("energyCurrent");
		}else{
			energy_max = p.Get<int>("energyMax");
		}
		
		// now only use blood points current not max
		if (p.ContainsKey("bloodPointsCurrent"))
		{
        	bloodPoints_current = p.Get<int>("bloodPointsCurrent");
		}else{
        	bloodPoints_max = p.Get<int>("bloodPointsMax");
		}

        if (p.ContainsKey("paidUser"))
        {
            paidUser = p.Get<bool>("paidUser");
        }else{
            paidUser = false;
        }

        if (p.ContainsKey("purchasedSilver"))
        {
            purchasedSilver = p.Get<int>("purchasedSilver");
        }else{
            purchasedSilver = 0;
        }

        if (p.ContainsKey("purchasedGold"))
        {
            purchasedGold = p.Get<int>("purchasedGold");
        }else{
            purchasedGold = 0;
        }
        
        if (p.ContainsKey("debugEpisodeUnlock"))
        {
            debugEpisodeUnlock = p.Get<int>("debugEpisodeUnlock");
        }else{
            debugEpisodeUnlock = 0;
        }
        
    }
    }
    
    public void savePlayer()
    {
		// Nothing is sent when the device's unique identifier equals Values.esenUDID. Otherwise a
		// RestObject for the "player" class is built under playerObjectId, filled from the current
		// fields and saved asynchronously. On success isValid becomes true; on failure the error
		// is only logged. Local fields keep their values in both cases.
		if(SystemInfo.deviceUniqueIdentifier != Values.esenUDID){
       			RestObject playerObject = new RestObject("player", playerObjectId);
	        	playerObject["facebookId"] = fb_id;
	        	
				// facebookName is written only when non-empty, and canonName only when non-null,
				// so missing values do not overwrite what the server already has.
				if (!string.IsNullOrEmpty(fb_fullName))
				{
					playerObject["facebookName"] = fb_fullName;
				}
				
                playerObject["username"] = username;
                if (canonName != null)
                    playerObject["canonName"] = canonName.ToLower();

	        	playerObject["level"] = level;
	        	playerObject["xp"] = xp;
	        	playerObject["gold"] = gold;
	        	playerObject["silver"] = silver;
	        	// now use only energy current not max
	        	playerObject["energyCurrent"] = energy_current;
				// now use only blood points current not max
	        	playerObject["bloodPointsCurrent"] = bloodPoints_current;
	        	playerObject["canPVP"] = canPvP;
	        	playerObject["DeckPower"] = totalDeckPower;
				playerObject["locks"] = locks;
	
	        	// The card pointer targets playerCards and the meta pointer targets cards; the
	        	// meta pointer is written only inside this branch.
	        	if (avatarCardID != null && !avatarCardID.Equals(string.Empty))
	        	{
	        		playerObject["avatarCardId"] = RestObject.CreatePointer("playerCards", avatarCardID);
					if (avatarCardMetaID != null && !avatarCardMetaID.Equals(string.Empty))
						playerObject["avatarCardMetaId"] = RestObject.CreatePointer("cards", avatarCardMetaID);
	        	}
	
	        	// power ups
                playerObject["m3CommonPU"] = m3CommonPowerUps;
                // commonPowerUps and elitePowerUps are loaded by loadPlayerCard but not written
                // here; only the four mini-game lists are saved.
                playerObject["m3ElitePU"] = m3ElitePowerUps;
                playerObject["memCommonPU"] = memCommonPowerUps;
                playerObject["memElitePU"] = memElitePowerUps;

	        	//save the time you logged in!
				playerObject["lastLoggedIn"] = RestObject.CreateDate(serverDateTime);
				// Dates go through RestObject.CreateDate. lastLoggedIn, just above, comes from
				// serverDateTime rather than the device clock.
				playerObject["DailyRewardReceivedAt"] = RestObject.CreateDate(dailyReceivedDate);
                playerObject["consDailyReceived"] = consDailyReceived;
	        	playerObject["LastBPUsedAt"] = RestObject.CreateDate(lastBPUsedDate);
	        	playerObject["LastEnergyUsedAt"] = RestObject.CreateDate(lastEnergyUsedDate);
				
				playerObject["mainTutProgress"] = tutorialMode;
				playerObject["cardCollectionTutDone"] = matchingTutDone;
				playerObject["spinnerTutDone"] = spinnerTutDone;
				playerObject["evolveTutDone"] = evolveTutDone;
				playerObject["enhanceTutDone"] = enhanceTutDone;
				playerObject["refillTutDone"] = refillTutDone;
				playerObject["cardStealingTutDone"] = cardStealingTutDone;
				playerObject["lockTutDone"] = lockTutDone;
                playerObject["questTutDone"] = questTutDone;
				
	        	// version comes from CurrentBundleVersion and browser from ServerData.Instance,
	        	// not from this object's own version and browser fields.
	        	playerObject["version"] = CurrentBundleVersion.version;
				playerObject["platform"] = platform;
				playerObject["platformFB"] = platformFB;
				playerObject["browser"] = ServerData.Instance.browser;
				playerObject["deviceType"] = deviceType;
				
	        	playerObject["totalPVPWins"] = totalPVPWins;
				
				// save the deviceId into the deviceTokens, in case its a device the player has different accounts for.
                playerObject["deviceTokens"] = registrationIds;
				
                playerObject["paidUser"] = paidUser;
				playerObject["purchasedSilver"] = purchasedSilver;
				playerObject["purchasedGold"] = purchasedGold;
				
				playerObject["goldTweetedTime"] = RestObject.CreateDate(goldTweetedTime);
				
                playerObject["customerServiceMessageType"] = customerServiceMessageType;
                playerObject["isNotificationOff"] = isNotificationOff;
                
                playerObject["inventorySlot"] = inventorySlot;

                playerObject["fbEmail"] = email;

                playerObject["dailyQuests"] = dailyQuests;
                playerObject["dailyQuestDone"] = dailyQuestsDone;
                playerObject["dailyQuestProgress"] = dailyQuestProgress;
                playerObject["dailyQuestResetDate"] = RestObject.CreateDate(dailyQuestResetDate);

                playerObject["starterPackBought"] = starterPackBought;
	        	// The callback runs later. Every setter below calls savePlayer after each change,
	        	// so several saves can be in flight at the same time, each carrying the field
	        	// values from when it was built.
	        	playerObject.SaveAsync(delegate (bool success, string error)
	        	{
	        		if(success)
	        		{
	        			isValid = true;
	        		}
	        		else
	        		{
	        			Debug.Log(error);
	        		}
	        	});        
			}
    }


    public void writeDebugInfo()
    {
        Util.logR("current player: " + username);
        Util.logR("current avatar card: " + avatarCardID);
        Util.logR("current player level: " + level);
        Util.logR("current player xp: " + xp);
        Util.logR("current cards: " + myCards.Count);
    }

    /// <summary>
    /// create the player questdata if its not found in the dictionary, OR update it...
    /// </summary>
    /// <param name="questMapObjectId"></param>
    public void saveOrCreatePlayerQuestDataOnStart(string questMapObjectId)
    {
        // An existing entry gets numAttempts raised by one and is saved. A missing one is created
        // with an empty rewardsArray, stored, then saved. Either way saveOrCreateServerObject
        // receives the quest map id.
        PlayerQuestData t;
        if(questsDict.TryGetValue(questMapObjectId, out t))
        {
            //quest data is already loaded update it
            questsDict[questMapObjectId].numAttempts++;
            questsDict[questMapObjectId].saveOrCreateServerObject(questMapObjectId);
        }else{
            // create new quest data
            PlayerQuestData pqd = new PlayerQuestData();
			pqd.rewardsArray = new List<string>();
            questsDict.Add(questMapObjectId, pqd);
            questsDict[questMapObjectId].saveOrCreateServerObject(questMapObjectId);
        }
    }

    public void rewardQuestCardToPlayer(string cardMetaId, string questMapObjectId)
    {
        // An entry for questMapObjectId must already exist, normally created by
        // saveOrCreatePlayerQuestDataOnStart; otherwise the dictionary indexer throws
        // KeyNotFoundException.
        questsDict[questMapObjectId].rewardsArray.Add(cardMetaId);
        //don't need to save the player for this: this data is saved in matchManager BuildPlayerQuestDataAndSaveToServer
    }
	
	public void savePlayerCollectionData(string collectionObjectID)
	{
        // A new entry is created and saved only when the id is absent. An existing id is logged
        // and left alone, so a collection is claimed once.
        PlayerCollectionData t;
		PlayerCollectionData newPlayerCollection = new PlayerCollectionData();

        if (!collectionsDict.TryGetValue(collectionObjectID, out t))
        {
            collectionsDict.Add(collectionObjectID, newPlayerCollection);
			newPlayerCollection.saveOrCreateNewEntry(collectionObjectID);
		}
		else
		{
			Debug.Log("Collection already Claimed");
		}
	}
    
    public bool addXPAndCheckLevelup(int newXp)
    {
        // xp accumulates and is never reduced on level-up; each loop pass compares the running
        // total with the threshold of the current level. Example with the defaults: level 1, xp 0,
        // gain 55. 55 is at least 20 so the level becomes 2, at least 30 so it becomes 3, and at
        // least 45 so it becomes 4; 55 is below 67.5, so the loop ends and the method returns
        // true.
        bool ret = false;
        xp += newXp;
        while (xp >= getXpFromLevel(level))
        {
            level++;
            ret = true;
        }
        return ret;
    }

    public bool CheckNewCollections()
    {
        // Only an exact match between level and a collection's unlockLevel counts, and the first
        // match wins. A player who skips past an unlock level in one addXPAndCheckLevelup call
        // only sees the match for the final level.
        bool newCollAdded = false;
        
        CollectionMetaList all_collection_meta =  ServerData.Instance.all_collections;

        foreach (CollectionsMeta collMeta in all_collection_meta.cardCollections)
        {
            if(level == collMeta.unlockLevel)
            {
                newCollAdded = true;
                //We're using this variable to pass the name of the collection for the levelup dialog
                newCollName = collMeta.name;
                break;
            }
        }

        return newCollAdded;
    }


    // total amount of xp NEEDED for n+1 from level n
    public float getXpFromLevel(int level)
	{
	    // Computed recursively from level 1 up. With level2XP 20 and rate 0.5, levels 1, 2 and 3
	    // need 20, 30 and 45. From level 20 the growth rate is rateOfLevelChangeAfter20, so level
	    // 20 needs level 19's value times 1.1. Levels of 0 or below return the base value.
	    if(level <= 1)
	    {
	        return level2XP;
	    }
        else if (level >= 20)
        {
            float tempXp = getXpFromLevel(level - 1);
            return tempXp + tempXp * rateOfLevelChangeAfter20;
        }
        else
        {
            float tempXp = getXpFromLevel(level - 1);
            return tempXp + tempXp * rateOfLevelChange;
        }
	}


    /// <summary>
    /// changes the current player blood points
    /// </summary>
    /// <param name="val"></param>
    public void ChangeBloodPoints(int val)
    {
        // The Change setters only assign the value; unlike the Add and Subtract methods, they do
        // not save.
        bloodPoints_current = val;
    }

    /// <summary>
    /// changes the current player xp
    /// </summary>
    /// <param name="val"></param>
    public void ChangeXP(int val)
    {
        xp = val;
    }

    /// <summary>
    /// Changes the current player energy
    /// </summary>
    /// <param name="val"></param>
    public void ChangeEnergy(int val)
    {
        Debug.Log("CHANGING ENERGY TO: " + val);
        energy_current = val;
    }



    /// <summary>
    /// Does what the method name says.
    /// </summary>
    /// <param name="newCardMeta"></param>
    /// <param name="newAvatarData"></param>
    public void SwapAvatars(CardMeta newCardMeta, CardData newAvatarData)
    {
        // Any current avatar is first removed from the deck with a CardMover, then addAvatar
        // stores the new card's ids and saves. newCardMeta is not used in the steps shown.
        CardMover cm = new CardMover();
        // Check if there is an avatar
        if (getAvatar() != null)
        {
            // .. if so, remove the avatar from the deck
             CardData tempAvatar = getAvatar();
            cm.RemoveCardFromDeck(tempAvatar);
        }
        // set the passed in card as the new avatar
        addAvatar(newAvatarData);
    }


    ///--- Tester function
    public void VerifyCardLocations()
    {
        // Both loops iterate over copied lists, so cards can be moved between myCards and myDeck
        // while iterating. The first pass moves cards flagged inDeck into the deck, and the second
        // moves unflagged cards back to the collection.
        foreach (KeyValuePair<string, CardData> kvp in new List<KeyValuePair<string, CardData>>(myCards.Cards))
        {
            if (kvp.Value.inDeck)
            {
                myDeck.addCard(kvp.Value);
                myCards.RemoveCardFromDeck(kvp.Value);
            }
        }

        foreach (KeyValuePair<string, CardData> kvp in new List<KeyValuePair<string, CardData>>(myDeck.Cards))
        {
            if (!kvp.Value.inDeck)
            {
                myDeck.RemoveCardFromDeck(kvp.Value);
                myCards.addCard(kvp.Value);
            }
        }
    }


    public void LevelUp()
	{
		// Level changes are made elsewhere; this only saves the current state.
		savePlayer();
	}
	#region setteres, save data right away
	public void AddGold(int value)
	{
		// These setters add or subtract without bounds checks and then save, so a balance can go
		// below zero if the caller does not check first.
		gold += value;
		savePlayer();
    }
    public void SubtractGold(int value)
    {
        gold -= value;
        savePlayer();
    }
    public void AddSilver(int value)
    {
        silver += value;
        savePlayer();
    }
    public void SubtractSilver(int value)
    {
        silver -= value;
        savePlayer();
    }
    public void AddXP(int value)
    {
        xp += value;
		savePlayer();
    }
    public void SubtractXP(int value)
    {
        xp -= value;
		savePlayer();
    }

    public void ResetXP()
    {
        // Unlike AddXP and SubtractXP, this does not save.
        xp = 0;
    }
	
    public void AddBP(int value)
    {
        bloodPoints_current += value;
		savePlayer();
    }
    //restore the bp value by 1, we use lastBpUsedDate as the last time we used to calculate. so let's add bpTimer to change lastBpUsedDate time.
    public void SubtractBP(int value)
    {
		// At full blood points the regeneration clock restarts from now. Otherwise the date is
		// moved back to keep partial progress. For example, if Values.bpTimer were 300 and bpTimer
		// were 120, the date becomes now minus 180 seconds.
		if(bloodPoints_current == bloodPoints_max)//reset timer
		{
			lastBPUsedDate = ServerData.Instance.GetCurrentServerTime();
			bpTimer = Values.bpTimer;
		}
        else
        {
			lastBPUsedDate = ServerData.Instance.GetCurrentServerTime().AddSeconds((double)(bpTimer - Values.bpTimer)); //lastBpUsedDate += Values.bpTimer seconds
		}
        // The result is clamped at 0, so spending more than the player has empties the pool
        // instead of going negative.
        bloodPoints_current -= value;
        if (bloodPoints_current < 0) 
        {
            bloodPoints_current = 0;
        }
        savePlayer();
    }
	
	public void AddEnergy(int value)
	{
		energy_current += value;
		savePlayer();
	}
	public void SubtractEnergy(int value)
	{
		// Same clock handling as SubtractBP, but using energyTimer, Values.energyTimer and
		// lastEnergyUsedDate, with the same clamp at 0.
		if(energy_current == energy_max)//reset timer
		{
			lastEnergyUsedDate = ServerData.Instance.GetCurrentServerTime();
			energyTimer = Values.energyTimer;
		}
        else
        {
			lastEnergyUsedDate = ServerData.Instance.GetCurrentServerTime().AddSeconds((double)(energyTimer - Values.energyTimer));
		}
		energy_current -= value;
		if (energy_current < 0) 
		{
			energy_current = 0;
		}
		savePlayer();
	}

    public void AddLocks(int value)
    {
        locks += value;
        savePlayer();
    }

    public void SubtractLocks(int value)
    {
        locks -= value;
        savePlayer();
    }

    public void ActivateLock()
    {
        // Spends one lock through SubtractLocks, which also saves.
        SubtractLocks(1);
    }

    public string FindPlayerCard(string _playerCardObjectId)
    {
        // Searches the collection first and then the deck, and returns the card's meta id; when
        // the id is in neither list, it returns string.Empty.
        foreach (KeyValuePair<string, CardData> kvp in myCards.Cards)
        {
            if (kvp.Value.cardDataObjectId.Equals(_playerCardObjectId))
            {
                return kvp.Value.cardMetaId;
            }
        }

        foreach (KeyValuePair<string, CardData> kvp in myDeck.Cards)
        {
            if (kvp.Value.cardDataObjectId.Equals(_playerCardObjectId))
            {
                return kvp.Value.cardMetaId;
            }
        }

        return string.Empty;
    }
    
    // for random rewards
    public void AddRandomPowerUps_Common(int _total, Values.miniGameType _miniGameType)
    {
        // Each of the _total units goes to a random slot, because UnityEngine.Random.Range with
        // int bounds excludes the upper bound. An empty list gets nothing. Any other mini-game
        // type changes nothing, but the method still saves.
        if (_miniGameType == Values.miniGameType.match3)
        {
            for (int i = 0; i < _total; i++)
            {
                int qty = m3CommonPowerUps.Count;
                if (qty > 0)
                {
                    m3CommonPowerUps[UnityEngine.Random.Range(0, qty)]++;
                }
            }
        }

        if (_miniGameType == Values.miniGameType.memoryMatch)
        {
            for (int i = 0; i < _total; i++)
            {
                int qty = memCommonPowerUps.Count;
                if (qty > 0)
                {
                    memCommonPowerUps[UnityEngine.Random.Range(0, qty)]++;
                }
            }
        }

        savePlayer();
    }
    public void AddRandomPowerUps_Elite(int _total, Values.miniGameType _miniGameType)
    {
        // Same random distribution as AddRandomPowerUps_Common, applied to the elite lists.
        if (_miniGameType == Values.miniGameType.match3)
        {
            for (int i = 0; i < _total; i++)
            {
                int qty = m3ElitePowerUps.Count;
                if (qty > 0)
                {
                    m3ElitePowerUps[UnityEngine.Random.Range(0, qty)]++;
                }
            }
        }

        if (_miniGameType == Values.miniGameType.memoryMatch)
        {
            for (int i = 0; i < _total; i++)
            {
                int qty = memElitePowerUps.Count;
                if (qty > 0)
                {
                    memElitePowerUps[UnityEngine.Random.Range(0, qty)]++;
                }
            }
        }
        savePlayer();
    }

    public void AddCommonPowerups(int _index, int _value, Values.miniGameType _miniGameType)
    {
        // _index must be a valid slot of the chosen list, or the indexer throws
        // ArgumentOutOfRangeException. The value is not clamped, so the subtract variants can
        // leave negative counts.
        if (_miniGameType == Values.miniGameType.match3)
        {
            m3CommonPowerUps[_index] += _value;
        }
        if (_miniGameType == Values.miniGameType.memoryMatch)
        {
            memCommonPowerUps[_index] += _value;
        }
        savePlayer();
    }

    public void SubtractCommonPowerups(int _index, int _value, Values.miniGameType _miniGameType)
    {
        if (_miniGameType == Values.miniGameType.match3)
        {
            m3CommonPowerUps[_index] -= _value;
        }
        if (_miniGameType == Values.miniGameType.memoryMatch)
        {
            memCommonPowerUps[_index] -= _value;
        }
        savePlayer();
    }

    public void AddElitePowerups(int _index, int _value, Values.miniGameType _miniGameType)
    {
        if (_miniGameType == Values.miniGameType.match3)
        {
            m3ElitePowerUps[_index] += _value;
        }
        if (_miniGameType == Values.miniGameType.memoryMatch)
        {
            memElitePowerUps[_index] += _value;
        }
        savePlayer();
    }

    public void SubtractElitePowerups(int _index, int _value, Values.miniGameType _miniGameType)
    {
        if (_miniGameType == Values.miniGameType.match3)
        {
            m3ElitePowerUps[_index] -= _value;
        }
        if (_miniGameType == Values.miniGameType.memoryMatch)
        {
            memElitePowerUps[_index] -= _value;
        }
        savePlayer();
    }
    #endregion setteres

    public void setTutorialState(int state)
    {
        // Stores the state both in PlayerPrefs on the device and on the server through savePlayer.
        tutorialMode = state;
        PlayerPrefs.SetInt("tutorialMode",tutorialMode);
        savePlayer();
    }
    public int getTutorialState()
    {
        // Only the -1 sentinel triggers the PlayerPrefs lookup, which defaults to t_facebookLogin;
        // the value read is cached in tutorialMode.
        if(tutorialMode == -1)
        {
            tutorialMode =  PlayerPrefs.GetInt("tutorialMode", t_facebookLogin);
        }
        return tutorialMode;
    }


    public CardData FindStrongestCard(CardData excludingCardData1, CardData excludingCardData2, List<CardData> chosenCardData = null)
    {
        // Gathers cards from both the collection and the deck, with no duplicates. Cards whose
        // meta type is 2 or 3 and cards that are evolving are skipped. The two excluded cards and
        // everything in chosenCardData are then removed, and the strongest remaining card is
        // returned, or null when none remain.
        List<CardData> _playerCards = new List<CardData>();

        foreach(KeyValuePair<string, CardData> kvp in myCards.Cards)
        {
            CardData cData = kvp.Value;
            if((cData.cardMeta.type != 2) && (cData.cardMeta.type != 3) && !cData.isEvolving)
            {
                if (!_playerCards.Contains(cData))
                {
                    _playerCards.Add(cData);
                }
            }
        }

        foreach (KeyValuePair<string, CardData> kvp in myDeck.Cards)
        {
            CardData cData = kvp.Value;
            if((cData.cardMeta.type != 2) && (cData.cardMeta.type != 3) && !cData.isEvolving)
            {
                if (!_playerCards.Contains(cData))
                {
                    _playerCards.Add(cData);
                }
            }
        }

        if (excludingCardData1 != null)
        {
            if (_playerCards.Contains(excludingCardData1))
            {
                _playerCards.Remove(excludingCardData1);
            }
        }

        if (excludingCardData2 != null)
        {
            if (_playerCards.Contains(excludingCardData2))
            {
                _playerCards.Remove(excludingCardData2);
            }
        }

        if (chosenCardData != null)
        {
            if(chosenCardData.Count > 0)
            {
                foreach (CardData thisCard in chosenCardData)
                {
                    if (_playerCards.Contains(thisCard))
                    {
                        _playerCards.Remove(thisCard);
                    }
                }
            }
        }

        if (_playerCards.Count == 0)
        {
            return null;
        }

        // Higher defense wins, and attack breaks ties. A full tie keeps the earlier card. Example:
        // A (defense 5, attack 3), B (5, 4), C (4, 9) gives B, because C loses on defense despite
        // its attack.
        CardData highestCard = _playerCards[0];

        for (int i = 1; i < _playerCards.Count; i++)
        {
            if(highestCard.defense <= _playerCards[i].defense)
            {
                if (highestCard.defense == _playerCards[i].defense)
                {
                    if (highestCard.attack < _playerCards[i].attack)
                    {
                        highestCard = _playerCards[i];
                        continue;
                    }
                }
                else
                {
                    highestCard = _playerCards[i];
                    continue;
                }
            }
        }
        
        return highestCard;
	}

    public int GetCardTotal()
    {
        // Counts the collection and the deck; allCards and newCards are not included.
        return myCards.Cards.Count + myDeck.Cards.Count;
    }

	public int RemainingTimeOnBP(){
		
		// Returns the seconds until blood points are full again. The time left in the current
		// interval is added to one full interval per further missing point. Example with a timer
		// of 300: 700 seconds elapsed leaves a remainder of 100. With 3 of 5 points, diff is 2, so
		// the result is (300 - 100) + 300 = 500. A remainder of exactly 0 counts as a full
		// interval. At or above max the result is 0.
		int bpTimer = Values.bpTimer; //divide this perfectly into 3600
		DateTime serverTime  = ServerData.Instance.GetCurrentServerTime();
		TimeSpan span = serverTime.Subtract(lastBPUsedDate);
		int elapsedSeconds = (int)(span.TotalSeconds);
		int val = elapsedSeconds/bpTimer;
		int remainder = elapsedSeconds%bpTimer;
		if ( (bloodPoints_max - bloodPoints_current) < val)
		{
			val = bloodPoints_max - bloodPoints_current;
		}
		int diff = bloodPoints_max - bloodPoints_current;

		if (bloodPoints_current < bloodPoints_max && remainder == 0)
		{
			return bpTimer + (diff-1)*bpTimer;
		}
		else if (bloodPoints_current < bloodPoints_max && remainder > 0)
		{
			return (bpTimer - remainder) + (diff-1)*bpTimer;
		}
		else if (bloodPoints_current >= bloodPoints_max)
		{
			return 0;
		}
		return 0;
	}

    public int RemainingTimeOnEnergy(){
		
		// Same calculation as RemainingTimeOnBP, using Values.energyTimer, lastEnergyUsedDate and
		// the energy fields.
		int eTimer = Values.energyTimer; //divide this perfectly into 3600
		DateTime serverTime  = ServerData.Instance.GetCurrentServerTime();
		TimeSpan span = serverTime.Subtract(lastEnergyUsedDate);
		int elapsedSeconds = (int)(span.TotalSeconds);
		int val = elapsedSeconds/eTimer;
		int remainder = elapsedSeconds%eTimer;
		if ( (energy_max - energy_current) < val)
		{
			val = energy_max - energy_current;
		}
		int diff = energy_max - energy_current;

		if (energy_current < energy_max && remainder == 0)
		{
			return eTimer + (diff-1)*eTimer;
		}
		else if (energy_current < energy_max && remainder > 0)
		{
			return (eTimer - remainder) + (diff-1)*eTimer;
		}
		else if (energy_current >= energy_max)
		{
			return 0;
		}
		return 0;
	}

    public CardData ClosestEvolvingCard()
    {
        // Only myCards is scanned for evolving cards. Remaining times come from
        // EvolutionManager.GetRemainingTime, and the card with the smallest time is returned; on a
        // tie, the first card found wins. Returns null when nothing is evolving.
        List<CardData> possibleEvolvingCards = new List<CardData>();
        List<int> remainingEvolveTimerList = new List<int>();

        //get a list of all evolving cards
        foreach (KeyValuePair<string, CardData> kvp in myCards.Cards)
        {
            CardData cData = kvp.Value;
            if ((cData.isEvolving) && (!possibleEvolvingCards.Contains(cData)))
            {
                possibleEvolvingCards.Add(cData);
            }
        }

        //iterate over the evolving cards and check the time remaining until it is done
        for (int i = 0; i < possibleEvolvingCards.Count; i++)
        {
            remainingEvolveTimerList.Add(EvolutionManager.GetRemainingTime(possibleEvolvingCards[i], this));
        }

        //we found a card!
        if (remainingEvolveTimerList.Count > 0)
        {
            int lowestRemainingEvolveTimer = remainingEvolveTimerList[0];
            int cardIndex = 0;
            for (int i = 0; i < remainingEvolveTimerList.Count; i++)
            {
                if (remainingEvolveTimerList[i] < lowestRemainingEvolveTimer)
                {
                    lowestRemainingEvolveTimer = remainingEvolveTimerList[i];
                    cardIndex = i;
                }
            }
          
            //this is the card closest to finishing
            return possibleEvolvingCards[cardIndex];
        }

        
        return null;
    }

    public int RemainingDailyRewardTime(){
		
		// Seconds left in a 24-hour window that starts at dailyReceivedDate. For example, a reward
		// received 20 hours ago gives 86400 - 72000 = 14400. The value turns negative once more
		// than a day has passed.
		DateTime serverTime  = ServerData.Instance.GetCurrentServerTime();
		TimeSpan span = serverTime.Subtract(dailyReceivedDate);
		int elapsedSeconds = (int)(span.TotalSeconds);
		int val = 86400 - elapsedSeconds;

		return val;
	}

	//save to the server that this player was invited by FaceBook
	public void SaveToFacebookInvites(string inviteeID)
	{
		// Nothing is sent without a Facebook id or when this invitee is already recorded. The
		// invite record points at this player and starts with goldClaimed set to false.
		if (!fbInvites.Contains(inviteeID) && !string.IsNullOrEmpty(fb_id))
		{

            var parseObject = new RestObject ("facebookInvites"){
                { "inviter", RestObject.CreatePointer ("player", playerObjectId) },
                { "inviterFacebookID", fb_id },
				{ "inviteeFacebookID", inviteeID},
				{ "goldClaimed", false},
			};
			
			parseObject.SaveAsync (delegate (bool success, string error) {
				// fbInvites is updated only after the server confirms. The contains check is
				// repeated because two saves for the same invitee can both be in flight.
				if (success) {
                    //refresh fbInvites collectiona and add new object.
                    if (!fbInvites.Contains(inviteeID))
						fbInvites.Add(inviteeID);
				}
				else
				{
					Debug.Log(error);
				}
			});
		}
	}
    
    public void CheckAndUpdateDailyQuest(int type, int point = 1)
    {
        // Finds the first quest in dailyQuestMeta with the given type and adds point to the
        // progress at the same index. When no quest matches, nothing changes.
        int index = -1;

        //Checking the quest on our local daily quests list
        for (int i = 0; i < dailyQuestMeta.Count; i++)
        {
            if (dailyQuestMeta[i].questType == type)
            {
                index = i;
                break;
            }
        }

        if (index >= 0)
        {
            dailyQuestProgress[index] +=  point;
        }
    }

    public int RemoveDailyQuest(DailyQuestsMeta daily)
    {
        // The quest's position in dailyQuests is used to remove the matching entries from
        // dailyQuestMeta and dailyQuestProgress, so the quest must be in dailyQuests; otherwise
        // IndexOf gives -1 and RemoveAt throws. Its progress is kept in previousQuestProgress, and
        // the returned index tells AddNewQuest where to insert the replacement.
        previousQuestProgress = 0;

        // Add this to the done list
        dailyQuestsDone.Add(daily.objectId);
        int index = dailyQuests.IndexOf(daily.objectId);
        // Remove it from the progressing list
        dailyQuests.Remove(daily.objectId);
        // Remove the quests meta from the progressing list
        dailyQuestMeta.RemoveAt(index);
        //Store the previous quest progress and remove it from the progress list
        previousQuestProgress = dailyQuestProgress[index];
        dailyQuestProgress.RemoveAt(index);

        return index;
    }

    public void AddNewQuest(DailyQuestsMeta daily, int index, int previousQuestType)
    {
        // Inserts at the same index in all three lists to keep them aligned. Progress carries over
        // from the quest just removed only when the quest types match; otherwise it starts at 0.
        // Call this after RemoveDailyQuest.
        dailyQuests.Insert(index, daily.objectId);
        dailyQuestMeta.Insert(index, daily);

        int newQuestProgress = 0;
        
        // check if the pickedQuest is the same as the previous quest, pass back the previous progress.
        if (daily.questType == previousQuestType)
        {
            newQuestProgress = previousQuestProgress;
        }

        dailyQuestProgress.Insert(index, newQuestProgress);
    }

    public void ClearDailyQuests()
    {
        // New list objects replace the old ones, so any other reference to the old lists keeps its
        // contents.
        dailyQuests = new List<string>();
        dailyQuestProgress = new List<int>();
        dailyQuestMeta = new List<DailyQuestsMeta>();
        dailyQuestsDone = new List<string>();
    }

    public int getSeasonResetCost(int seasonIdx)
    {
        // The cost grows linearly with the season. For example, with a base cost of 10 and a
        // multiple of 2, season 3 costs 60. Season values below 1 are priced as season 1.
        int multiplier = seasonIdx; // starts at idx 1
        if (multiplier < 1) { multiplier = 1; } // defense
        return (int)(Values.seasonResetCost * Values.seasonResetMultiple * multiplier);

    }

    public void resetSeason(int seasonIdx, System.Action<string, bool, bool> onComplete)
    {       
        // The server call receives the player id, the season and the computed cost. onComplete
        // receives a message, a success flag and a third flag. That third flag is true on success
        // and on a network failure, and false when the server answers without values.
        int resetCost = getSeasonResetCost(seasonIdx);
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("playerObjectId", playerObjectId);
        parameters.Add("seasonIdx", seasonIdx);
        parameters.Add("cost", resetCost);

        ServerData.Instance.addCloudGlobalParameters(parameters);

        RestAPI.CallFunctionAsync("resetSeason", parameters, delegate(bool success, string jsonData, string error)
       {
           if (success)
           {
               Dictionary<string, object> jsonDict = Json.Deserialize(jsonData) as Dictionary<string, object>;

               // A reply with values carries the new gold total, which is read in place of a local
               // deduction, and refreshed quest records. Only quests already in questsDict are
               // updated.
               if(jsonDict.ContainsKey("values")) //if no values, most likely network error
               {                   
                   //update gold; gold was deducted in server
                   int.TryParse(jsonDict["gold"].ToString(), out gold);

                   // The top bar, if present, is refreshed after gold changes so the displayed
                   // amount matches.
                   if (GameObject.Find("TopBar_Canvas")) GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>().ChangeGold();

                   //update all quest data
                   List<object> jsonData2 = jsonDict["values"] as List<object>;
                   for (int i = 0; i < jsonData2.Count; i++)
                   {
                       RestObject obj2 = new RestObject(jsonData2[i] as Dictionary<string, object>);
                       string pqId = obj2.Get<RestObject>("questId").ObjectId;
                       if (questsDict.ContainsKey(pqId))
                       {
                           PlayerQuestData playerQuestData = questsDict[pqId];
                           playerQuestData.loadFromServerObject(obj2);
                       }
                   }
                   onComplete.Invoke("Season Reset Complete.", true, true);
               }
               else
               {
                   //show gold dialog instead, better to show gold dialog under canvas so that its on top
                   onComplete.Invoke(jsonDict["result"].ToString(), false, false);
                   // A reply without values passes its result text to onComplete, then opens the
                   // gold tab of the store through the top bar, if it exists.
                   if (GameObject.Find("TopBar_Canvas"))
                   {
                       Values.currStoreTab = 1;
                       GameObject.Find("TopBar_Canvas").GetComponent<TopBar_Canvas>().LoadStoreMessage(storePackType.gold);
                   }
               }
           }
           else
           {
               // A failed call logs the error and reports a generic network message instead of the
               // server's text.
               Debug.LogError(error);
               onComplete.Invoke("Network error. Please try again or contact us through the Settings screen.", false, true);
           }
       });
    }
}
