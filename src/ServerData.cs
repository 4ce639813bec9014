using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Facebook.MiniJSON;
using ExitGames.Client.Photon.Chat;

/// <summary>
/// The game's data hub (ServerData.Instance): it loads the start-up data from the server stage by
/// stage, each stage raising its flag and recording its time, and holds the metadata, the local
/// player and the sub-stores for PvP, tournaments and the store. It lives for the whole session.
/// </summary>
public class ServerData : MonoBehaviour
{
	public static ServerData Instance;

	public PlayerData my_player = new PlayerData();
	public PVPServerData pvpServerData = new PVPServerData();
	public TourServerData tourServerData = new TourServerData();
	public StoreServerData store = new StoreServerData();
	public FacebookConnect FB_connect = new FacebookConnect();
	public HelpPageData helpPage;

	public string backendService = string.Empty;
	public string browser = string.Empty;
	public bool isUniBillOn;
	public bool facebookAddToUser;
	// Assumed until a server call fails; Values.serverInitComplete treats offline as done.
	public bool internetConnected = true;

	#region metadata
	public Dictionary<string, CardMeta> cardsMetaList = new Dictionary<string, CardMeta>();
	public List<CardMeta> cardsMetaCharsList = new List<CardMeta>();
	public List<CardMeta> cardsMetaAbilitiesList = new List<CardMeta>();
	public List<CardMeta> cardsMetaArtifactsList = new List<CardMeta>();
	public List<CardMeta> activeCharCardMetas = new List<CardMeta>();
	public CollectionMetaList all_collections = new CollectionMetaList();
	// Season 0 holds the event quests; the regular seasons follow from 1.
	public Dictionary<int, SeasonMeta> seasonsDict = new Dictionary<int, SeasonMeta>();
	public int eventSeasonCountOffset;
	public List<FeaturedMeta> featuresList = new List<FeaturedMeta>();
	public List<battleMessage> battleMessages = new List<battleMessage>();
	#endregion

	#region start-up flags and timings (seconds)
	public bool configLoaded, constantLoaded, cardMetaDataLoaded, questMetaDataLoaded, metaDataloaded, playerDataLoaded;
	public bool friendListLoaded, noFriendListFound, doneLoadingDailyNews, doneGettingAllAttackers, doneLoadingFacebookInvites;
	public bool featureLoaded, dailyQuestLoaded, allStartupDataLoaded;
	public float configLoadingTime, constantLoadingTime, metaDataLoadingTime, metaDataProcessingTime, playerDataLoadingTime;
	public float playerDataProcessingTime, friendListLoadingTime, dailyNewsLoadingTime, fbLoadingTime, storeLoadingTime;
	public float featuresLoadingTime, tournamentLoadingTime;
	#endregion

	public bool foundPlayerToSteal;
	public bool gotDailyRewardCard;
	public CardMeta dailyCard;
	// The player row of V.Ives, the PvP tutorial's scripted attacker.
	List<RestObject> vIves = new List<RestObject> ();

	#region chat
	public ChatClient chatClient;
	public bool chatConnected;
	// Set by whoever disconnects on purpose (a rename); the chat then reconnects under the new name.
	public bool canDisconnectChat;
	public bool doneGettingChatHistory;
	public List<ChatClass> globalChatHistory = new List<ChatClass>();
	public List<ChatClass> season1ChatHistory = new List<ChatClass>();
	public List<ChatClass> season2ChatHistory = new List<ChatClass>();
	#endregion

	const string playerIdKey = "playerObjectId";
	const string invalidSessionError = "invalid session token";
	const float retryDelay = 3f;
	const float stageTimeout = 15f;
	const int dailyQuestCount = 3;

	bool checkingConnection;
	Dictionary<string, Sprite> loadedImages = new Dictionary<string, Sprite>();

	/// <summary>
	/// Seconds the app has been running. The server time is kept as my_player.serverDateTime (the
	/// server's clock at start-up), so serverDateTime + runningTime is the server's "now".
	/// </summary>
	public float runningTime {
		get { return Time.realtimeSinceStartup; }
	}

	void Awake ()
	{
		Instance = this;
		DontDestroyOnLoad (gameObject);
	}

	void Start ()
	{
		StartCoroutine (LoadStartupData ());
	}

	void Update ()
	{
		// A rename drops the chat on purpose; it comes back under the new name.
		if (canDisconnectChat) {
			canDisconnectChat = false;
			chatConnected = false;
			InitPhotonChat ();
		}
	}

	#region start-up
	IEnumerator LoadStartupData ()
	{
		float start = runningTime;
		bool done = false;
		RestAPI.GetServerUrl (service => {
			backendService = service;
			done = true;
		});
		while (!done)
			yield return null;
		Values.tutorialPlayerID = getIsDev () ? Values.parseDevTutPlayerID : Values.parseProdTutPlayerID;
		Values.vIvesPlayerID = getIsDev () ? Values.parseDevVIvesPlayerID : Values.parseProdVIvesPlayerID;
		configLoadingTime = runningTime - start;
		configLoaded = true;

		// Constants come before the metadata: CardMeta sizes its per-stage arrays by Values.maxStage.
		start = runningTime;
		List<RestObject> rows = new List<RestObject> ();
		yield return StartCoroutine (Find ("constants", rows));
		if (rows.Count > 0)
			LoadConstants (rows [0]);
		rows.Clear ();
		yield return StartCoroutine (Find ("battleMessages", rows));
		foreach (RestObject row in rows) {
			battleMessage bm = new battleMessage ();
			bm.type = row.Get<int> ("type");
			bm.message = row.Get<string> ("message");
			battleMessages.Add (bm);
		}
		Values.InitAmplitudeEvents ();
		constantLoadingTime = runningTime - start;
		constantLoaded = true;

		start = runningTime;
		List<RestObject> cards = new List<RestObject> (), collections = new List<RestObject> ();
		List<RestObject> locations = new List<RestObject> (), subLocations = new List<RestObject> (), quests = new List<RestObject> ();
		yield return StartCoroutine (Find ("cards", cards));
		yield return StartCoroutine (Find ("card_collection", collections));
		yield return StartCoroutine (Find ("locations", locations));
		yield return StartCoroutine (Find ("sub_locations", subLocations));
		yield return StartCoroutine (Find ("QuestMap", quests));
		yield return StartCoroutine (Find ("player", vIves, new Dictionary<string, object> { { "objectId", Values.vIvesPlayerID } }));
		metaDataLoadingTime = runningTime - start;
		start = runningTime;
		LoadCards (cards);
		foreach (RestObject row in collections) {
			CollectionsMeta collection = new CollectionsMeta ();
			collection.LoadFieldsFromServer (row);
			all_collections.AddCardCollection (collection);
		}
		LoadSeasons (locations, subLocations, quests);
		metaDataProcessingTime = runningTime - start;
		metaDataloaded = true;
		yield return LoadPlayerStartup ();
	}

