/*
	For storing static variables
 */

using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// Holds the game's shared configuration, id tables and lookup data as static members, so every
/// scene reads and writes the same values without needing an instance of the component. The static
/// helpers build on these fields: IsReadyForBattle checks the player's deck against
/// minimumCardAllowedInBattle and minimumCharCard, and IsAllowedToSendToAmplitude filters event
/// names through tiered arrays that InitAmplitudeEvents must fill first.
/// </summary>
public class Values : MonoBehaviour
{
	// Page References
	public const int c_character = 1, c_abilities = 2, c_artifacts = 3, c_charCreature = 4, c_charMinions = 5;
	/// <summary>
	/// These aliases reuse the page numbers 1, 2 and 3, so c_singular equals c_character, c_ability
	/// equals c_abilities and c_backup equals c_artifacts. A comparison against either name matches
	/// the same type value.
	/// </summary>
	public const int c_singular = c_character, c_ability = c_abilities, c_backup = c_artifacts;
	/// <summary>
	/// Members take the default enum values 0 to 4 in declaration order, so inserting a member
	/// renumbers the ones after it.
	/// </summary>
	public enum CARD_TYPE { CARD_COIN, CARD_COLLECTION, CARD_EVOLVE, CARD_ENHANCE, CARD_SEASON }

	public static string parseDevAppID = "YOUR_PARSE_DEV_APP_ID";
	public static string parseDevDotNetKey = "YOUR_PARSE_DEV_DOTNET_KEY";
	public static string parseProdAppID = "YOUR_PARSE_PROD_APP_ID";
	public static string parseProdDotNetKey = "YOUR_PARSE_PROD_DOTNET_KEY";
	public static string esenUDID = "YOUR_TEST_DEVICE_UDID";
	//Sound
	public enum musicNames
	{
		/// <summary>
		/// Implicit values are mainTitle 0, newMusic 1 and grandGuinol 2.
		/// </summary>
		mainTitle,
		newMusic,
		grandGuinol}
	;

	/// <summary>
	/// Both sources start as null and are shared by every scene; code that plays audio through them
	/// must cope with null until a source is assigned.
	/// </summary>
	public static AudioSource music = null;
	public static AudioSource sound = null;



	//CardData
	public static string[] charCardNames = new string[9] {
		"ethan",
		"victor",
		"dorian",
		"malcom",
		"vanessa",
		"caliban",
		"lyel",
		"madam",
		"bronna"};
	
	
	
	/// <summary>
	/// Eight names at indices 0 to 7; any index used to read this array must stay in that range.
	/// </summary>
	public static string[] symbolNames = new string[8]{
		"onk",
		"spider",
		"snake",
		"allseeing",
		"bug",
		"cross",
		"eye",
		"scorp"
		};



	/// <summary>
	/// These have no initializer, so they read as 0 until something assigns them.
	/// </summary>
	public static int pvpRewardGold;
	public static int pvpLossGold;
	public static int pvpRewardSilver;
	public static int pvpLossSilver;
	
	
	
	
	/// <summary>
	/// Elite power-up names for the match-3 game, at indices 0 to 2.
	/// </summary>
	public static string[] match3ElitePowerUp = new string[3]{
		"heal",
		"damage",
		"wildcard"};
	
	/// <summary>
	/// Common power-up names for the match-3 game, at indices 0 to 3.
	/// </summary>
	public static string[] match3CommonPowerUp = new string[4] {
		"shuffle",
		"hammer",
		"bomb",
		"switch"};
	
	
	/// <summary>
	/// Both lists start empty rather than null, so they can be added to without first being
	/// created.
	/// </summary>
	public static List<string> abilityNames = new List<string> ();
	public static List<string> abilityDescribed = new List<string> ();
	/// <summary>
	/// Indexed by the a_ ability ids declared further down: slot 0 is empty because no ability uses
	/// id 0, a_addAttack 1 maps to "attack_plus", and a_removeCard 14 maps to "abRemoveCard". The
	/// array length of 15 matches totalAbilities.
	/// </summary>
	public static string[] abilitiesSymbols = new string[15] {
		string.Empty,
		"attack_plus",
		"heart_plus",
		"bloodDrop",
		"skullFinal",
		"SnowflakeAll",
		"crown",
		"bloodDropAll",
		"heart_plusAll",
		"Snowflake",
		"fireBallAll",
		"switchsymbol",
		"fireBall",
		"poisonBottleSmall",
		"abRemoveCard"
		
		};
		
	
	
	/// <summary>
	/// Declared without an initializer, so the field stays null until it is assigned. Reading it
	/// earlier throws a NullReferenceException.
	/// </summary>
	public static Dictionary<int, string> abilityDesc;
	/// <summary>
	/// Tuning numbers with no initializer; each reads as 0 until it is assigned.
	/// </summary>
	public static float evolveCostModifier;
	public static int enhanceCostDelta;
	public static float refreshTimer;
	public static int dailyGold;
	public static int dailySilver;
	public static float dailyRate;
	public static int dailyGoldiOS;
	public static int dailySilveriOS;
	public static float dailyRateiOS;
	public static int cardStealingLowerRange;
	public static int cardStealingUpperRange;
	public static float cardStealingRangeModifier;
	public static int maximumAllowedInventory;
	public static Dictionary<int,string> abilityType;
	
	
	//miniGames
	public static string[] memoryCommonPowerUp = new string[2] {
		"Hints",
		"ExtraLife"};
	
	
	public static string[] memoryElitePowerUp = new string[2] {
		"Reveal",
		"Match"};
	
	
	
