// The start's scene table: the scenes of episodes, quest maps and the mini-games.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Undead.HiddenObjects;
using Undead.UI;
using Undead.UI.UIPanels;

public static partial class Scenes
{
	static readonly Dictionary<string, Obj[]> Quests = new Dictionary<string, Obj[]>
	{
		{"Match3", new[]{ O("Script", typeof(Match3Mode)), BackBtn(), O("Canvas", new[]{ Help("Canvas") }, typeof(Canvas)), RewardWindow(), PowerUps() }},
		// The memory board: the deck the cards are drawn from (filled on the frame the deal reads it, so it updates first), five turns (seven hearts), the ten cards laid out (their glow rings light for the power-ups).
		{"mg3d", new[]{ O("cardCollection", typeof(CardCollection)), O("GameBoard", typeof(GameboardController), typeof(MemoryController)).Set("totalTurns", 5).Set("animTime", 0.5f),
			O("targetMemoryCard", Enumerable.Range(0, 10).Select(i => O("memoryCard" + i, new[]{ O("glow-2", typeof(SpriteRenderer)) }, typeof(SpriteRenderer), typeof(BoxCollider), typeof(CardController)).Set("animationTime", 0.4f).Set("rotateRate", 180).List("imageSprite", 2)).ToArray()),
			O("turnCounters", Enumerable.Range(0, 7).Select(i => O("heart" + i, typeof(Image))).ToArray()), BackBtn(), O("Canvas", new[]{ Help("Canvas") }, typeof(Canvas)), RewardWindow(), PowerUps() }},
		{"Battle", new[]{ O("Script", typeof(BattleMode)), O("AIBtn", typeof(BoxCollider2D), typeof(AIBtnScript)), BackBtn(), O("Canvas", new[]{ Help("Canvas") }, typeof(Canvas)), RewardWindow() }},
		// The video popup's play button and the quest popup's buttons are told apart by their tags.
		{"Quests", new[]{ O("Scripts", typeof(Quests)).Ref("activePopup").Ref("animLockBuildObj"), TopBar(), BackBtn(), O("watchEpisodeBtn", typeof(BoxCollider), typeof(WatchEpisode)),
			O("videoPopupObj", new[]{ O("playButton", typeof(BoxCollider), typeof(btnWobble)).Tag("playBtn"), O("episodeImage", typeof(SpriteRenderer)) }, typeof(VideoPopupObj)),
			O("nextQuestBtn", typeof(BoxCollider2D), typeof(NextMission)), O("eventQuests", typeof(Button), typeof(EventQuests)),
			O("titleArrowLeft", typeof(BoxCollider), typeof(ArrowMover)), O("titleArrowRight", typeof(BoxCollider), typeof(ArrowMover)), O("tutArrowImg", typeof(arrowBounce)).Off(), MsgBox("genericMsgScr") }},
		// The episode tile template: its unlock countdown sits in a panel that hides when it ends (templates stay in an inactive holder).
		{"EpisodeSelection", new[]{ O("Script", typeof(GenerateEpisodes)), TopBar(), O("nextQuestBtn", typeof(BoxCollider2D), typeof(NextMission)), O("ChatButton", typeof(Button), typeof(ChatButton)), O("eventQuests", typeof(Button), typeof(EventQuests)),
			O("arrow", typeof(arrowBounce)).Off(), O("seasonArrowLeft", typeof(BoxCollider), typeof(arrowBounce)).Set("localPosition", new Vector3(-300f, 0f, 0f)), O("seasonArrowRight", typeof(BoxCollider), typeof(arrowBounce)),
			MsgBox("tutorialMsgScr"), MsgBox("twoBtnDialog"), O("templates", new[]{ O("episodeButton", new[]{ O("timerPanel", new[]{ O("episodeTimeText", typeof(Text)) }) }, typeof(Image), typeof(Button), typeof(EpisodeValue)),
				O("seasonReset", new[]{ O("cost", typeof(Text)), O("resetTimerPanel", new[]{ O("resetTimeText", typeof(Text)) }) }, typeof(Image), typeof(Button), typeof(EpisodeValue)).Ref("episodeTimeText", "resetTimeText") }).Off() }},
	};

	// A message box (GenericMsgScr) whose parts are named after it: NAME, NAMEMessage, NAMEButton(Text), NAMEButton2(Text).
	static Obj MsgBox(string n)
	{
		return O(n, new[]{ O(n + "Message", typeof(Text)), O(n + "Button", new[]{ O(n + "ButtonText", typeof(Text)) }, typeof(Image), typeof(Button)),
			O(n + "Button2", new[]{ O(n + "Button2Text", typeof(Text)) }, typeof(Image), typeof(Button)) }, typeof(GenericMsgScr))
			.Ref("messageText", n + "Message").Ref("button", n + "Button").Ref("buttonText", n + "ButtonText").Ref("button2", n + "Button2").Ref("button2Text", n + "Button2Text").Off();
	}

	// The mini-games' reward window: its card, level-up glare, "my cards" button and the three stars in a row of their own.
	static Obj RewardWindow()
	{
		return O("rewardWindow", new[]{ RewardCard(), O("levelUp", typeof(LevelUp)), O("myCardButton", typeof(BoxCollider2D), typeof(RewardMyCardButton)),
			O("stars", new[]{ O("star0", typeof(SpriteRenderer)), O("star1", typeof(SpriteRenderer)), O("star2", typeof(SpriteRenderer)) }) }, typeof(SpriteRenderer), typeof(RewardsPF))
			.Ref("rewardCard", "rewardCard").Ref("cardObjCollider", "rewardCard").Ref("myCardButton", "myCardButton").Ref("starObjs", "star0", "star1", "star2");
	}

