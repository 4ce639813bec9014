/*
 * Drives UI components on the booted game frame by frame: episode and collection countdowns, the
 * loading bar and loading time window, the single music and sound objects, the main menu, and the
 * memory board. Tests build bare GameObjects with Obj, wire each component's references by hand,
 * then use EngineHost.FastForward and EngineHost.Step so timers fire without real waiting. Several
 * tests set ServerData flags directly to push a component through its stages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static BehaviourTests;

// Countdowns, loading screens, music and the start menu, on the booted game.
public class TimersAndLoadingTests : BootedTest
{
	[Fact]
	public void EpisodeLockCountdownHidesItsPanelWhenTimeIsUp()
	{
		GameObject panel = Obj("timerPanel");
		Text time = Obj("time", panel.transform, typeof(Text)).GetComponent<Text>();
		GameObject holder = Obj("episode", null, typeof(EpisodeValue));
		holder.SetActive(true);
		var episode = holder.GetComponent<EpisodeValue>();
		episode.episodeTimeText = time;

		// Five seconds ahead of server time shows 00:00:05 and keeps the panel visible. Six
		// simulated seconds later the countdown has passed zero and hides the panel.
		episode.setEpisodeTimerText(SD.GetCurrentServerTime().AddSeconds(5));
		Assert.True(panel.activeSelf);
		Assert.Equal("00:00:05", time.text);
		EngineHost.FastForward(6);
		Assert.True(RunUntil(() => !panel.activeSelf, 2f));

		panel.SetActive(true);
		// A deadline already passed hides the panel during the call itself, with no frame needed.
		episode.setEpisodeTimerText(SD.GetCurrentServerTime().AddSeconds(-1));
		Assert.False(panel.activeSelf);
	}

	[Fact]
	public void LimitedCollectionTimerReportsExpiryToItsDetailPanel()
	{
		var detail = Obj("detail", null, typeof(CollectionDetail)).GetComponent<CollectionDetail>();
		GameObject timerObj = Obj("collectedText", null, typeof(Text), typeof(TimerScript));
		timerObj.SetActive(true);
		detail.collectedText = timerObj.GetComponent<Text>();
		detail.claimButton = Obj("claim", null, typeof(Button)).GetComponent<Button>();
		detail.claimButton.interactable = false;
		detail.levelReqText = Obj("levelReq", null, typeof(Text)).GetComponent<Text>();
		detail.lockPanel = Obj("lockPanel");

		// A limited collection shows its remaining time after the expires-in prefix.
		detail.ActivateTimer(new CollectionsMeta { isLimited = true, expiredAt = SD.GetCurrentServerTime().AddSeconds(3) });
		Assert.Equal("expires in: 00:00:03", detail.collectedText.text);
		EngineHost.FastForward(2);
		// The frame after the two-second jump lets the timer redraw: 3 minus 2 leaves 00:00:01.
		EngineHost.Step();
		Assert.Equal("expires in: 00:00:01", detail.collectedText.text);
		Assert.False(detail.lockPanel.activeSelf);
		EngineHost.FastForward(2);
		// After expiry the timer reports to its detail panel, which shows the lock panel and the
		// EXPIRED text and turns the timer's object off.
		Assert.True(RunUntil(() => detail.lockPanel.activeSelf, 2f));
		Assert.Contains("EXPIRED", detail.levelReqText.text);
		Assert.False(timerObj.activeSelf);
	}

	[Fact]
	public void MusicAndSoundStaySingleAcrossScenes()
	{
		GameObject musicObj = GameObject.Find("musicObj"), soundObj = GameObject.Find("soundObj");
		AudioSource music = musicObj.GetComponent<AudioSource>(), sound = soundObj.GetComponent<AudioSource>();
		Assert.Same(music, Values.music);
		// Setting loop checks that loading MainMenu resets the sound source, while the same music
		// object survives the scene change.
		sound.loop = true;
		LoadScene("MainMenu");
		Assert.False(sound.loop);
		Assert.Same(musicObj, GameObject.Find("musicObj"));

		GameObject copy = Obj("musicObj", null, typeof(AudioSource), typeof(GameMusic));
		copy.SetActive(true);
		EngineHost.Step();
		// The duplicate music object destroys itself within one frame. Unity's overloaded == makes
		// a destroyed object equal null, and Values.music still refers to the first source.
		Assert.True(copy == null);
		Assert.Same(music, Values.music);

		var gm = musicObj.GetComponent<GameMusic>();
		gm.audioClips = new List<AudioClip> { Resources.Load<AudioClip>("a"), Resources.Load<AudioClip>("b") };
		// In this setup grandGuinol selects the first clip and newMusic the second.
		gm.StartMusic(Values.musicNames.grandGuinol);
		Assert.Same(gm.audioClips[0], music.clip);
		gm.StartMusic(Values.musicNames.newMusic);
		Assert.Same(gm.audioClips[1], music.clip);

		var gs = soundObj.GetComponent<GameSound>();
		gs.PlayButtonSound();
		Assert.Same(gs.buttonSoundClip, sound.clip);
		Assert.Same(sound, Values.sound);
	}

	[Fact]
	public void LoadingBarSnapsToEachFinishedStage()
	{
		// Clearing every stage flag makes the bar start from the first stage.
		SD.configLoaded = SD.metaDataloaded = SD.playerDataLoaded = SD.doneLoadingDailyNews = SD.constantLoaded = false;
		SD.doneLoadingFacebookInvites = SD.store.storeLoaded = SD.featureLoaded = SD.dailyQuestLoaded = SD.tourServerData.doneLoadingTournament = false;
		GameObject go = Obj("Loading", null, typeof(LoadingText));
		go.SetActive(true);
		var loading = go.GetComponent<LoadingText>();
		EngineHost.Step();
		EngineHost.Step();
		// After two frames the bar shows the config stage with a maximum of 9.
		Assert.Equal(("Loading Config Data...", 9f, "LOADING."), (loading.processText.text, loading.slider.maxValue, loading.loadingText.text));
		float crept = loading.slider.value;
		// While it waits on a stage the value creeps up by a small amount each frame, and it holds
		// still while internetConnected is false.
		Assert.InRange(crept, 0.0001f, 0.01f);
		SD.internetConnected = false;
		EngineHost.Step();
		Assert.Equal(crept, loading.slider.value);
		SD.internetConnected = true;

		SD.configLoaded = true;
		EngineHost.Step();
		Assert.Equal("Loading MetaData...", loading.processText.text);
		// Finishing a stage snaps the value to that stage's count: with config done the value
		// becomes 1.
		Assert.InRange(loading.slider.value, 1f, 1.01f);

		SD.metaDataloaded = SD.playerDataLoaded = SD.doneLoadingDailyNews = SD.constantLoaded = true;
		SD.doneLoadingFacebookInvites = SD.store.storeLoaded = SD.featureLoaded = SD.dailyQuestLoaded = true;
		EngineHost.Step();
		// With every flag set except the tournament one, the text reads Done! and the bar is full
		// at 9. Done Loading and the second dot appear only after 0.6 simulated seconds and one
		// more frame.
		Assert.Equal(("Done!", 9f), (loading.processText.text, loading.slider.value));
		SD.tourServerData.doneLoadingTournament = true;
		EngineHost.FastForward(0.6f);
		EngineHost.Step();
		Assert.Equal(("Done Loading", 9f, "LOADING.."), (loading.processText.text, loading.slider.value, loading.loadingText.text));
	}

	[Fact]
	public void LoadingTimeWindowListsAndTotalsTheStageTimings()
	{
		// Every public float field of ServerData is set to 0.25. The window lists twelve timing
		// lines, each ending in 0.25, and a total of 12 × 0.25 = 3.00.
		foreach (FieldInfo f in typeof(ServerData).GetFields().Where(f => f.FieldType == typeof(float))) f.SetValue(SD, 0.25f);
		GameObject go = Obj("LoadingTime", null, typeof(LoadingTimeWindow));
		var window = go.GetComponent<LoadingTimeWindow>();
		window.loadingTimeText = Obj("text", go.transform, typeof(Text)).GetComponent<Text>();
		window.Init();
		Assert.True(go.activeSelf);
		string[] lines = window.loadingTimeText.text.Split('\n');
		Assert.Equal(13, lines.Length);
		Assert.All(lines.Take(12), l => Assert.EndsWith("0.25", l));
		Assert.Equal("TOTAL:       3.00", lines[12]);
		window.CloseWindow();
		Assert.False(go.activeSelf);
	}

	[Fact]
	public void StartMenuWaitsForDataAndResetsTheTutorial()
	{
		Action<string> build = EngineHost.SceneBuilder;
		Button play = null;
		// Wraps the scene builder so every scene it builds gets a Play button under the menu's
		// main panel. The menu keeps that button disabled until startup data is loaded.
		EngineHost.SceneBuilder = name => { build(name); play = Obj("Play", ((MainMenu)UnityEngine.Object.FindObjectOfType(typeof(MainMenu))).mainPanel.transform, typeof(Button)).GetComponent<Button>(); };
		SD.allStartupDataLoaded = false;
		LoadScene("MainMenu");
		var menu = (MainMenu)UnityEngine.Object.FindObjectOfType(typeof(MainMenu));
		Assert.False(play.interactable);
		Assert.Equal("B 93", menu.versionObj.text);
		EngineHost.Step();
		Assert.False(play.interactable);
		SD.allStartupDataLoaded = true;
		EngineHost.Step();
		Assert.True(play.interactable);
		Assert.False(menu.loading.gameObject.activeSelf);

		// The first OpenSubPanel call grows the sub panel to full vertical scale. A second call,
		// one frame later, closes it and deactivates it.
		menu.OpenSubPanel();
		Assert.True(RunUntil(() => menu.subPanel.localScale.y == 1f, 2f));
		EngineHost.Step();
		menu.OpenSubPanel();
		Assert.True(RunUntil(() => !menu.subPanel.gameObject.activeSelf, 2f));

		PlayerPrefs.SetInt("ActivateCCTutorial", 1);
		PlayerPrefs.SetInt("ActivateEvolveTutorial", 1);
		// RestartTutorial deletes both tutorial keys, sets tutorialMode back to t_mainMenu, and
		// saves that value as mainTutProgress in the player's row.
		menu.RestartTutorial();
		Assert.False(PlayerPrefs.HasKey("ActivateCCTutorial") || PlayerPrefs.HasKey("ActivateEvolveTutorial"));
		Assert.Equal(Me.t_mainMenu, Me.tutorialMode);
		Assert.True(Saved("player", Me.playerObjectId, r => N(r, "mainTutProgress") == Me.t_mainMenu));
	}

	[Fact]
	public void MemoryDeckTakesUpToTenRareAbilityCards()
	{
		GameObject go = Obj("Board", null, typeof(CardCollection));
		go.SetActive(true);
		EngineHost.Step();
		CardMeta[] faces = go.GetComponent<CardCollection>().faceUpSprites;
		Assert.Equal(10, faces.Length);
		// The board must hold exactly the first ten rare ability ids in text order. Null slots are
		// skipped so that fewer than ten rare cards still compare.
		var rare = SD.cardsMetaAbilitiesList.Where(m => m.rarity >= 30).Select(m => m.objectID).OrderBy(s => s).Take(10);
		Assert.NotEmpty(rare);
		Assert.Equal(rare, faces.Where(f => f != null).Select(f => f.objectID).OrderBy(s => s));
	}
}