	/// <summary>
	/// Game-mode ids 1 to 4; the trailing comments give the display name of each mode.
	/// </summary>
	public static int gt_match3 = 1;//"Match3",
	public static int gt_matching = 2;//"Memory Matching",
	public static int gt_pveBattle = 3;//"PvE Battle",
	public static int gt_pvpBattle = 4;//"PvP Battle",
	
	
	
	
	//scenes+
	public static string[] scenes = {"Match3","mg3d","Battle","Quests","MainMenu","EpisodeSelection","DeckBuilder","Debug","PVPMenu","CardCollections","EvolveScreen","LeaderBoards","WheelOfFortune","EnhanceScreen","ChooseAvatar","TestScreen","HomeScreen","Store","TourMenu"};
	
	/// <summary>
	/// Each scn_ value is an index into scenes, not a scene name. For example,
	/// scenes[scn_deckBuilder] is scenes[6], which is "DeckBuilder". Adding or reordering entries
	/// in scenes means every index after the change must be updated to match.
	/// </summary>
	public static int scn_match3 = 0;
	public static int scn_memory = 1;
	public static int scn_battle = 2;
	public static int scn_quests = 3;
	public static int scn_mainMenu = 4;
	public static int scn_epiSelection = 5;
	public static int scn_deckBuilder = 6;
	public static int scn_debug = 7;
	public static int scn_pvpMenu = 8;
	public static int scn_cardCollection = 9;
	public static int scn_evolveScreen = 10;
	public static int scn_leaderboardScreen = 11;
	public static int scn_wheelOfFortune = 12;
	public static int scn_enhanceScreen = 13;
	public static int scn_chooseAvatar = 14;
	public static int scn_testScreen = 15;
	public static int scn_homeScreen = 16;
	public static int scn_storeScreen = 17;
	public static int scn_tournament = 18;
	
	
	
	
	//Game Type
	public static Dictionary<int,string> gameType;
	/// <summary>
	/// Like the other dictionaries declared without an initializer, these stay null until assigned.
	/// </summary>
	public static Dictionary<int,string> collectionType;
	public static Dictionary<int,string> matchingDeckLayout;
	public static Dictionary<int,string> pvpBattleType;
	public static Dictionary<int,string> storeType;
	public static Dictionary<int,string> platformType;
	public static Dictionary<int,string> priceType;
	public static Dictionary<int,string> notificationType;
	public static Dictionary<int,LeveledUpIncentiveMeta> levelUpIncentives;
	
	
	
	
	
	public static string tutorialPlayerID;
	public static string vIvesPlayerID;
	public static bool amplitudeOn;
	public static bool flurryOn;
	public static int amplitudeLevel;
	
	public static int forceUpgradeVersioniOS;
	public static int forceUpgradeVersionAndroid;
	public static string forceUpgradeAndroidURL;
	public static string forceUpgradeiOSURL;
	
	/// <summary>
	/// Unity colors take RGBA components in the range 0 to 1. Victory is a light grey, Fail a dark
	/// red, and Inactive a darker grey.
	/// </summary>
	public static Color color_Victory = new Color (0.74f, 0.74f, 0.74f, 1f);
	public static Color color_Fail = new Color (0.66f, 0.05f, 0.05f, 1f);
	public static Color color_Inactive = new Color (0.42f, 0.42f, 0.42f, 1f);
	
	public static Color color_Blood = new Color(0.76f,0.17f,0.02f,1f);
	
	/// <summary>
	/// Quest tuning values with defaults; all are static rather than const, so they can be
	/// overwritten at runtime.
	/// </summary>
	public static int questEpisodeLockIdx1 = 3;
	public static int questEpisodeLockIdx2 = 5;
	public static int questWinSilver = 10;
	public static int questPVPXP = 6;
	public static int questMatchingXP = 3;
	public static int questMatch3XP = 4;
	
	public static int questWinGold = 3;
	
	public static int questMaxRewards = 3;
	
	
	/// <summary>
	/// A shared counter that starts at 0; being static, it keeps its value across scene loads.
	/// </summary>
	public static int totalImageLoaded = 0;
	
	
	//abilities
	public static int a_addAttack = 1;
	/// <summary>
	/// Ability ids 1 to 14, continuing from a_addAttack = 1; each id is also the index of its icon
	/// name in abilitiesSymbols.
	/// </summary>
	public static int a_addHealth = 2;
	public static int a_blood_decreaseAttack = 3;
	public static int a_death = 4;
	public static int a_freezeAll = 5;
	public static int a_attackBoss = 6;
	public static int a_bloodAll_decreaseAttack = 7;
	public static int a_healthAll = 8;
	public static int a_freeze = 9;
	public static int a_fireAll_decreaseHealth = 10;
	public static int a_changeSymbol = 11;
	public static int a_fire_decreasehealth = 12;
	public static int a_poison = 13;
	public static int a_removeCard = 14;
	/// <summary>
	/// Equal to the length of abilitiesSymbols, including the unused slot 0, so valid ability ids
	/// run from 1 to totalAbilities − 1, which is 14.
	/// </summary>
	public static int totalAbilities = 15;