	// The player's part of the start-up; a restart after an invalid session runs it again.
	IEnumerator LoadPlayerStartup ()
	{
		Cloud_loadPlayerData (PlayerPrefs.GetString (playerIdKey, string.Empty), string.Empty, SystemInfo.deviceUniqueIdentifier, my_player);
		while (!playerDataLoaded)
			yield return null;

		float start = runningTime;
		yield return StartCoroutine (Stage (() => pvpServerData.PopulateFriendsList (this, null), () => friendListLoaded || noFriendListFound));
		friendListLoadingTime = runningTime - start;

		start = runningTime;
		LoadDailyNews ();
		while (!doneLoadingDailyNews)
			yield return null;
		yield return StartCoroutine (GetAttackers ());
		dailyNewsLoadingTime = runningTime - start;

		yield return StartCoroutine (LoadFacebookInvites ());
		yield return StartCoroutine (Stage (store.LoadStoreData, () => store.storeLoaded));
		yield return StartCoroutine (LoadFeatures ());
		yield return StartCoroutine (LoadDailyQuests ());

		tourServerData.Cloud_getCurrentTournament (this);
		while (!tourServerData.doneLoadingTournament)
			yield return null;

		allStartupDataLoaded = true;
		InitPhotonChat ();

		// A returning player who already picked an avatar goes on from the login screen.
		if (Application.loadedLevelName == Values.scenes [Values.scn_chooseAvatar] && !string.IsNullOrEmpty (my_player.avatarCardID))
			Util.loadScene (Values.scenes [Values.scn_homeScreen]);
	}

	/// <summary>
	/// Repeats a server call until it succeeds; each failure marks the connection as lost and waits
	/// retryDelay seconds before the next try.
	/// </summary>
	IEnumerator Call (Action<Action<bool>> call)
	{
		bool ok = false;
		while (!ok) {
			bool done = false;
			call (success => {
				ok = success;
				done = true;
			});
			while (!done)
				yield return null;
			internetConnected = ok;
			if (!ok)
				yield return new WaitForSeconds (retryDelay);
		}
	}

	IEnumerator Find (string className, List<RestObject> rows, Dictionary<string, object> where = null)
	{
		return Call (done => new RestObject (className).FindAsync (where, (success, results, error) => {
			if (success)
				rows.AddRange (results);
			else
				Debug.Log (error);
			done (success);
		}));
	}

	/// <summary>
	/// Starts a load that reports through its own flag and asks again if the flag is still down
	/// after stageTimeout seconds.
	/// </summary>
	IEnumerator Stage (Action load, Func<bool> loaded)
	{
		load ();
		float retryAt = runningTime + stageTimeout;
		while (!loaded ()) {
			if (runningTime > retryAt) {
				CheckInternetConnected ();
				load ();
				retryAt = runningTime + stageTimeout;
			}
			yield return null;
		}
	}

	/// <summary>
	/// The constants row is keyed by names of Values' public static fields; each matching field is
	/// set from it.
	/// </summary>
	void LoadConstants (RestObject row)
	{
		foreach (KeyValuePair<string, object> pair in row) {
			FieldInfo field = typeof(Values).GetField (pair.Key, BindingFlags.Public | BindingFlags.Static);
			if (field == null || field.IsLiteral || field.IsInitOnly || pair.Value == null)
				continue;
			try {
				field.SetValue (null, ToFieldValue (field.FieldType, pair.Value));
			} catch (Exception e) {
				Debug.Log ("constant " + pair.Key + " not set: " + e.Message);
			}
		}
	}