	// The reward window's card: a tap on its collider opens its detail. The window switches the collider on once the card has appeared.
	static Obj RewardCard() { return O("rewardCard", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(CardObj), typeof(RewardCardButton), typeof(OpenCardDetail)).Set("BoxCollider2D.enabled", false); }

	// The power-up menu: the button list sits in a panel whose parent shows and hides the menu.
	static Obj PowerUps()
	{
		return O("powerUpMenu", new[]{ O("powerUpMenuParent", new[]{ O("powerUpPanel") }), O("powerUpSidePanel", typeof(HorizontalLayoutGroup)), O("backDrop").Off() }, typeof(PowerUpMenu))
			.Ref("powerUpPanel", "powerUpPanel");
	}

	// A scroll view and its content (the hidden-object panels' strips).
	static Obj Scroll(string panel) { return O("scroll", new[]{ O("content") }, typeof(ScrollRect)).Ref("content", panel + "/scroll/content"); }

	// Prefab contents for these scenes (see Prefabs).
	static readonly Dictionary<string, Obj> QuestPrefabs = new Dictionary<string, Obj>
	{
		// A building: its lock, name and countdown; its popup is set by the map.
		{"Prefabs/Quests/buildingObj", O("buildingObj", new[]{ O("lock", typeof(SpriteRenderer)), O("nameBG", typeof(SpriteRenderer)), O("buildingName", typeof(TextMesh), typeof(TextMeshWrap)), O("wheel"),
			O("episodeTimeLockText", typeof(TextMesh)) }, typeof(SpriteRenderer), typeof(BoxCollider), typeof(BuildingObj)).Ref("popUp").Ref("episodeTimeLockText", "episodeTimeLockText")},
		{"Prefabs/Quests/popupBG", O("popupBG", new[]{ O("playButton", typeof(BoxCollider), typeof(btnWobble)).Tag("playBtn"), O("arrowLeft", typeof(BoxCollider), typeof(ArrowMover)).Tag("arrowLeft"),
			O("arrowRight", typeof(BoxCollider), typeof(ArrowMover)).Tag("arrowRight"), O("heading", typeof(TextMesh), typeof(TextMeshWrap)) }, typeof(BoxCollider), typeof(PopupObj))},
		// A match-3 tile: touched through its collider.
		{"Prefabs/Match3/symbolItem", O("symbolItem", typeof(SpriteRenderer), typeof(BoxCollider), typeof(ItemScript))},
		// A battle card: touched by its collider.
		{"Prefabs/cardObj", O("cardObj", typeof(BoxCollider), typeof(CardObj))},
		// An artifact card: a battle's or match-3's; as a reward it takes the reward window card's place, and its taps.
		{"Prefabs/artifactCardObj", O("artifactCardObj", typeof(BoxCollider), typeof(CardObj), typeof(BoxCollider2D), typeof(RewardCardButton), typeof(OpenCardDetail))},
		// A power-up button: description, icon, count (read by child index).
		{"Prefabs/PowerUps/PowerUpButton", O("PowerUpButton", new[]{ O("desc", typeof(Text)), O("icon", typeof(Image)), O("amount", typeof(Text)) }, typeof(Image), typeof(Button))},
		{"Prefabs/PowerUps/PowerUpDivider", O("PowerUpDivider", new[]{ O("label", typeof(Text)) })},
		{"Prefabs/PowerUps/PU Button", O("PU Button", new[]{ O("amount", typeof(Text)) }, typeof(Image), typeof(Button), typeof(LayoutElement))},
		{"Prefabs/PowerUps/PowerUpType Panel", O("PowerUpType Panel", new[]{ O("label", new[]{ O("text", typeof(Text)) }) }, typeof(LayoutElement))},
		{"Prefabs/HiddenObjects/HiddenObjectsCanvas", O("HiddenObjectsCanvas", new[]{ O("scenePanel", new[]{ Scroll("scenePanel") }, typeof(HiddenObjectsScenePanel)).Ref("scrollRect", "scenePanel/scroll").Ref("contentContainer", "scenePanel/scroll/content"),
			O("toFindPanel", new[]{ Scroll("toFindPanel") }, typeof(HiddenObjectsToFindPanel)).Ref("scrollRect", "toFindPanel/scroll"),
			O("instructionsPanel", typeof(HiddenObjectsInstructionsPanel)).Ref("hiddenObjectsToFindPanel", "toFindPanel"), O("purchaseTimePanel", typeof(PurchaseTimePanel)),
			O("pulsePanel", typeof(PulsePanel)), O("statusText", typeof(Text)) }, typeof(Canvas), typeof(HiddenObjectsController))
			.Ref("scenePanel", "scenePanel").Ref("toFindPanel", "toFindPanel").Ref("instructionsPanel", "instructionsPanel").Ref("purchaseTimePanel", "purchaseTimePanel")
			.Ref("pulsePanel", "pulsePanel").Ref("statusText", "statusText")},
	};
}