	//Analytics
	public static string parseDevTutPlayerID = "CSJSDqq9Ej";
	public static string parseProdTutPlayerID = "ZmPwH2H2YY";
	public static string parseProdVIvesPlayerID = "W1KTCgtW6N";
	public static string parseDevVIvesPlayerID = "srg0mkDLCz";
	public static string internetErrorObjName = "internetError";
	
	//events simplified
	public static string al_match3TutReplay = "Match3 Tutorial Replay";
	/// <summary>
	/// IsAllowedToSendToAmplitude compares event names to these values with exact, case-sensitive
	/// string equality. Changing a value changes which tier it matches only if the same field is
	/// also used in the level arrays.
	/// </summary>
	public static string al_purGoldCardPack = "Purchase Gold Card Pack";
	public static string al_purSilverCardPack = "Purchase Silver Card Pack";
	public static string al_evolve = "Evolve";
	public static string al_enhance = "Enhance";
	public static string al_inAppPurchase = "In App Purchase Started";
	public static string al_inAppPurchaseCompleted = "In App Purchase Completed";
	public static string al_purGoldSpinner = "Purchase Gold Spinner";
	public static string al_speedUpEvolve = "Speed Up Evolve";
	public static string al_refillBlood = "Refill Blood";
	public static string al_refillEnergy = "Refill Energy";
	public static string al_cardIntoDeck = "Move Card To Deck";
	public static string al_battle = "Battle";
    public static string al_stealBattle = "Steal Battle";
	public static string al_collectionCompleted = "Collection Completed";
	public static string al_collectionRewardClaimed = "Collection Reward Claimed";
	public static string al_eventParticipation = "Event Participation";
	public static string al_purGoldPowerUp = "Purchase Gold PowerUp";
	public static string al_purSilverPowerUp = "Purchase Silver PowerUp";
	public static string al_usedPowerUp = "Used PowerUp";
	public static string al_avatarInitial = "Avatar Initial";
	
	public static string al_purLock = "Purchase Lock";
	public static string al_usedLock = "Used Lock";
	public static string al_powerUpUsed_Shuffle = "Shuffle PowerUp Used";
	public static string al_powerUpUsed_Hammer = "Hammer PowerUp Used";
	public static string al_powerUpUsed_Bomb = "Bomb PowerUp Used";
	public static string al_powerUpUsed_Switch = "Switch PowerUp Used";
	public static string al_powerUpUsed_Heal = "Heal PowerUp Used";
	public static string al_powerUpUsed_Damage = "Damage PowerUp Used";
	public static string al_powerUpUsed_50 = "50/50 PowerUp Used";
	
	public static string al_powerUpUsed_ExtraLife = "ExtraLife PowerUp Used";
	public static string al_powerUpUsed_Reveal = "Reveal PowerUp Used";
	public static string al_powerUpUsed_Match = "Match PowerUp Used";
	public static string al_inGamePowerUpPurCancel = "Cancel In-game PowerUp Purchase";
	
	public static string al_removeCardFromDeck = "Remove Card From Deck";
	public static string al_sellACard = "Sell A Card";
	public static string al_quest = "Quest Event";
	public static string al_abilityCard = "Abilties Used In Battle";
	
	public static string al_refill = "Refill";
	
	public static string al_dailyRewardClaim = "Claim Daily Reward";
	public static string al_tutorialEvent = "Tutorial Event";
	
	public static string al_goldEarned = "Gold Earned";
	public static string al_goldSpent = "Gold Spent";
	public static string al_silverEarned = "Silver Earned";
	public static string al_silverSpent = "Silver Spent";
	
	public static string al_twitterEvent = "Twitter Event";
	
	public static string al_facebookShare = "Facebook Share";
	
	public static string al_battleTutorial = "Battle Replay Tutorial";
	
	public static string al_expandInventory = "Expand Inventory";
	
	public static string al_AIbattleOn = "AIbattleOn";
	
	public static string al_dailyQuestClaim = "Daily Quest Claim";
	
	
	/// <summary>
	/// These arrays stay null until InitAmplitudeEvents runs, so it must be called before any
	/// filtering.
	/// </summary>
	public static string[] level1Events;
	public static string[] level2Events;
	public static string[] level3Events;
	
	
	//Achievements

	
	public static string ach_chooseAvatar;
	/// <summary>
	/// The unsuffixed achievement fields have no initializer in this class and read as null until
	/// assigned.
	/// </summary>
	public static string ach_tutorial;
	public static string ach_match3;
	public static string ach_memory;
	public static string ach_bossbattle;
	public static string ach_attackplayer;
	public static string ach_powerup;
	public static string ach_newepisode;
	public static string ach_evolve;
	public static string ach_enhance;
	public static string ach_attack5times;
	public static string ach_onecollection;
	public static string ach_threecollections;
	public static string ach_fivequest;
	public static string ach_spinner;
	public static string ach_level10;
	public static string ach_level20;