	object ToFieldValue (Type type, object value)
	{
		if (type == typeof(Dictionary<int, LeveledUpIncentiveMeta>)) {
			Dictionary<int, LeveledUpIncentiveMeta> levels = new Dictionary<int, LeveledUpIncentiveMeta> ();
			foreach (KeyValuePair<string, object> pair in (Dictionary<string, object>)value) {
				RestObject r = new RestObject ((Dictionary<string, object>)pair.Value);
				LeveledUpIncentiveMeta incentive = new LeveledUpIncentiveMeta ();
				incentive.levelUpGold = r.Get<int> ("levelUpGold");
				incentive.levelUpSilver = r.Get<int> ("levelUpSilver");
				incentive.doNotRefill = r.Get<bool> ("doNotRefill");
				levels [int.Parse (pair.Key)] = incentive;
			}
			return levels;
		}
		if (type == typeof(Dictionary<int, string>)) {
			Dictionary<int, string> names = new Dictionary<int, string> ();
			foreach (KeyValuePair<string, object> pair in (Dictionary<string, object>)value)
				names [int.Parse (pair.Key)] = pair.Value.ToString ();
			return names;
		}
		if (type == typeof(List<int>) || type == typeof(int[])) {
			List<int> ints = ((List<object>)value).ConvertAll (v => Convert.ToInt32 (v));
			return type == typeof(int[]) ? (object)ints.ToArray () : ints;
		}
		if (type == typeof(List<string>) || type == typeof(string[])) {
			List<string> strings = ((List<object>)value).ConvertAll (v => v.ToString ());
			return type == typeof(string[]) ? (object)strings.ToArray () : strings;
		}
		return Convert.ChangeType (value, type, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Card types: 2 ability, 3 artifact (consumable), any other a character.
	/// </summary>
	void LoadCards (List<RestObject> rows)
	{
		foreach (RestObject row in rows) {
			CardMeta meta = new CardMeta ();
			meta.loadFieldsFromServerObject (row);
			meta.url = row.Get<Uri> ("image");
			meta.hasurl = meta.url != null;
			cardsMetaList [meta.objectID] = meta;
			if (meta.type == 2) {
				cardsMetaAbilitiesList.Add (meta);
			} else if (meta.type == 3) {
				cardsMetaArtifactsList.Add (meta);
			} else {
				cardsMetaCharsList.Add (meta);
				if (meta.isActive)
					activeCharCardMetas.Add (meta);
			}
		}
		cardMetaDataLoaded = true;
	}

	/// <summary>
	/// Builds season -> episode -> location -> sub-location from the QuestMap rows (one quest each),
	/// their sub_locations rows and those rows' locations, in season, episode and quest order.
	/// </summary>
	void LoadSeasons (List<RestObject> locations, List<RestObject> subLocations, List<RestObject> quests)
	{
		Dictionary<string, RestObject> locs = ById (locations), subs = ById (subLocations);
		List<SubLocationMeta> metas = new List<SubLocationMeta> ();
		foreach (RestObject row in quests) {
			SubLocationMeta meta = new SubLocationMeta ();
			meta.loadFromServerObject (row);
			metas.Add (meta);
		}
		metas.Sort ((a, b) => a.season != b.season ? a.season.CompareTo (b.season) : a.episode != b.episode ? a.episode.CompareTo (b.episode) : a.number.CompareTo (b.number));

		seasonsDict.Clear ();
		foreach (SubLocationMeta meta in metas) {
			RestObject sub, loc;
			if (!subs.TryGetValue (meta.subLocationID, out sub) || !locs.TryGetValue (PointerId (sub, "location"), out loc))
				continue;
			meta.subLocationName = sub.Get<string> ("name");
			meta.bgImgName = sub.Get<string> ("imgName");
			meta.bgImgUrl = sub.Get<Uri> ("image");
			meta.locationID = loc.ObjectId;
			meta.locationName = loc.Get<string> ("name");

			SeasonMeta season;
			if (!seasonsDict.TryGetValue (meta.season, out season)) {
				season = new SeasonMeta ();
				season.number = meta.season;
				season.name = meta.season_label;
				season.isValid = true;
				seasonsDict.Add (meta.season, season);
			}
			EpisodeMeta episode = season.myEpisodes.Find (e => e.number == meta.episode);
			if (episode == null) {
				episode = new EpisodeMeta ();
				episode.number = meta.episode;
				episode.name = meta.episode;
				episode.isValid = true;
				season.addEpisode (episode);
			}
			LocationMeta location = episode.locationsList.Find (l => l.id == loc.ObjectId);
			if (location == null) {
				location = new LocationMeta ();
				location.id = loc.ObjectId;
				location.name = loc.Get<string> ("name");
				location.pages = loc.Get<int> ("pages");
				location.locationIdx = episode.locationsList.Count;
				location.defaultLocked = loc.Get<int> ("defaultLocked");
				location.imgUrl = loc.Get<Uri> ("image");
				location.imgName = loc.Get<string> ("imgName");
				location.posX = loc.Get<int> ("posX");
				location.posY = loc.Get<int> ("posY");
				episode.locationsList.Add (location);
			}
			location.subLocations.Add (meta);
		}
		eventSeasonCountOffset = seasonsDict.ContainsKey (0) ? 1 : 0;
		questMetaDataLoaded = true;
	}

	static Dictionary<string, RestObject> ById (List<RestObject> rows)
	{
		Dictionary<string, RestObject> byId = new Dictionary<string, RestObject> ();
		foreach (RestObject row in rows)
			byId [row.ObjectId] = row;
		return byId;
	}

	static string PointerId (RestObject row, string key)
	{
		RestObject pointer = row.Get<RestObject> (key);
		return pointer != null && pointer.ObjectId != null ? pointer.ObjectId : string.Empty;
	}

	/// <summary>
	/// Loads the player with its cards, quests and collections (cloud loadPlayerData). An unknown
	/// or empty id makes the server create a new player; its id is kept in PlayerPrefs.
	/// </summary>
	public void Cloud_loadPlayerData (string playerId, string facebookId, string deviceId, PlayerData player)
	{
		StartCoroutine (LoadPlayer (playerId, facebookId, deviceId, player));
	}

	IEnumerator LoadPlayer (string playerId, string facebookId, string deviceId, PlayerData player)
	{
		playerDataLoaded = false;
		float start = runningTime;
		Dictionary<string, object> reply = null;
		yield return StartCoroutine (Call (done => {
			Dictionary<string, object> parameters = new Dictionary<string, object> () {
				{ "playerId", playerId }, { "facebookId", facebookId }, { "deviceId", deviceId }
			};
			addCloudGlobalParameters (parameters);
			RestAPI.CallFunctionAsync ("loadPlayerData", parameters, (success, jsonData, error) => {
				if (success)
					reply = Json.Deserialize (jsonData) as Dictionary<string, object>;
				else
					Debug.Log (error);
				done (success);
			});
		}));
		playerDataLoadingTime = runningTime - start;

		start = runningTime;
		object serverTime;
		reply.TryGetValue ("serverTime", out serverTime);
		SetServerTime (serverTime as string);
		RestObject po = new RestObject (reply ["player"] as Dictionary<string, object>);
		player.loadParseObject (po);
		player.loadPlayerCard (po);
		player.fb_id = po.Get<string> ("facebookId");
		player.fb_fullName = po.Get<string> ("facebookName");
		player.loadCardsFromList (this, reply ["playerCards"] as List<object>);
		player.loadQuestsFromList (this, reply ["playerQuests"] as List<object>);
		player.loadCollectionsFromList (this, reply ["playerCollections"] as List<object>);
		PlayerPrefs.SetString (playerIdKey, player.playerObjectId);
		playerDataProcessingTime = runningTime - start;
		playerDataLoaded = true;
	}

	IEnumerator LoadFacebookInvites ()
	{
		float start = runningTime;
		List<RestObject> invites = new List<RestObject> ();
		yield return StartCoroutine (Find ("facebookInvites", invites, new Dictionary<string, object> () {
			{ "inviter", RestObject.CreatePointer ("player", my_player.playerObjectId) }
		}));
		my_player.fbInvitesMetas.Clear ();
		foreach (RestObject invite in invites) {
			FacebookInviteMeta meta = new FacebookInviteMeta ();
			meta.recordPO = invite;
			meta.inviteeFacebookID = invite.Get<string> ("inviteeFacebookID");
			meta.goldClaimed = invite.Get<bool> ("goldClaimed");
			if (!my_player.fbInvites.Contains (meta.inviteeFacebookID))
				my_player.fbInvites.Add (meta.inviteeFacebookID);
			my_player.fbInvitesMetas.Add (meta);
			if (meta.goldClaimed)
				continue;
			// The invitee has joined once a player carries the invited Facebook id.
			List<RestObject> invitees = new List<RestObject> ();
			yield return StartCoroutine (Find ("player", invitees, new Dictionary<string, object> () { { "facebookId", meta.inviteeFacebookID } }));
			if (invitees.Count > 0) {
				meta.inviteePO = invitees [0];
				meta.inviteeID = invitees [0].ObjectId;
				meta.inviteeName = invitees [0].Get<string> ("username");
			}
		}
		fbLoadingTime = runningTime - start;
		doneLoadingFacebookInvites = true;
	}

	IEnumerator LoadFeatures ()
	{
		float start = runningTime;
		List<RestObject> rows = new List<RestObject> ();
		yield return StartCoroutine (Find ("FeaturedCards", rows));
		featuresList.Clear ();
		foreach (RestObject row in rows) {
			FeaturedMeta feature = new FeaturedMeta ();
			feature.LoadFromParseObject (row);
			// A one-per-player pack already bought is not offered again.
			if (feature.isActive && !(feature.limitOnePerUser && my_player.starterPackBought.Contains (feature.packId)))
				featuresList.Add (feature);
		}
		featuresLoadingTime = runningTime - start;
		featureLoaded = true;
	}

	/// <summary>
	/// Keeps the player's daily quests until their reset date (the next midnight, server time);
	/// after it, dailyQuestCount new quests of different types are drawn and saved.
	/// </summary>
	IEnumerator LoadDailyQuests ()
	{
		List<RestObject> rows = new List<RestObject> ();
		yield return StartCoroutine (Find ("dailyQuests", rows));
		Dictionary<string, DailyQuestsMeta> quests = new Dictionary<string, DailyQuestsMeta> ();
		foreach (RestObject row in rows) {
			DailyQuestsMeta quest = new DailyQuestsMeta ();
			quest.objectId = row.ObjectId;
			quest.questType = row.Get<int> ("questType");
			quest.amountCompleted = row.Get<int> ("amountCompleted");
			quests [quest.objectId] = quest;
		}

		DateTime now = GetCurrentServerTime ();
		if (my_player.dailyQuestResetDate <= now || !my_player.dailyQuests.TrueForAll (quests.ContainsKey)) {
			my_player.ClearDailyQuests ();
			List<DailyQuestsMeta> pool = new List<DailyQuestsMeta> (quests.Values);
			while (pool.Count > 0 && my_player.dailyQuests.Count < dailyQuestCount) {
				DailyQuestsMeta quest = pool [UnityEngine.Random.Range (0, pool.Count)];
				pool.RemoveAll (q => q.questType == quest.questType);
				my_player.dailyQuests.Add (quest.objectId);
				my_player.dailyQuestMeta.Add (quest);
				my_player.dailyQuestProgress.Add (0);
			}
			my_player.dailyQuestResetDate = now.Date.AddDays (1);
			my_player.savePlayer ();
		} else {
			my_player.dailyQuestMeta.Clear ();
			foreach (string id in my_player.dailyQuests)
				my_player.dailyQuestMeta.Add (quests [id]);
			while (my_player.dailyQuestProgress.Count < my_player.dailyQuests.Count)
				my_player.dailyQuestProgress.Add (0);
		}
		my_player.secondTillMidnight = my_player.dailyQuestResetDate.Subtract (now).TotalSeconds;
		dailyQuestLoaded = true;
	}
	#endregion

	#region server helpers
	/// <summary>
	/// Adds the values every cloud call carries (player, version, platform, environment) without
	/// replacing keys the caller set.
	/// </summary>
	public void addCloudGlobalParameters (Dictionary<string, object> parameters)
	{
		Dictionary<string, object> globals = new Dictionary<string, object> () {
			{ "playerObjectId", my_player.playerObjectId },
			{ "version", CurrentBundleVersion.version },
			{ "platform", IsAmazon () ? "amazon" : "android" },
			{ "isDev", getIsDev () },
		};
		foreach (KeyValuePair<string, object> global in globals)
			if (!parameters.ContainsKey (global.Key))
				parameters [global.Key] = global.Value;
	}

	/// <summary>
	/// Logs a failed cloud call. An invalid session (the player's row is gone) shows the scene's
	/// InvalidTokenPanel, whose restart starts the game over from the avatar screen.
	/// </summary>
	void CallFailed (string error)
	{
		Debug.Log (error);
		GameObject canvas = GameObject.Find ("Canvas");
		Transform panel = canvas == null ? null : canvas.transform.Find ("InvalidTokenPanel");
		if (error == invalidSessionError && panel != null)
			panel.GetComponent<InvalidTokenPanel> ().Enable (Restart);
	}

	// The stored player id is the invalid session: dropped, the server makes a new player.
	void Restart ()
	{
		PlayerPrefs.DeleteKey (playerIdKey);
		my_player = new PlayerData ();
		allStartupDataLoaded = friendListLoaded = noFriendListFound = store.storeLoaded = tourServerData.doneLoadingTournament = false;
		StartCoroutine (LoadPlayerStartup ());
		Util.loadScene (Values.scenes [Values.scn_chooseAvatar]);
	}

	public bool getIsDev ()
	{
		return false;
	}

	public bool IsAmazon ()
	{
		return false;
	}

	/// <summary>
	/// Returns the connection state known so far and asks the server again in the background;
	/// with showNotice an offline player is told so (once: the notice is found by its name).
	/// </summary>
	public bool CheckInternetConnected (bool showNotice = false, string message = null)
	{
		if (!checkingConnection)
			StartCoroutine (CheckConnection ());
		if (!internetConnected && showNotice && GameObject.Find (Values.internetErrorObjName) == null) {
			GameObject notice = Instantiate (Resources.Load<GameObject> ("Prefabs/Utilities/GenericMessage"));
			notice.name = Values.internetErrorObjName;
			notice.transform.position = Vector3.zero;
			GenericMsgScr msg = notice.GetComponent<GenericMsgScr> ();
			msg.destroyOnClose = true;
			msg.init (message ?? "No internet connection. Please check your connection and try again.", "OK");
		}
		return internetConnected;
	}

	IEnumerator CheckConnection ()
	{
		checkingConnection = true;
		bool done = false;
		RestAPI.CallFunctionAsync ("getServerTime", new Dictionary<string, object> (), (success, jsonData, error) => {
			internetConnected = success;
			if (success)
				SetServerTime (Json.Deserialize (jsonData) as string);
			done = true;
		});
		while (!done)
			yield return null;
		checkingConnection = false;
	}

	void SetServerTime (string iso)
	{
		DateTime serverNow = string.IsNullOrEmpty (iso) ? DateTime.UtcNow : DateTime.Parse (iso, CultureInfo.InvariantCulture).ToUniversalTime ();
		my_player.serverTime = iso;
		my_player.serverDateTime = serverNow.AddSeconds (-runningTime);
	}

	/// <summary>
	/// The server's clock (UTC) as of the last server reply, moved on by the app's running time.
	/// </summary>
	public DateTime GetCurrentServerTime ()
	{
		if (my_player.serverDateTime == DateTime.MinValue)
			return DateTime.UtcNow;
		return my_player.serverDateTime.AddSeconds (runningTime);
	}

	Dictionary<string, object> PlayerParameters ()
	{
		Dictionary<string, object> parameters = new Dictionary<string, object> () { { "playerId", my_player.playerObjectId } };
		addCloudGlobalParameters (parameters);
		return parameters;
	}
	#endregion

	#region login
	/// <summary>
	/// Moves the start-up past the login panel: step 1 is playing as a guest (Facebook logins are
	/// picked up by the avatar screen itself). The avatar choice lies beneath the panel.
	/// </summary>
	public void MoveStateForward (int step)
	{
		ChooseAvatar chooseAvatar = FindObjectOfType (typeof(ChooseAvatar)) as ChooseAvatar;
		if (step == 1 && chooseAvatar != null)
			chooseAvatar.openingLoginObject.SetActive (false);
	}

	/// <summary>
	/// Asks the server whether the name is free; the answer goes to the avatar screen's or the
	/// profile panel's static flags, with the server's suggestion for a taken name.
	/// </summary>
	public void ValidateUsername (string username)
	{
		Dictionary<string, object> parameters = PlayerParameters ();
		parameters ["username"] = username;
		RestAPI.CallFunctionAsync ("validateUsername", parameters, (success, jsonData, error) => {
			Dictionary<string, object> result = success ? Json.Deserialize (jsonData) as Dictionary<string, object> : null;
			bool valid = result != null && (bool)result ["valid"];
			if (!success)
				CallFailed (error);
			if (Application.loadedLevelName == Values.scenes [Values.scn_chooseAvatar]) {
				ChooseAvatar.suggestedName = valid ? username : (result != null ? result ["suggestedName"].ToString () : username);
				ChooseAvatar.validName = valid;
				ChooseAvatar.invalidName = !valid;
			} else {
				ProfilePanel.isNameValid = valid;
				ProfilePanel.isNameInvalid = !valid;
			}
		});
	}
	#endregion

	#region news feed
	/// <summary>
	/// Reloads the player's notifications (cloud getDailyNews, newest first, with each attacker's
	/// avatar); notifications made on the device stay in the list.
	/// </summary>
	public void LoadDailyNews ()
	{
		doneLoadingDailyNews = false;
		RestAPI.CallFunctionAsync ("getDailyNews", PlayerParameters (), (success, jsonData, error) => {
			if (success) {
				my_player.listOfNotis.RemoveAll (n => !string.IsNullOrEmpty (n.notificationID));
				foreach (object o in Json.Deserialize (jsonData) as List<object>)
					my_player.listOfNotis.Add (ToNotification (new RestObject (o as Dictionary<string, object>)));
			} else {
				CallFailed (error);
			}
			doneLoadingDailyNews = true;
		});
	}

	NotificationMeta ToNotification (RestObject row)
	{
		NotificationMeta n = new NotificationMeta ();
		n.notificationID = row.ObjectId;
		n.type = row.Get<int> ("type");
		n.message = row.Get<string> ("message");
		n.playerID = PointerId (row, "playerId");
		n.attackerID = PointerId (row, "attackerId");
		n.attackerName = row.Get<string> ("attackerName");
		n.playerWon = row.Get<bool> ("playerWon");
		n.cardDataID = row.Get<string> ("cardDataId") ?? string.Empty;
		n.cardMetaID = row.Get<string> ("cardMetaId") ?? string.Empty;
		n.attackerAvatarID = row.Get<string> ("attackerAvatarMetaId") ?? string.Empty;
		n.attackerAltAvatarID = row.Get<string> ("attackerAvatarCardId") ?? string.Empty;
		n.attackerLevel = row.Get<int> ("attackerLevel");
		n.enemyAvatarMetaId = row.Get<string> ("enemyAvatarMetaId");
		n.enemyAvatarCardId = row.Get<string> ("enemyAvatarCardId");
		n.level = row.Get<int> ("level");
		n.createdAt = row.CreatedAt ?? GetCurrentServerTime ();
		if (cardsMetaList.ContainsKey (n.cardMetaID))
			n.cardMeta = cardsMetaList [n.cardMetaID];
		return n;
	}

	/// <summary>
	/// Players who attacked the local player in the last day (cloud getAttackers);
	/// finalListOfAttackers keeps one entry per attacker.
	/// </summary>
	public IEnumerator GetAttackers ()
	{
		doneGettingAllAttackers = false;
		bool done = false;
		RestAPI.CallFunctionAsync ("getAttackers", PlayerParameters (), (success, jsonData, error) => {
			if (success) {
				my_player.listOfAttackers.Clear ();
				my_player.finalListOfAttackers.Clear ();
				foreach (object o in Json.Deserialize (jsonData) as List<object>) {
					RestObject row = new RestObject (o as Dictionary<string, object>);
					AttackerMeta attacker = new AttackerMeta ();
					attacker.objectID = row.Get<string> ("attackerId");
					attacker.name = row.Get<string> ("name");
					attacker.avatarCardID = row.Get<string> ("avatarCardId") ?? string.Empty;
					attacker.notificationObject = new RestObject ("playerNotification", row.Get<string> ("notificationId"));
					my_player.listOfAttackers.Add (attacker);
					if (!my_player.finalListOfAttackers.Exists (a => a.objectID == attacker.objectID))
						my_player.finalListOfAttackers.Add (attacker);
				}
			} else {
				CallFailed (error);
			}
			done = true;
		});
		while (!done)
			yield return null;
		doneGettingAllAttackers = true;
	}

	/// <summary>
	/// Stores a notification for a player (class playerNotification), e.g. the target of a battle.
	/// </summary>
	public void CreateNoti (string playerId, int type, string message, string attackerId, string attackerName, bool playerWon,
	                        string cardDataId, string cardMetaId, string enemyAvatarMetaId = "", string enemyAvatarCardId = "", int level = 0)
	{
		RestObject noti = new RestObject ("playerNotification") {
			{ "playerId", RestObject.CreatePointer ("player", playerId) },
			{ "type", type },
			{ "message", message },
			{ "attackerId", RestObject.CreatePointer ("player", attackerId) },
			{ "attackerName", attackerName },
			{ "playerWon", playerWon },
			{ "cardDataId", cardDataId ?? string.Empty },
			{ "cardMetaId", cardMetaId ?? string.Empty },
			{ "enemyAvatarMetaId", enemyAvatarMetaId ?? string.Empty },
			{ "enemyAvatarCardId", enemyAvatarCardId ?? string.Empty },
			{ "level", level },
		};
		noti.SaveAsync ((success, error) => {
			if (!success)
				Debug.Log (error);
		});
	}
	#endregion

	#region pvp
	/// <summary>
	/// Finds another player owning a card of this meta that can be stolen (cloud getPlayerToSteal);
	/// the tutorial takes an NPC. The result goes to my_player.chosenVictim (null for none).
	/// </summary>
	public void GetPlayerToSteal (string cardMetaId, bool isTutorial)
	{
		foundPlayerToSteal = false;
		my_player.chosenVictim = null;
		Dictionary<string, object> parameters = PlayerParameters ();
		parameters ["cardMetaId"] = cardMetaId;
		parameters ["isTutorial"] = isTutorial;
		parameters ["level"] = my_player.level;
		parameters ["lowerRange"] = Values.cardStealingLowerRange;
		parameters ["upperRange"] = Values.cardStealingUpperRange;
		RestAPI.CallFunctionAsync ("getPlayerToSteal", parameters, (success, jsonData, error) => {
			Dictionary<string, object> result = success ? Json.Deserialize (jsonData) as Dictionary<string, object> : null;
			if (result != null && result.ContainsKey ("victim")) {
				RestObject victim = new RestObject (result ["victim"] as Dictionary<string, object>);
				RestObject card = new RestObject (result ["card"] as Dictionary<string, object>);
				card ["className"] = "playerCards";
				ChosenVictimInfo info = new ChosenVictimInfo ();
				info.victimID = victim.ObjectId;
				info.name = victim.Get<string> ("username");
				info.level = victim.Get<int> ("level");
				info.isNPC = victim.Get<bool> ("isNPC");
				info.avatarCardID = PointerId (victim, "avatarCardId");
				info.avatarMetaID = PointerId (victim, "avatarCardMetaId");
				info.chosenCard = new CardData ();
				info.chosenCard.loadFromServerObject (card);
				info.chosenCardDataID = card.ObjectId;
				info.chosenCardMetaID = info.chosenCard.cardMetaId;
				info.victimPO = new RestObject ("player", victim.ObjectId);
				info.chosenCardPO = card;
				my_player.chosenVictim = info;
			} else if (!success) {
				CallFailed (error);
			}
			foundPlayerToSteal = true;
		});
	}

	/// <summary>
	/// A card won in a stealing battle changes owner (cloud swapCardData) and joins the player's
	/// collection as a new card.
	/// </summary>
	public void SwapCardData (CardData card)
	{
		card.playerObjectId = my_player.playerObjectId;
		card.removeFromDeck ();
		card.isNew = true;
		my_player.myCards.addCard (card);
		if (!my_player.newCards.Contains (card))
			my_player.newCards.Add (card);
		Dictionary<string, object> parameters = PlayerParameters ();
		parameters ["cardId"] = card.cardDataObjectId;
		RestAPI.CallFunctionAsync ("swapCardData", parameters, (success, jsonData, error) => {
			if (!success)
				CallFailed (error);
		});
	}

	/// <summary>
	/// The scripted attack of the PvP tutorial: V.Ives (an NPC) has just beaten the player.
	/// </summary>
	public void FakeAttacker ()
	{
		PVPHistoryData attack = new PVPHistoryData ();
		attack.attackerObjectId = Values.vIvesPlayerID;
		attack.attackerName = "V.Ives";
		attack.attackerMetaId = vIves [0].Get<RestObject> ("avatarCardMetaId").ObjectId;
		attack.attackerPlayerCardId = vIves [0].Get<RestObject> ("avatarCardId").ObjectId;
		attack.targetObjectId = my_player.playerObjectId;
		attack.targetName = my_player.username;
		attack.targetMetaId = my_player.avatarCardMetaID;
		attack.attackerWon = true;
		attack.isNPC = true;
		attack.bragMessage = "a glorious battle";
		attack.opponentLastAttacked = GetCurrentServerTime ().AddMinutes (-5);
		attack.tourId = -1;
		pvpServerData.pvpHistoryData.Insert (0, attack);
	}
	#endregion

	#region quests
	public SubLocationMeta getCurSubLocation ()
	{
		SeasonMeta season;
		if (!seasonsDict.TryGetValue (my_player.seasonIdx, out season) || my_player.episodeIdx < 0 || my_player.episodeIdx >= season.myEpisodes.Count)
			return null;
		List<LocationMeta> locations = season.myEpisodes [my_player.episodeIdx].locationsList;
		if (my_player.locationIdx < 0 || my_player.locationIdx >= locations.Count)
			return null;
		List<SubLocationMeta> subs = locations [my_player.locationIdx].subLocations;
		return my_player.subLocationIdx >= 0 && my_player.subLocationIdx < subs.Count ? subs [my_player.subLocationIdx] : null;
	}

	/// <summary>
	/// Index of the last open episode of a season: episodes up to Values.questEpisodeLockIdx1 are
	/// open; those up to questEpisodeLockIdx2 open once every quest before has 2 rewards, and the
	/// rest once every quest up to questEpisodeLockIdx2 has 3.
	/// </summary>
	public int getLockEpisodeIdx (int seasonIdx)
	{
		List<EpisodeMeta> episodes = seasonsDict [seasonIdx].myEpisodes;
		int lock1 = Math.Min (Values.questEpisodeLockIdx1, episodes.Count - 1);
		int lock2 = Math.Min (Values.questEpisodeLockIdx2, episodes.Count - 1);
		// Every reward of the season received: past the last episode (the season reset opens).
		PlayerQuestData q;
		if (episodes.TrueForAll (e => e.locationsList.TrueForAll (l => l.subLocations.TrueForAll (s => my_player.questsDict.TryGetValue (s.questMapObjectId, out q) && q.rewardsArray.Count >= s.rewardsList.Count))))
			return episodes.Count;
		if (!HasRewards (episodes, lock1, 2))
			return lock1;
		if (!HasRewards (episodes, lock2, 3))
			return lock2;
		return episodes.Count - 1;
	}

	bool HasRewards (List<EpisodeMeta> episodes, int lastEpisode, int rewards)
	{
		PlayerQuestData quest;
		for (int e = 0; e <= lastEpisode; e++)
			foreach (LocationMeta location in episodes[e].locationsList)
				foreach (SubLocationMeta sub in location.subLocations)
					if (!my_player.questsDict.TryGetValue (sub.questMapObjectId, out quest) || quest.rewardsArray.Count < rewards)
						return false;
		return true;
	}
	#endregion

	#region rewards
	/// <summary>
	/// Asks the server for the card of a daily reward day (cloud getDailyRewardCard); dailyCard is
	/// set and gotDailyRewardCard raised when it answers.
	/// </summary>
	public void GetDailyRewardCard (int rarity, int day)
	{
		gotDailyRewardCard = false;
		Dictionary<string, object> parameters = PlayerParameters ();
		parameters ["rarity"] = rarity;
		parameters ["day"] = day;
		RestAPI.CallFunctionAsync ("getDailyRewardCard", parameters, (success, jsonData, error) => {
			string id = success ? Json.Deserialize (jsonData) as string : null;
			if (id != null && cardsMetaList.ContainsKey (id)) {
				dailyCard = cardsMetaList [id];
				gotDailyRewardCard = true;
			} else {
				Debug.Log ("no daily reward card: " + error);
			}
		});
	}

	public CardMeta GetRandomActiveCard (int rarity)
	{
		List<CardMeta> cards = activeCharCardMetas.FindAll (c => c.rarity == rarity);
		if (cards.Count == 0)
			cards = activeCharCardMetas;
		return cards [UnityEngine.Random.Range (0, cards.Count)];
	}

	/// <summary>
	/// Loads the wheel for a card rarity (class wheelOfFortune: the row of that rarity, else of the
	/// highest rarity below it) into my_player.wheelGameData.
	/// </summary>
	public void LoadWheelOfFortuneData (int rarity)
	{
		my_player.wheelDataLoaded = false;
		new RestObject ("wheelOfFortune").FindAsync (null, (success, results, error) => {
			if (!success) {
				Debug.Log (error);
				return;
			}
			RestObject wheel = null;
			foreach (RestObject row in results) {
				int r = row.Get<int> ("rarity");
				if (r <= rarity && (wheel == null || r > wheel.Get<int> ("rarity")))
					wheel = row;
			}
			wheel = wheel ?? (results.Count > 0 ? results [0] : null);
			if (wheel == null)
				return;
			WheelOfFortuneMeta meta = new WheelOfFortuneMeta ();
			meta.objectId = wheel.ObjectId;
			meta.positionId = wheel.Get<string> ("positionId");
			meta.maxCards = wheel.Get<int> ("maxCards");
			meta.firstRound = Strings (wheel, "firstRound");
			meta.secondRound = Strings (wheel, "secondRound");
			meta.thirdRound = Strings (wheel, "thirdRound");
			meta.common = Strings (wheel, "common");
			meta.uncommon = Strings (wheel, "uncommon");
			meta.rare = Strings (wheel, "rare");
			my_player.wheelGameData = meta;
			my_player.wheelDataLoaded = true;
		});
	}

	static List<string> Strings (RestObject row, string key)
	{
		List<object> list = row.Get<List<object>> (key);
		return list == null ? new List<string> () : list.ConvertAll (o => o.ToString ());
	}

	/// <summary>
	/// Records one paid spin (class spinnerHistory).
	/// </summary>
	public void SaveWheelOfFortuneData (int goldSpent, string cardId)
	{
		RestObject history = new RestObject ("spinnerHistory") {
			{ "playerId", RestObject.CreatePointer ("player", my_player.playerObjectId) },
			{ "goldSpent", goldSpent },
			{ "cardId", cardId },
			{ "selectedCardId", my_player.wheelCardSelectedId },
			{ "wheelId", my_player.wheelGameData.objectId },
		};
		WheelOfFortuneMeta wheel = my_player.wheelGameData;
		history.SaveAsync ((success, error) => {
			if (success)
				wheel.historyId = history.ObjectId;
			else
				Debug.Log (error);
		});
	}

	/// <summary>
	/// Opens the reward panel for a bought featured pack: its own cards plus the cards drawn from
	/// its extra card pack, its power-ups and locks. A one-per-player offer leaves the home screen.
	/// </summary>
	public void OpenCardPackReward (StoreData item)
	{
		StartCoroutine (OpenCardPack (item));
	}

	IEnumerator OpenCardPack (StoreData item)
	{
		List<string> cardIds = new List<string> (item.cardIds);
		if (!string.IsNullOrEmpty (item.extraCardPackId)) {
			store.GetCardPackRewards (item.extraCardPackId, my_player.playerObjectId);
			while (!store.hasCardPackRewards)
				yield return null;
			store.hasCardPackRewards = false;
			cardIds.AddRange (store.cardPackRewardIds);
		}
		GameObject panel = Instantiate (Resources.Load<GameObject> ("Prefabs/Store/CardPack Panel"));
		panel.transform.SetParent (GameObject.Find ("Canvas").transform, false);
		panel.GetComponent<CardPackPanel> ().Init (cardIds, item.commonPowerUps, item.elitePowerUps, item.locksInCardPack);
		HomeScreenManager homeScreen = FindObjectOfType (typeof(HomeScreenManager)) as HomeScreenManager;
		if (homeScreen != null)
			homeScreen.RemoveFeaturedCardUsingPackId (item.objectId);
	}

	/// <summary>
	/// Kiip rewards ads on game moments; the ad service shows nothing here.
	/// </summary>
	public void KiipSaveMoments (string momentId, double value)
	{
		Debug.Log ("Kiip moment " + momentId + " (" + value + "): no ad shown");
	}
	#endregion

	#region help and leaderboards
	/// <summary>
	/// Loads the help page entries (class helpPage) once; helpPage stays null after a failure.
	/// </summary>
	public void LoadHelpPage (Action onLoaded, Action onError)
	{
		new RestObject ("helpPage").FindAsync (null, (success, results, error) => {
			if (success) {
				results.Sort ((a, b) => a.Get<int> ("order").CompareTo (b.Get<int> ("order")));
				helpPage = new HelpPageData (new List<object> (results.ToArray ()));
				onLoaded ();
			} else {
				Debug.Log (error);
				onError ();
			}
		});
	}

	/// <summary>
	/// Today's PvP winners, best first (cloud getDailyLeaderboard).
	/// </summary>
	public void LoadLeaderboards_Daily ()
	{
		my_player.leaderboard_DailyMeta.Clear ();
		RestAPI.CallFunctionAsync ("getDailyLeaderboard", PlayerParameters (), (success, jsonData, error) => {
			if (!success) {
				CallFailed (error);
				return;
			}
			foreach (object o in Json.Deserialize (jsonData) as List<object>) {
				RestObject row = new RestObject (o as Dictionary<string, object>);
				leaderboardMeta entry = new leaderboardMeta ();
				entry.rank = row.Get<int> ("rank");
				entry.playerName = row.Get<string> ("playerName");
				entry.playerId = row.Get<string> ("playerId");
				entry.wins = row.Get<int> ("wins");
				entry.classId = row.Get<int> ("classId");
				my_player.leaderboard_DailyMeta.Add (entry);
			}
		});
	}
	#endregion

	#region chat
	/// <summary>
	/// Connects the chat under "username|avatar card meta id", so each message carries who sent it
	/// and the avatar to show.
	/// </summary>
	public void InitPhotonChat ()
	{
		if (chatClient != null)
			chatClient.Disconnect ();
		chatClient = new ChatClient ();
		chatClient.OnMessage = OnChatMessage;
		my_player.chatSubscribedChannels.Clear ();
		chatClient.Connect (my_player.username + "|" + my_player.avatarCardMetaID);
		chatConnected = true;
	}

	void OnChatMessage (string channel, string sender, string message)
	{
		List<ChatClass> history = ChatHistory (channel);
		if (history == null)
			return;
		int split = sender.LastIndexOf ('|');
		ChatClass chat = new ChatClass ();
		chat.username = split < 0 ? sender : sender.Substring (0, split);
		chat.avatarObjectId = split < 0 ? string.Empty : sender.Substring (split + 1);
		chat.message = message;
		history.Add (chat);
		if (history.Count > Values.chatLimit)
			history.RemoveAt (0);

		// An open chat shows the message at once; otherwise the chat button gets its badge.
		ChatManager manager = FindObjectOfType (typeof(ChatManager)) as ChatManager;
		if (manager != null) {
			GameObject panel = channel == Values.globalChannel ? manager.globalChatPanel : channel == Values.season1Channel ? manager.season1ChatPanel : manager.season2ChatPanel;
			manager.CreateChatObject (panel.transform, chat.username, chat.avatarObjectId, chat.message, chat.isModerator);
		} else {
			ChatButton button = FindObjectOfType (typeof(ChatButton)) as ChatButton;
			if (button != null)
				button.chatNotification.SetActive (true);
		}
	}

	List<ChatClass> ChatHistory (string channel)
	{
		if (channel == Values.globalChannel)
			return globalChatHistory;
		if (channel == Values.season1Channel)
			return season1ChatHistory;
		if (channel == Values.season2Channel)
			return season2ChatHistory;
		return null;
	}

	/// <summary>
	/// Fetches the channel's last saved messages (cloud getChatHistory, oldest first) ahead of the
	/// ones already held.
	/// </summary>
	public void GetChatHistory (string channel, int limit)
	{
		doneGettingChatHistory = false;
		Dictionary<string, object> parameters = PlayerParameters ();
		parameters ["channel"] = channel;
		parameters ["limit"] = limit;
		RestAPI.CallFunctionAsync ("getChatHistory", parameters, (success, jsonData, error) => {
			List<ChatClass> history = ChatHistory (channel);
			if (success) {
				List<ChatClass> saved = new List<ChatClass> ();
				foreach (object o in Json.Deserialize (jsonData) as List<object>) {
					RestObject row = new RestObject (o as Dictionary<string, object>);
					ChatClass chat = new ChatClass ();
					chat.username = row.Get<string> ("username");
					chat.avatarObjectId = row.Get<string> ("avatarObjectId") ?? string.Empty;
					chat.message = row.Get<string> ("message");
					chat.isModerator = row.Get<bool> ("isModerator");
					saved.Add (chat);
				}
				history.InsertRange (0, saved);
			} else {
				CallFailed (error);
			}
			if (channel == Values.globalChannel)
				ChatManager.gotGlobalChatHistory = true;
			else if (channel == Values.season1Channel)
				ChatManager.gotSeason1ChatHistory = true;
			else
				ChatManager.gotSeason2ChatHistory = true;
			doneGettingChatHistory = true;
		});
	}

	public void SaveChatToServer (string message, string channel)
	{
		RestObject chat = new RestObject ("ChatHistory") {
			{ "channel", channel },
			{ "playerId", RestObject.CreatePointer ("player", my_player.playerObjectId) },
			{ "username", my_player.username },
			{ "avatarObjectId", my_player.avatarCardMetaID ?? string.Empty },
			{ "message", message },
			{ "isModerator", false },
		};
		chat.SaveAsync ((success, error) => {
			if (!success)
				Debug.Log (error);
		});
	}
	#endregion

	#region images
	/// <summary>
	/// Downloads an image onto a SpriteRenderer and/or Image; with useCache a url loaded before is
	/// not fetched again until CleanUpImages.
	/// </summary>
	public void loadImageToObj (bool useCache, SpriteRenderer sr, Image img, Uri url)
	{
		if (url != null)
			StartCoroutine (LoadImage (useCache, sr, img, url.AbsoluteUri));
	}

	IEnumerator LoadImage (bool useCache, SpriteRenderer sr, Image img, string url)
	{
		Sprite sprite;
		if (!useCache || !loadedImages.TryGetValue (url, out sprite)) {
			WWW www = new WWW (url);
			yield return www;
			if (!string.IsNullOrEmpty (www.error)) {
				Debug.Log ("image " + url + ": " + www.error);
				yield break;
			}
			sprite = ToSprite (www);
			loadedImages [url] = sprite;
		}
		if (sr != null)
			sr.sprite = sprite;
		if (img != null)
			img.sprite = sprite;
	}

	static Sprite ToSprite (WWW www)
	{
		Texture2D texture = new Texture2D (4, 4);
		www.LoadImageIntoTexture (texture);
		return Sprite.Create (texture, new Rect (0, 0, texture.width, texture.height), new Vector2 (0.5f, 0.5f), 100f);
	}

	public void CleanUpImages ()
	{
		loadedImages.Clear ();
		Resources.UnloadUnusedAssets ();
	}

	/// <summary>
	/// Loads a Facebook profile picture onto image; the local player's also becomes their profile
	/// sprite.
	/// </summary>
	public void LoadFBPicture (string facebookId, Image image)
	{
		if (!string.IsNullOrEmpty (facebookId))
			StartCoroutine (LoadFacebookPicture (facebookId, image));
	}

	IEnumerator LoadFacebookPicture (string facebookId, Image image)
	{
		WWW www = new WWW ("https://graph.facebook.com/" + facebookId + "/picture?type=large");
		yield return www;
		if (!string.IsNullOrEmpty (www.error)) {
			Debug.Log ("facebook picture: " + www.error);
			yield break;
		}
		Sprite sprite = ToSprite (www);
		if (image != null)
			image.sprite = sprite;
		if (facebookId == my_player.fb_id) {
			my_player.fb_ProfilePictureID = facebookId;
			my_player.fb_ProfilePictureSpriteTexture2D = sprite.texture;
			my_player.fb_ProfilePictureSprite = sprite;
		}
	}

	/// <summary>
	/// Loads a card's image for one stage: from the local copy when CardMeta found one, else from the
	/// card's url. A download gets the stage frame (combined into the texture, or shown through
	/// border/pentagram) and, with saveLocal, is kept as the stage's local copy. The load counters
	/// advance and the callback runs even when the image fails.
	/// </summary>
	public void loadTextureToCardDef (CardMeta card, bool saveLocal, SpriteRenderer sr, Image img, int frameType, Action onLoaded,
	                                  bool useCombineTextures, Image border, Image pentagram)
	{
		StartCoroutine (LoadCardTexture (card, saveLocal, sr, img, frameType, onLoaded, useCombineTextures, border, pentagram));
	}

	IEnumerator LoadCardTexture (CardMeta card, bool saveLocal, SpriteRenderer sr, Image img, int frameType, Action onLoaded,
	                             bool useCombineTextures, Image border, Image pentagram)
	{
		bool local = card.imgLocals [frameType];
		WWW www = new WWW (local ? "file://" + card.localFilePaths [frameType] : card.url.AbsoluteUri);
		yield return www;
		if (local && !string.IsNullOrEmpty (www.error)) {
			local = false;
			www = new WWW (card.url.AbsoluteUri);
			yield return www;
		}
		if (string.IsNullOrEmpty (www.error)) {
			Texture2D texture = new Texture2D (4, 4);
			www.LoadImageIntoTexture (texture);
			if (!local) {
				if (useCombineTextures)
					CombineFrame (texture, frameType);
				if (saveLocal) {
					string file = Path.GetFileName (card.url.AbsolutePath);
					File.WriteAllBytes (Application.persistentDataPath + "//cards//" + file.Insert (file.Length - 4, frameType.ToString ()), texture.EncodeToPNG ());
				}
			}
			card.myTexture = texture;
			card.internal_loadsprite (frameType, texture);
			if (sr != null)
				sr.sprite = card.sprites [frameType];
			if (img != null)
				img.sprite = card.sprites [frameType];
		} else {
			Debug.Log ("card image " + card.name + ": " + www.error);
		}
		if (!useCombineTextures) {
			if (border != null)
				border.sprite = Resources.Load<Sprite> ("Sprites/CardFrames/border" + frameType);
			if (pentagram != null)
				pentagram.sprite = Resources.Load<Sprite> ("Sprites/CardFrames/pentagram" + frameType);
		}
		card.isLoading = false;
		DeckBuilder.totalLoaded++;
		CardCollectionsManager.totalLoaded++;
		Values.totalImageLoaded++;
		if (onLoaded != null)
			onLoaded ();
	}

	static void CombineFrame (Texture2D art, int frameType)
	{
		Texture2D frame = Resources.Load<Texture2D> ("Sprites/CardFrames/frame" + frameType);
		if (frame == null || frame.width != art.width || frame.height != art.height)
			return;
		Color[] pixels = art.GetPixels (), over = frame.GetPixels ();
		for (int i = 0; i < pixels.Length; i++)
			pixels [i] = Color.Lerp (pixels [i], over [i], over [i].a);
		art.SetPixels (pixels);
		art.Apply ();
	}
	#endregion
}
