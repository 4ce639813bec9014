/*
 * Drives the home screen's shared overlays end to end and checks two things: the text they show
 * and the rows they leave in Server.Store. Each test starts with Home, which loads HomeScreen and
 * waits until the screen is ready, so later taps reach live objects. Taps go through Tap, Press
 * and Commands.Touch by object and method name. Results are read three ways: from Show lines, from
 * fields on components found with Live, and from stored rows through Rows, Row and Saved. Anything
 * the server writes later is polled with RunUntil rather than read at once.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The shared overlays as they run in HomeScreen: chat, help, settings, refills, free gold, profile, card detail, reward window.
public class OverlayTests : BootedTest
{
	/// <summary>
	/// Finds an active object of type T in the loaded scene. The as cast turns a missing object
	/// into null, which is how tests tell whether an overlay is open or destroyed.
	/// </summary>
	static T Live<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType(typeof(T)) as T; }

	/// <summary>
	/// Loads HomeScreen fresh and requires that the blocker becomes inactive and the top bar shows
	/// Me.username before returning. Calling it again in the middle of a test reloads the scene,
	/// which is how a setting is shown to survive a reload.
	/// </summary>
	HomeScreenManager Home()
	{
		LoadScene("HomeScreen");
		HomeScreenManager home = Live<HomeScreenManager>();
		Assert.True(RunUntil(() => !home.blocker.activeSelf && Live<TopBar_Canvas>().nameText.text == Me.username));
		return home;
	}

	/// <summary>
	/// Counts the rows stored under one class name. A class that has never been written counts as
	/// 0, so a count taken before the first write still compares correctly afterwards.
	/// </summary>
	int Rows(string className) { lock (Server.Store) return Server.Store.TryGetValue(className, out var rows) ? rows.Count : 0; }

	[Fact]
	public void ChatSendsAMessageAndShowsItBack()
	{
		Home();
		Tap("HomeScreenManager", "OpenChatWindow");
		// Sending is only tried once the chat component exists and its send button is
		// interactable.
		Assert.True(RunUntil(() => Live<ChatManager>() != null && Live<ChatManager>().sendButton.interactable));
		Live<ChatManager>().textInputField.text = "good evening";
		Tap("ChatManager", "SendChatMessage");
		Assert.Contains("messageText: good evening", Show());
		Assert.Contains(SD.globalChatHistory, c => c.message == "good evening" && c.username == Me.username);
		// The ChatHistory row is polled because it can arrive after the on-screen echo, and it
		// must carry the global channel.
		Assert.True(RunUntil(() => { lock (Server.Store) return Server.Store.TryGetValue("ChatHistory", out var rows) && rows.Any(r => (string)r["message"] == "good evening" && (string)r["channel"] == Values.globalChannel); }));
	}

	[Fact]
	public void ChatShowsTheServersHistoryOnOpenAndReopenThenHidesItsOverlay()
	{
		HomeScreenManager home = Home();
		// Resetting the static gotGlobalChatHistory flag starts the loop from a fresh state. The
		// loop then opens and closes chat twice, and Assert.Single requires the seeded message
		// exactly once each time, so a reopen must not add a second copy.
		ChatManager.gotGlobalChatHistory = false;
		for (int i = 0; i < 2; i++)
		{
			Tap("HomeScreenManager", "OpenChatWindow");
			// The loading window must also be gone before the list is read.
			Assert.True(RunUntil(() => Live<ChatManager>() != null && Live<ChatManager>().sendButton.interactable && !home.loadingWindow.activeSelf), "chat still loading");
			Assert.Single(Show(), "messageText: Anyone else hear bells on Blackwater Hill?");
			Tap("ChatManager", "CloseChatPanel");
		}
	}

	[Fact]
	public void ChatKeepsChannelsApartAndAMutedPlayerCannotSend()
	{
		Home();
		Tap("HomeScreenManager", "OpenChatWindow");
		Assert.True(RunUntil(() => Live<ChatManager>() != null && Live<ChatManager>().sendButton.interactable));
		ChatManager chat = Live<ChatManager>();
		// After tabButton1 the global panel is hidden, so the message sent next must land in
		// SD.season1ChatHistory and not in the global list.
		Press("tabButton1");
		Assert.False(chat.globalChatPanel.activeSelf);
		chat.textInputField.text = "first season talk";
		Press("sendButton");
		Assert.Contains(SD.season1ChatHistory, c => c.message == "first season talk");
		Assert.DoesNotContain(SD.globalChatHistory, c => c.message == "first season talk");
		Tap("ChatManager", "CloseChatPanel");
		// Closing destroys the chat component rather than just hiding it.
		Assert.Null(Live<ChatManager>());

		// With canUseChat off, opening chat writes a notice into the input field and disables
		// send. The forced SendChatMessage tap below must still add nothing to the history.
		Me.canUseChat = false;
		Tap("HomeScreenManager", "OpenChatWindow");
		Assert.True(RunUntil(() => Live<ChatManager>() != null && Live<ChatManager>().textInputField.text.StartsWith("Your chat has been disabled")));
		Assert.False(Live<ChatManager>().sendButton.interactable);
		Live<ChatManager>().textInputField.text = "let me speak";
		Tap("ChatManager", "SendChatMessage");
		Assert.DoesNotContain(SD.globalChatHistory, c => c.message == "let me speak");
	}

	[Fact]
	public void HelpShowsTheHomeScreenQuestionsAndTheirAnswers()
	{
		Home();
		Press("helpButton");
		Assert.True(RunUntil(() => Live<QAManager>() != null));
		// Gathers the question rows under the FAQ scroll panel in hierarchy order, so their
		// answers compare one for one with SD.helpPage.homeScreenFAQList.
		var qa = Live<FAQManager>().scrollPanel.GetComponentsInChildren<QAManager>().ToList();
		Assert.Equal(SD.helpPage.homeScreenFAQList.Select(q => q.answer), qa.Select(q => q.answerText.text));
		// The final row must be flagged isLast, and the first answer starts hidden until
		// ShowAnswer is tapped.
		Assert.True(qa.Last().isLast);
		Assert.False(qa[0].answerText.gameObject.activeSelf);
		Tap("QAManager", "ShowAnswer");
		Assert.True(qa[0].answerText.gameObject.activeSelf);
		Tap("FAQManager", "CloseButton");
		Assert.Null(Live<FAQManager>());
		// Reopening after a close checks that the help overlay can be created a second time.
		Press("helpButton");
		Assert.True(RunUntil(() => Live<FAQManager>() != null));

		// In a game mode the help pauses it until closed.
		LoadScene("Battle");
		Press("helpButton");
		// The battle enters its help state as soon as the button is pressed, before the FAQ
		// overlay appears, and leaves it once the overlay is closed.
		Assert.True(Live<BattleMode>().isInHelpState());
		Assert.True(RunUntil(() => Live<FAQManager>() != null));
		Tap("FAQManager", "CloseButton");
		Assert.False(Live<BattleMode>().isInHelpState());
	}

	[Fact]
	public void SettingsKeepVolumesNotificationsAndResetTheTutorial()
	{
		Home();
		SettingsWindow w = Live<SettingsWindow>();
		// Each slider value only takes effect through its handler tap. The volumes are read from
		// the audio sources after Home reloads the scene, so they must persist across the reload.
		w.soundSlider.value = 0.25f;
		Tap("SettingsWindow", "OnSlider_AdjustSound");
		w.musicSlider.value = 0.5f;
		Tap("SettingsWindow", "OnSlider_AdjustMusic");
		Tap("SettingsWindow", "OnButton_Close");
		Home();
		Assert.Equal(0.25f, GameObject.Find("soundObj").GetComponent<AudioSource>().volume);
		Assert.Equal(0.5f, GameObject.Find("musicObj").GetComponent<AudioSource>().volume);

		w = Live<SettingsWindow>();
		w.notificationToggle.isOn = false;
		Tap("SettingsWindow", "OnToggle_Notification");
		// Turning the toggle off must reach the player row as isNotificationOff true.
		Assert.True(Saved("player", Me.playerObjectId, r => r["isNotificationOff"] is true));

		// The tutorial reset must move tutorialMode from t_off back to t_mainMenu, delete the
		// ActivateEvolveTutorial pref, and store t_mainMenu as mainTutProgress.
		PlayerPrefs.SetInt("ActivateEvolveTutorial", 1);
		Me.tutorialMode = Me.t_off;
		Tap("SettingsWindow", "OnButton_ResetTutorial");
		Assert.Equal(Me.t_mainMenu, Me.tutorialMode);
		Assert.False(PlayerPrefs.HasKey("ActivateEvolveTutorial"));
		Assert.True(Saved("player", Me.playerObjectId, r => N(r, "mainTutProgress") == Me.t_mainMenu));
	}

	[Fact]
	public void LeaderboardAndAchievementsAskForASignInThatNobodyGives()
	{
		Home();
		// With no signed-in social user, neither button may leave the home screen, so the first
		// Show line still names HomeScreen.
		Tap("HomeScreenManager", "LeaderboardButton");
		Tap("HomeScreenManager", "AchievementButton");
		Assert.False(Social.localUser.authenticated);
		Assert.Equal("scene: HomeScreen", Show()[0]);

		GameCenterUtil.reportedAchievements.Clear();
		Me.level = 9;
		// Xp is set one below the level-9 requirement, so the single xp awarded next crosses it.
		// For example, a requirement of 67.5 rounds up to 68 and xp becomes 67; one more gives 68.
		Me.xp = (int)Math.Ceiling(Me.getXpFromLevel(9)) - 1;
		Tap("HomeScreenManager", "CreateRewardWindow", "0", "0", "1", "false", "null");
		Assert.Equal(10, Me.level);
		// Exactly one achievement, the level-10 Android one, must be reported for the jump.
		Assert.Equal(new[] { Values.ach_level10Android }, GameCenterUtil.reportedAchievements.Select(a => a.Key));
	}

	[Fact]
	public void EnergyRefillSpendsGold()
	{
		Home();
		// Energy is emptied so a refill is offered, and the prompt must quote
		// Values.energy_refillCost.
		Me.energy_current = 0;
		int gold = Me.gold;
		Tap("HomeScreenManager", "LoadEnergyRefill");
		Assert.Contains("descText: would you like to spend " + Values.energy_refillCost + " gold to refill your <color=#06C32E> energy </color>", Show());
		Tap("PurchaseMessage", "OnButtonYes");
		Assert.Equal(Me.energy_max, Me.energy_current);
		Assert.Equal(gold - Values.energy_refillCost, Me.gold);
		Assert.False(Live<TopBar_Canvas>().purchaseMessage.gameObject.activeSelf);
		// The saved player row must carry both the reduced gold and full energy.
		Assert.True(Saved("player", Me.playerObjectId, r => N(r, "gold") == Me.gold && N(r, "energyCurrent") == Me.energy_max));
	}

	[Fact]
	public void RefillsAreRefusedWhenFullOrShortOfGold()
	{
		Home();
		TopBar_Canvas bar = Live<TopBar_Canvas>();
		// Energy starts full, so the ad-energy button shows a notice instead of a purchase prompt.
		Tap("TopBar_Canvas", "OnButtonPressAdEng");
		Assert.False(bar.purchaseMessage.gameObject.activeSelf);
		Assert.Contains("messageText: Your energy is already full", Show());

		Me.bloodPoints_current = 0;
		// With gold one short of Values.bp_refillCost, Yes must leave blood points and gold
		// untouched and open the store message instead.
		Me.gold = Values.bp_refillCost - 1;
		Tap("TopBar_Canvas", "OnButtonPressAddBP");
		Tap("PurchaseMessage", "OnButtonYes");
		Assert.Equal(0, Me.bloodPoints_current);
		Assert.Equal(Values.bp_refillCost - 1, Me.gold);
		Assert.True(bar.storeMessage.gameObject.activeSelf);
		Assert.Contains("text: you need more", Show());
	}

	[Fact]
	public void FreeGoldTweetFailsAndTheInviteIsCancelled()
	{
		Home();
		// Counts are taken first so the failed tweet and the failed invite can be shown to change
		// neither gold nor the facebookInvites rows.
		int gold = Me.gold, invites = Rows("facebookInvites");
		Tap("TopBar_Canvas", "LoadSpecialStoreMessage");
		Assert.Contains("tweetGoldText: +" + Values.twitterGold, Show());
		Tap("SpecialStoreMessage", "TweetButton");
		Assert.Contains("messageText: tweet failed. please try again", Show());
		Assert.True(Live<SpecialStoreMessage>().closeButton.interactable);

		// While not signed in to Facebook, inviting first asks to connect. After that prompt is
		// dismissed and fb_loggedIn is forced true, the invite request itself fails.
		Tap("SpecialStoreMessage", "FBInviteFriend");
		Assert.Contains("mainMessage: Would you like to connect this account with facebook?", Show());
		Tap("ConfirmationManager", "DestroyPanel");
		Me.fb_loggedIn = true;
		Tap("SpecialStoreMessage", "FBInviteFriend");
		Assert.Contains("messageText: Request Failed.Try again", Show());
		Assert.Equal(gold, Me.gold);
		Assert.Equal(invites, Rows("facebookInvites"));
	}

	[Fact]
	public void ProfileRenameIsRefusedForATakenNameAndSavedOtherwise()
	{
		Home();
		ProfilePanel panel = Live<ProfilePanel>();
		string guest = Me.username;
		Assert.Contains("username: " + guest, Show());
		// The test expects Rowan to be refused as taken, so the name-taken marker appears and the
		// guest name stays.
		panel.nameInputField.text = "Rowan";
		Tap("ProfilePanel", "OnButton_ChangeName");
		Assert.True(RunUntil(() => panel.nameTakenObject.activeSelf));
		Assert.Equal(guest, Me.username);

		panel.nameInputField.text = "Nightjar";
		Tap("ProfilePanel", "OnButton_ChangeName");
		Assert.True(RunUntil(() => Me.username == "Nightjar"));
		Assert.Contains("nameText: Nightjar", Show());
		// The stored row must hold the name as typed and canonName in lower case.
		Assert.True(Saved("player", Me.playerObjectId, r => (string)r["username"] == "Nightjar" && (string)r["canonName"] == "nightjar"));
	}

	/// <summary>
	/// Picks the first card in Me.myCards with the given meta type. First throws when none exists,
	/// which fails the calling test.
	/// </summary>
	CardData Card(int type) { return Me.myCards.Cards.Values.First(c => c.cardMeta.type == type); }

	/// <summary>
	/// Opens the detail overlay and waits until the live GetCard holds this very card, so later
	/// taps act on it.
	/// </summary>
	GetCard OpenCard(HomeScreenManager home, CardData card)
	{
		home.OpenCard(card);
		Assert.True(RunUntil(() => Live<GetCard>() != null && Live<GetCard>().cardDataInfo == card));
		return Live<GetCard>();
	}

	[Fact]
	public void CardDetailSetsTheAvatarAndSellsACardForSilver()
	{
		HomeScreenManager home = Home();
		// Any card whose type is neither 2 nor 3 is used as the avatar.
		CardData hero = Me.myCards.Cards.Values.First(c => c.cardMeta.type != 2 && c.cardMeta.type != 3);
		OpenCard(home, hero);
		Assert.Contains("cardName: Card Name: <color=red>" + hero.name + "</color>", Show());
		Tap("GetCard", "SetAvatarButton");
		Assert.Equal(hero.cardDataObjectId, Me.avatarCardID);
		// Setting the avatar also puts the card into the deck, both locally and as inDeck true in
		// its playerCards row.
		Assert.True(Me.myDeck.Cards.ContainsKey(hero.cardDataObjectId));
		Assert.True(Saved("player", Me.playerObjectId, r => r["avatarCardId"] is System.Collections.Generic.Dictionary<string, object> p && (string)p["objectId"] == hero.cardDataObjectId));
		Assert.True(Saved("playerCards", hero.cardDataObjectId, r => r["inDeck"] is true));
		// Closing the detail after setting an avatar lands in DeckBuilder, which is why Home is
		// called again before the sale.
		Tap("OpenCardDetail", "CloseButton");
		Assert.Equal("DeckBuilder", Application.loadedLevelName);

		home = Home();
		CardData sold = Me.myCards.Cards.Values.First(c => c != hero);
		// The sale price comes from the card's rarity through Util.GetSilverValue and is passed to
		// SellACard as text.
		int silver = Me.silver, value = Util.GetSilverValue(sold.cardMeta.rarity);
		OpenCard(home, sold);
		Tap("GetCard", "ShowSellConfirmation");
		Assert.Contains(Show(), l => l.StartsWith("mainMessage: ") && l.EndsWith(" for " + value + " silver?"));
		Tap("GetCard", "SellACard", value.ToString());
		Assert.Equal(silver + value, Me.silver);
		Assert.False(Me.myCards.Cards.ContainsKey(sold.cardDataObjectId));
		Assert.Null(Live<GetCard>());
		// Deleting the server row can lag behind the local removal, so it is polled.
		Assert.True(RunUntil(() => Row("playerCards", sold.cardDataObjectId) == null));
		Assert.True(Saved("player", Me.playerObjectId, r => N(r, "silver") == silver + value));
	}

	[Fact]
	public void CardDetailLocksAndRefillsACardAndRefusesWhatCannotBePaidOrSold()
	{
		HomeScreenManager home = Home();
		CardData tarot = Card(2), artifact = Card(3);
		int locks = Me.locks;
		OpenCard(home, tarot);
		Tap("GetCard", "UpdateLock");
		Assert.Equal(locks - 1, Me.locks);
		// A lock spends one lock and sets lockedUntil about five days past server time, so the
		// remaining days fall between 4.9 and 5.
		Assert.InRange((tarot.lockedUntil - SD.GetCurrentServerTime()).TotalDays, 4.9, 5);
		Assert.True(Saved("playerCards", tarot.cardDataObjectId, r => r["lockedUntil"] is System.Collections.Generic.Dictionary<string, object> d && DateTime.Parse((string)d["iso"]).ToUniversalTime() > DateTime.UtcNow.AddDays(4)));
		Assert.True(Saved("player", Me.playerObjectId, r => N(r, "locks") == locks - 1));
		// With no locks left, a second UpdateLock must leave lockedUntil as it was and open the
		// store message.
		Me.locks = 0;
		DateTime lockedUntil = tarot.lockedUntil;
		Tap("GetCard", "UpdateLock");
		Assert.Equal(lockedUntil, tarot.lockedUntil);
		Assert.True(Live<TopBar_Canvas>().storeMessage.gameObject.activeSelf);
		Tap("StoreMessage", "OnButtonPressClose");
		Tap("OpenCardDetail", "CloseButton");

		int uses = artifact.numConsumable, silver = Me.silver;
		GetCard detail = OpenCard(home, artifact);
		Tap("GetCard", "RefillButton");
		Assert.True(detail.refillPopUp.activeSelf);
		Tap("GetCard", "SilverRefill");
		// One silver refill adds three uses and costs Values.commonSilverRefillCost. With silver
		// then set one short, a second refill changes nothing.
		Assert.Equal(uses + 3, artifact.numConsumable);
		Assert.Equal(silver - Values.commonSilverRefillCost, Me.silver);
		Assert.False(detail.refillPopUp.activeSelf);
		Assert.True(Saved("playerCards", artifact.cardDataObjectId, r => N(r, "numConsumable") == uses + 3));
		Me.silver = Values.commonSilverRefillCost - 1;
		Tap("GetCard", "SilverRefill");
		Assert.Equal(uses + 3, artifact.numConsumable);
		Assert.True(Live<TopBar_Canvas>().storeMessage.gameObject.activeSelf);
		Tap("StoreMessage", "OnButtonPressClose");

		// Once the artifact is the avatar card, selling it is refused with a message.
		Me.avatarCardID = artifact.cardDataObjectId;
		Tap("GetCard", "ShowSellConfirmation");
		Assert.Contains("mainMessage: You cannot sell your avatar card!", Show());
	}

	[Fact]
	public void RewardWindowAddsTheRewardsAndLevelsUpWithTheIncentive()
	{
		Home();
		// Energy and blood points start below their maxima so the level-up can be seen refilling
		// both.
		Me.energy_current = 1;
		Me.bloodPoints_current = 0;
		int gold = Me.gold, silver = Me.silver, cards = Rows("playerCards");
		// The assertions below read these strings as silver 100, gold 5, xp 25, a false flag and
		// the card card_beast1. Starting from level 1, the 25 xp reaches level 2.
		Tap("HomeScreenManager", "CreateRewardWindow", "100", "5", "25", "false", "card_beast1");
		Assert.Equal(2, Me.level);
		// Gold gains both the reward's 5 and the level-2 incentive gold, while silver gains the
		// 100 unchanged.
		Assert.Equal(gold + 5 + Values.levelUpIncentives[2].levelUpGold, Me.gold);
		Assert.Equal(silver + 100, Me.silver);
		Assert.Equal(Me.energy_max, Me.energy_current);
		Assert.Equal(Me.bloodPoints_max, Me.bloodPoints_current);
		Assert.True(Saved("player", Me.playerObjectId, r => N(r, "level") == 2 && N(r, "gold") == Me.gold));
		// The card reward adds one playerCards row, which may arrive later.
		Assert.True(RunUntil(() => Rows("playerCards") == cards + 1));

		// Each poll advances engine time by one second until the card spread exists and reports
		// canDestroy.
		Assert.True(RunUntil(() => { EngineHost.FastForward(1f); return Live<CardSpread>() != null && Live<CardSpread>().canDestroy; }));
		Assert.Contains("CongratsText(Clone): level  2 rewards", Show());
		Assert.Contains("goldText: " + Values.levelUpIncentives[2].levelUpGold, Show());
		Commands.Touch("Backdrop(Clone)"); // the backdrop behind the spread takes the touch
		Assert.True(RunUntil(() => Live<LevelUp>().isComplete()));
		// The summary combines the reward gold with the incentive gold, for example 5 plus
		// levelUpGold.
		Assert.Contains("goldAmt: " + (5 + Values.levelUpIncentives[2].levelUpGold), Show());
		Tap("RewardsPF", "CloseRewardsWindow");
		Assert.True(RunUntil(() => Live<RewardsPF>() == null));
	}

	[Fact]
	public void RewardWithoutALevelUpLeavesEnergyAndTheMyCardsButtonLeadsToTheDeck()
	{
		Home();
		Me.energy_current = 1;
		int gold = Me.gold;
		Tap("HomeScreenManager", "CreateRewardWindow", "0", "3", "5", "false", "null");
		Assert.Equal(1, Me.level);
		Assert.Equal(1, Me.energy_current);
		Assert.Equal(gold + 3, Me.gold);
		// Each poll advances engine time by half a second until the speed-up button is hidden.
		Assert.True(RunUntil(() => { EngineHost.FastForward(0.5f); return !Live<RewardsPF>().speedUpButton.activeSelf; }));
		// Without a level-up no card spread appears and LevelUp never completes.
		Assert.Null(Live<CardSpread>());
		Assert.False(Live<LevelUp>().isComplete());
		Tap("RewardMyCardButton", "OnMouseUp");
		Assert.Equal("DeckBuilder", Application.loadedLevelName);
	}
}