	/// <summary>
	/// Android achievement ids, assigned as literals; they sit alongside the unsuffixed fields
	/// above.
	/// </summary>
	public static string ach_chooseAvatarAndroid = "CgkIvP_Fn6oTEAIQBA";
	public static string ach_tutorialAndroid = "CgkIvP_Fn6oTEAIQAQ";
	public static string ach_match3Android = "CgkIvP_Fn6oTEAIQAg";
	public static string ach_memoryAndroid = "CgkIvP_Fn6oTEAIQAw";
	public static string ach_bossbattleAndroid = "CgkIvP_Fn6oTEAIQBw";
	public static string ach_attackplayerAndroid = "CgkIvP_Fn6oTEAIQBQ";
	public static string ach_powerupAndroid = "CgkIvP_Fn6oTEAIQCA";
	public static string ach_newepisodeAndroid = "CgkIvP_Fn6oTEAIQCQ";
	public static string ach_evolveAndroid = "CgkIvP_Fn6oTEAIQCg";
	public static string ach_enhanceAndroid = "CgkIvP_Fn6oTEAIQCw";
	public static string ach_attack5timesAndroid = "CgkIvP_Fn6oTEAIQDA";
	public static string ach_onecollectionAndroid = "CgkIvP_Fn6oTEAIQDQ";
	public static string ach_threecollectionsAndroid = "CgkIvP_Fn6oTEAIQDg";
	public static string ach_fiveQuestAndroid = "CgkIvP_Fn6oTEAIQDw";
	public static string ach_spinnerAndroid = "CgkIvP_Fn6oTEAIQEA";
	public static string ach_level10Android = "CgkIvP_Fn6oTEAIQEQ";
	public static string ach_level20Android = "CgkIvP_Fn6oTEAIQEg";
	
	//Messages
	public static string messageOfTheDay;
	/// <summary>
	/// Defaults to false, like every bool field here without an initializer.
	/// </summary>
	public static bool canShowMessage;

	
	public static string lboard_totalwin;

	public static string lboard_totalwinAndroid = "CgkIvP_Fn6oTEAIQBg";
	public static string disableGPGS = "DisableGPGS";
	
	//Achievements
	public static string match3Count = "Match3Count";
	/// <summary>
	/// Fixed key strings, one per tracked counter.
	/// </summary>
	public static string mmCount = "MemoryMatchingCount";
	public static string avatarCount = "AvatarCount";
	public static string powerUpCount = "PowerUpCount";
	public static string evolveCount = "EvolveCount";
	public static string enhanceCount = "EnhanceCount";
	public static string spinnerCount = "SpinnerCount";
	
	
	//store
	public static int commonSilverRefillCost;
	/// <summary>
	/// Refill costs split by rarity and by currency. Each reads as 0 until assigned.
	/// </summary>
	public static int uncomSilverRefillCost;
	public static int rareSilverRefillCost;
	public static int legendSilverRefillCost;
	
	public static int commonGoldRefillCost;
	public static int uncomGoldRefillCost;
	public static int rareGoldRefillCost;
	public static int legendGoldRefillCost;
	
	
	
	//Flurry
	public static int f_store = 1;
	/// <summary>
	/// Numeric codes 1 to 8, continuing from f_store = 1.
	/// </summary>
	public static int f_url = 2;
	public static int f_quest = 3;
	public static int f_collection = 4;
	public static int f_tournament = 5;
	public static int f_event = 6;
	public static int f_cardDetail = 7;
	public static int f_specialStore = 8;
	
	/// <summary>
	/// Platform filter values. Here 0 means both platforms, 1 Android and 2 iOS.
	/// </summary>
	public static int fplat_both = 0;
	public static int fplat_android = 1;
	public static int fplat_iOS = 2;
	
	/// <summary>
	/// Paying-status filter, with the same layout: 0 means both groups, 1 paid users and 2 unpaid
	/// users.
	/// </summary>
	public static int fvip_both = 0;
	public static int fvip_paidUser = 1;
	public static int fvip_unPaidUser = 2;
	
	
	//twitter
	public static string notificationProfile;
	public static string powerUpPurchasePackId;
	public static string twitterImageMessage;
	public static string twitterDownloadLink;
	public static string twitterPvPMessage;
	/// <summary>
	/// Created empty, so it can be added to without a null check.
	/// </summary>
	public static List<string> tweetImages = new List<string>();
	
	//PVP
	public static bool pvp_historyRefresh = false;
	/// <summary>
	/// Shared flags that start false.
	/// </summary>
	public static bool tourRecentRefresh = false;
	
	/// <summary>
	/// Chat channel names used as plain string keys.
	/// </summary>
	public static string globalChannel = "Global";
	public static string season1Channel = "Season1";
	public static string season2Channel = "Season2";
	
	
	//Push
	public static bool pushAndroid_on;
	
	
	
	//RateApp
	public static string rateMessage;
	public static int rateLevel;
	public static int upperLimitRateLevel;
	public static bool rateAllowedIOS;
	public static bool rateAllowedAndroid;
	
	//SHIELD
	public static int shieldLengthHours;
	public static bool shieldsActive;
	public static bool shieldsProd_Active;
	
	//Deck Management
	public static int minimumCardAllowedInBattle;
	public static int minimumCharCard;
	/// <summary>
	/// Deck and inventory defaults: up to 20 recent PvP entries shown, a 55-card inventory, 5 extra
	/// slots per expansion and a slot cost of 100. minimumCardAllowedInBattle and minimumCharCard
	/// have no initializer and stay 0 until assigned.
	/// </summary>
	public static int maximumPvPRecentShown = 20;
	public static int maximumInventory = 55;
	public static int additionalSlot = 5;
	public static int slotCost = 100;
	
	
	public static int totalFeaturedCards;
	
	public static int twitterGold;
	public static int facebookGold;
	
	public static string goldTweetMessage;
	public static int goldTweetTimer;
	
	public static bool enableFacebookInvite;
	public static bool enableMotD;
	
	public static string tournamentRulesPage;
	
	public static bool notificationOn;
	
	
	/// <summary>
	/// Rarity steps of 10. IsReadyForBattle filters with the literal 20, which equals
	/// rarityUncommon, so its candidate cards are common and uncommon ones only.
	/// </summary>
	public static int rarityCommon = 10;
	public static int rarityUncommon = 20;
	public static int rarityRare = 30;
	public static int rarityLegendary = 40;
	
	/// <summary>
	/// Unlike the other id-to-name dictionaries, these three are created empty, so lookups work
	/// before any data is loaded.
	/// </summary>
	public static Dictionary<int,string> cardType = new Dictionary<int, string> ();
	public static Dictionary<int,string> rarityType = new Dictionary<int, string> ();
	public static Dictionary<int,string> symbolType = new Dictionary<int, string> ();
	
	
	
	/// <summary>
	/// Implicit values are match3 0 and memoryMatch 1.
	/// </summary>
	public enum miniGameType
	{
		match3,
		memoryMatch
	}
	
	
	
	
	
	//LOCAL NOTIFICATIONS
	
	
	public static int n_PVPBattle = 1;
	/// <summary>
	/// Notification ids continue from n_PVPBattle = 1 through all three groups up to 20. Each value
	/// is different, so a new id must not reuse one already taken.
	/// </summary>
	public static int n_stolenCard  = 2;
	public static int n_evolvedCard = 3;
	public static int n_enhancedCard = 4;
	public static int n_collection = 5;
	public static int n_nextQuest = 6;
	public static int n_customerServiceMessage = 7;

	//push messages
	public static int n_userMessage = 8;
	public static int n_clanMessage = 9;
	public static int n_tournament = 10;
	public static int n_playerProgression = 11;
	public static int n_artifactsUsage= 12;
	public static int n_bpAndEnergyShortage =13;

	//more local notifications
	public static int n_dailyReward = 14;
	public static int n_inventoryExceed = 15;
	public static int n_BotBattle = 16;
	public static int n_facebookReferral = 17;
	public static int n_seasonUnlock = 18;
	public static int n_lockExpired = 19;
	public static int n_newFriend = 20;
	
	
	//LocalNotificationTypes
	
	public static int ln_evolve = 1;
	/// <summary>
	/// Local notification kinds 1 to 4, continuing from ln_evolve = 1.
	/// </summary>
	public static int ln_bloodpoint = 2;
	public static int ln_energy = 3;
	public static int ln_dailyReward = 4;
	
	/// <summary>
	/// Title and body pairs for the "full" notifications.
	/// </summary>
	public static string ln_bpTitle = "Blood points are full";
	public static string ln_bpMessage = "Lets create some chaos";
	
	public static string ln_energyTitle = "Energy is full";
	public static string ln_energyMessage = "Lets continue to explore";
	
	
	
	/// <summary>
	/// Opening messages for the three chat channels. They have no initializer and stay null until
	/// assigned.
	/// </summary>
	public static string globalInitialMessage;
	public static string season1InitialMessage;
	public static string season2InitialMessage;
	
	/// <summary>
	/// Returns false only while startup data is still loading and the connection is up. When
	/// loading has finished, or when there is no connection, it returns true, so callers waiting on
	/// it are not held back when the device is offline.
	/// </summary>
	public static bool serverInitComplete ()
	{
		// The loop body returns on its first pass, so this works as a single test rather than a
		// wait.
		while (ServerData.Instance.allStartupDataLoaded == false
		       && ServerData.Instance.internetConnected) {
			return false;
		}		
		return true;
	}
	
	
	
	
	/// <summary>
	/// Checks three things in order: deck size, then the number of character cards, then whether
	/// the player has an avatar. It sets a flag for the first check that fails. If any check fails,
	/// it shows a message that leads to the deck builder and returns false. In the t_pvpAttacked
	/// tutorial state it fills the deck instead of failing, and it always returns true.
	/// </summary>
	public static bool IsReadyForBattle ()
	{
		bool passBattleRequirements = true;
		bool enoughCards = false;
		bool minCharCardCond = false;
		bool hasAvatarCard = false;
		int charCount = 0;
		
		
		// The local player data from ServerData. Every step below reads and changes this object.
		PlayerData cp = ServerData.Instance.my_player;
		
		//# of cards
		if (cp.myDeck.Cards.Count < minimumCardAllowedInBattle) {
			
			passBattleRequirements = false;
			// Selects the deck-size message at the end, as long as the tutorial branch below does
			// not clear it.
			enoughCards = true;

			// Tutorial fill step. First, cards are moved from the collection into the deck until
			// the gap is closed. For example, with a minimum of 10 and 7 cards in the deck, count
			// is 3, so up to 3 cards are moved.
			if (cp.getTutorialState () == cp.t_pvpAttacked) {
				int count = minimumCardAllowedInBattle - cp.myDeck.Cards.Count;
				int cIdx = 0;
				if (cp.myCards.Cards.Count > 0) {
					// The loop runs over a copy of the dictionary, because removing from
					// cp.myCards.Cards while enumerating it directly would throw an
					// InvalidOperationException.
					foreach (KeyValuePair<string,CardData> cd in new List<KeyValuePair<string,CardData>> (cp.myCards.Cards)) {
						CardData c = cd.Value;
						c.addToDeck ("Deck 1");
						cp.myCards.Cards.Remove (c.cardDataObjectId);
						cp.myDeck.addCard (c);
						c.saveToServerObject (ServerData.Instance.my_player.myDeck);
						cIdx++;
						// Stops once exactly count cards have moved. If the collection is smaller
						// than count, all of its cards move.
						if (cIdx == count) {
							break;
						}
					}
				}
				
				if (cp.myDeck.Cards.Count < minimumCardAllowedInBattle) {
					// If the collection could not close the gap, new cards are created. How many
					// depends on the minimum and cp.GetCardTotal().
					int remCount = minimumCardAllowedInBattle - cp.GetCardTotal ();
					List<CardMeta> cmList = new List<CardMeta> ();
					
					foreach (CardMeta cm in ServerData.Instance.activeCharCardMetas) {
						// Candidates are active character metas with rarity 20 or below. The
						// Contains check keeps duplicates out of the list, so a repeated meta does
						// not get a larger chance of being picked.
						if (cm.rarity <= 20) {
							if (cmList.Contains (cm) == false) {
								cmList.Add (cm);
							}
						}
					}
					
					for (int c=0; c<remCount; c++) {
						// The integer overload of Random.Range excludes its upper bound, so the
						// index always falls between 0 and cmList.Count − 1.
						cp.initPlayerCardToDeck (cmList [UnityEngine.Random.Range (0, cmList.Count)]);
					}
				}
				
				// If there is no avatar, the first character, creature or minion card in the deck
				// becomes the avatar, and the player is saved.
				if (string.IsNullOrEmpty (cp.avatarCardID) || cp.getAvatar () == null) {
					Debug.Log ("MY DECK COUNT:" + cp.myDeck.Cards);
					foreach (KeyValuePair<string,CardData> cd in cp.myDeck.Cards) {
						CardData c = cd.Value;
						if (c.cardMeta.type == c_character || c.cardMeta.type == c_charCreature || c.cardMeta.type == c_charMinions) {
							cp.avatarCardID = c.cardDataObjectId;
							cp.avatarCardMetaID = c.cardMetaId;
							cp.savePlayer ();
							break;
						}
					}
				}
				// Clears the failure set above, so the tutorial path continues as if the deck had
				// passed.
				passBattleRequirements = true;
				enoughCards = false;

			}

		}
		// The character-count and avatar checks are skipped in the t_pvpAttacked state, which is
		// why that state always returns true.
		if (cp.getTutorialState () != cp.t_pvpAttacked) {		
			if (passBattleRequirements) {
				//character card types
				foreach (KeyValuePair<string,CardData> cd in ServerData.Instance.my_player.myDeck.Cards) {
					CardData c = cd.Value;
					if (c.cardMeta.type == c_character || c.cardMeta.type == c_charCreature || c.cardMeta.type == c_charMinions) {
						charCount++;
					}
				}
				
				Debug.Log ("CHAR COUNT: " + charCount);
				// For example, with minimumCharCard 3 and two card-type-1, 4 or 5 cards in the
				// deck, the check fails and the character-card message is chosen.
				if (charCount < minimumCharCard) {
					passBattleRequirements = false;
					minCharCardCond = true;
					
				}
				
			}
			
			
			
			if (passBattleRequirements) {
				// This check runs only if the earlier checks passed, so at most one flag is ever
				// set.
				if (string.IsNullOrEmpty (cp.avatarCardID) || cp.getAvatar () == null) {
					passBattleRequirements = false;
					hasAvatarCard = true;
				}
			}
		}
		// The message is chosen in the same order as the checks. The popup is created from a
		// prefab loaded from Resources and destroys itself when closed.
		if (!passBattleRequirements) {
			GameObject gGObj = GameObject.Instantiate (Resources.Load<GameObject> ("Prefabs/Utilities/GenericMessage")) as GameObject;
			gGObj.transform.position = Vector3.zero;
			GenericMsgScr gGScr = gGObj.GetComponent<GenericMsgScr> ();
			gGScr.destroyOnClose = true;
			string msg = string.Empty;
			if (enoughCards) {
				msg = "You must have at least " + minimumCardAllowedInBattle + " cards in your deck to battle, including Characters, Abilities and Artifacts. Please add more cards to your deck.";
			} else if(minCharCardCond){
				msg = "You must have at least " + minimumCharCard + " character cards in your deck to battle. Please add more character cards to your deck";
			}else if(hasAvatarCard){
				msg = "You must have an avatar card to battle. Please make one of your cards an avatar card";
			}
			// The button callback loads scenes[6], which is "DeckBuilder", so the player can fix
			// the deck.
			gGScr.init (msg, "My Cards", delegate {
				Util.loadScene (Values.scenes [scn_deckBuilder]);
			});
		}

		return passBattleRequirements;
	}
    
    /// <summary>
    /// Does a linear search of the collection metas for one whose objectID equals the card's
    /// cardMetaId. It returns true on the first match, and false when the list is empty or nothing
    /// matches.
    /// </summary>
    public static bool IsBelongingToCollections(CardData cardData) {
        bool isDataBelongingToCollections = false;
        List<CardMeta> myCardsInCollections = HomeScreenManager.GetAllCardsInCollection();
        if (myCardsInCollections.Count > 0) {
            foreach (CardMeta meta in myCardsInCollections) {
             
                if (meta.objectID == cardData.cardMetaId) {
                    isDataBelongingToCollections = true;
                    break;
                }
            }
        }
        
        return isDataBelongingToCollections;
    }
	
	
	public static void ChangeParseObject (string env)
	{

	}
	
	
	//Amplitude event levels
	public static void InitAmplitudeEvents ()
	{
		// Fills the three tiers of event names. This must run before IsAllowedToSendToAmplitude;
		// otherwise ContainsInArray receives a null array and throws. Calling it again just
		// replaces the arrays with new ones holding the same values.
		level1Events = new string[] {
			al_tutorialEvent,
			al_quest,
			al_battleTutorial,
			al_match3TutReplay,
			al_avatarInitial};
		
		level2Events = new string[] {
			al_purGoldCardPack,
			al_purSilverCardPack,
			al_evolve,
			al_enhance,
			al_inAppPurchase,
			al_inAppPurchaseCompleted,
			al_purGoldSpinner,
			al_speedUpEvolve,
			al_refillBlood,
			al_refillEnergy,
			al_battle,
			al_stealBattle,
			al_collectionCompleted,
			al_collectionRewardClaimed,
			al_eventParticipation,
			al_purGoldPowerUp,
			al_purSilverPowerUp,
			al_usedPowerUp,
			al_purLock,
			al_usedLock,
			al_powerUpUsed_Shuffle,
			al_powerUpUsed_Hammer,
			al_powerUpUsed_Bomb,
			al_powerUpUsed_Switch,
			al_powerUpUsed_Heal,
			al_powerUpUsed_Damage,
			al_powerUpUsed_50,
			al_powerUpUsed_ExtraLife,
			al_powerUpUsed_Reveal,
			al_powerUpUsed_Match,
			al_inGamePowerUpPurCancel,
			al_sellACard,
			al_abilityCard,
			al_refill,
			al_dailyRewardClaim,
			al_twitterEvent,
			al_facebookShare,
			al_expandInventory,
			al_AIbattleOn,
			al_dailyQuestClaim};
		
		level3Events = new string[] {
			al_silverEarned,
			al_goldEarned,
			al_silverSpent,
			al_goldSpent,
			al_cardIntoDeck,
			al_removeCardFromDeck};
	}
	
	/// <summary>
	/// amplitudeLevel 0 or below blocks every event. Level 1 allows only level1Events, and level 2
	/// allows level1Events and level2Events. Level 3 or higher reaches the default branch, which
	/// allows any event without checking a list. For example, al_goldEarned passes only at level 3
	/// or higher.
	/// </summary>
	public static bool IsAllowedToSendToAmplitude (string analyticEvent)
	{
		bool isAllowed = false;
		if (amplitudeLevel > 0) {
			switch (amplitudeLevel) {
			case 1:
				if (ContainsInArray (analyticEvent, level1Events)) {
					isAllowed = true;
				}
				break;
			case 2:
				if (ContainsInArray (analyticEvent, level1Events) || ContainsInArray (analyticEvent, level2Events)) {
					isAllowed = true;
				}
				break;
			default:
				isAllowed = true;
				break;
			}
		}
		return isAllowed;
	}
	
	/// <summary>
	/// Uses the string == operator, which compares exactly and is case-sensitive. It returns false
	/// for an empty array, and also when eventName is null unless the array contains a null.
	/// </summary>
	public static bool ContainsInArray (string eventName, string[] arr)
	{
		bool found = false;
		foreach (string item in arr) {
			if (eventName == item) {
				found = true;
				break;
			}
		}
		return found;
	}
	
	
	/// <summary>
	/// Shared battle and match-3 settings with defaults. isBattlePVP starts false.
	/// </summary>
	public static int Match3MaxDifficulty = 6;
	public static bool isBattlePVP = false;
	
	public static int bp_pvpCost = 1;
	public static int bp_refillCost = 10;
	public static int energy_refillCost = 10;
	
	
	
	//Store
	
	public static int currStoreTab = 0;
	/// <summary>
	/// bpTimer is written as 15*60, which is 900, and energyTimer as 10*60, which is 600.
	/// </summary>
	public static int bpTimer = 15*60;
	public static int energyTimer = 10*60;
	public static int enhanceTimer = 0;
	
	
	//Evolve
	public static int evolveCost = 500;
	/// <summary>
	/// Default prices; being static, they can be overwritten at runtime.
	/// </summary>
	public static int speedUpCost = 50;
	public static int enhanceCost = 100;
	/// <summary>
	/// Fractional rates, 0.3 for characters and 0.5 for abilities and artifacts.
	/// </summary>
	public static float charEvolveRate = 0.3f;
	public static float abilitiesEvolveRate = 0.5f;
	public static float artifactEvolveRate = 0.5f;
	
	
	
	//daily quest
	public static int dq_playMatch3 = 1;
	/// <summary>
	/// Daily quest ids 1 to 15, continuing from dq_playMatch3 = 1; each value is different.
	/// </summary>
	public static int dq_playHO = 2;
	public static int dq_playBattle = 3;
	
	public static int dq_winMatch3 = 4;
	public static int dq_winHO = 5;
	public static int dq_winBattle = 6;
	
	public static int dq_level = 7;
	public static int dq_evolve = 8;
	public static int dq_enhance = 9;
	public static int dq_usePotions = 10;
	public static int dq_useWeapons = 11;
	public static int dq_usePowerUps = 12;
	
	public static int dq_playPVP = 13;
	public static int dq_winPVP = 14;
	public static int dq_spinACard = 15;
	
	/// <summary>
	/// Declared as a float with a default of 4.0.
	/// </summary>
	public static float dailyQuestWindowTimer = 4.0f;
	
	
	//help page
	
	public static int hp_homeScreen = 1;
	/// <summary>
	/// Help page ids 1 to 6, continuing from hp_homeScreen = 1.
	/// </summary>
	public static int hp_battle = 2;
	public static int hp_match3 = 3;
	public static int hp_memory = 4;
	public static int hp_tournament = 5;
	public static int hp_myDeck = 6;
	
	
	public static string helpPageURL;
	
	public static string HiddenObjectsGameData;
	
	/// <summary>
	/// Season and stage limits with defaults. The two lists below start empty rather than null.
	/// </summary>
	public static int maxAbilitiesStage = 4;
	public static int maxLevelPerStage = 10;
	public static int seasonExpiredOffset = 0;
	
	public static List<int> seasonLvlUnlock = new List<int> ();
	public static List<int> dailyRewardCardDays = new List<int> ();
	
	public static float seasonResetMultiple = 1.0f;
	
	public static int maximumSeasons = 6;
	
	
	//memcached
	
	public static string memcacheUrl;
	public static bool useMemcache;
	
	public static int lockAmount = 432000;
	
	
	
	//spinner - refresh cost
	public static List<int> cardCostForSelling = new List<int> ();
	/// <summary>
	/// Cost tables start empty, so reading an index before they are filled throws an
	/// ArgumentOutOfRangeException.
	/// </summary>
	public static List<int> evolveSpeedUpCosts = new List<int> ();
	
	public static List<int> commonSpinCosts = new List<int> ();
	public static List<int> legendarySpinCosts = new List<int> ();
	
	public static int seasonResetCost = 100;
	
	
	public static int levelUpGoldReward;
	public static int levelUnlockEvolve;
	public static int levelUnlockEnhance;
	public static int levelUnlockFuse;
	
	
	//chat
	
	public static bool enableSaveChatToServer;
	public static int chatLimit = 30;
	
	
	
	//KIIP EVENT
	public static int kiipAdsShownType;
	/// <summary>
	/// These have no initializer and read as 0, or null for the string, until assigned.
	/// </summary>
	public static int kiipSkipTimes;
	
	public static string kiipMomentWinGame;
	public static double kiipVal;
	public static int kiipLevel;
	
	/// <summary>
	/// Audience codes for this setting: 0 none, 1 unpaid, 2 paid, 3 everyone.
	/// </summary>
	public static int kiip_everyone = 3;
	public static int kiip_unpaid = 1;
	public static int kiip_paid = 2;
	public static int kiip_none = 0;
	
	
	//Tournament
	
	public static bool AIForTournamentDisabled;
	
	
	//In-game Replay
	public static bool replayTutorial;
	
	
	//General confgiuration
	public static int maxStage;
	/// <summary>
	/// General configuration values with no initializer; they read as 0, 0.0 or null until
	/// assigned.
	/// </summary>
	public static int evolveRarityBase;
	public static float evolveRarityModifier;
	public static string seasonString;
}
