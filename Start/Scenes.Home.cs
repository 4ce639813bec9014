// The start's scene table: the scenes of ChooseAvatar, HomeScreen and the start menu.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static readonly Dictionary<string, Obj[]> Home = new Dictionary<string, Obj[]>
	{
		{"MainMenu", new[]{ O("Script", typeof(MainMenu)), O("mainPanel", new[]{ O("homeButton", typeof(Button)), O("subPanelButton", typeof(Button)) }), O("subPanel") }},
		// The avatar confirm panel holds the chosen card's picture, text and name.
		{"ChooseAvatar", new[]{ O("Script", new[]{ O("cardsPanelObject", AvatarCards()), O("registerObject", new[]{ O("cardImage", typeof(Image)), O("flavorText", typeof(Text)), O("cardNameText", typeof(Text)) }) }, typeof(ChooseAvatar)).List("rewardCards", 8, typeof(Image), typeof(Button), typeof(OpenCardDetail)) }},
		{"TestScreen", new Obj[0]},
		// The help button carries a HelpButton, whose close of the FAQ enables it again. The bottom buttons in the order the tutorials index them.
		{"HomeScreen", new[]{ O("Script", typeof(HomeScreenManager), typeof(OpenCardDetail)), O("Canvas", new[]{ NewsFeed(), O("loadingPanel", new[]{ O("loadingProgress", typeof(LoadingText)) }, typeof(Image)),
			O("InvalidTokenPanel", new[]{ O("restartButton", typeof(Button)) }, typeof(InvalidTokenPanel)).Off(), O("helpButton", typeof(Button), typeof(HelpButton)).On("HomeScreenManager.OpenFAQ"),
			O("buttonPanels", new[]{ O("battleButton", typeof(Button)).On("HomeScreenManager.ChangeToScene 8"), O("questButton", typeof(Button)).On("HomeScreenManager.ChangeToScene 5"),
				O("myCardButton", typeof(Button)).On("HomeScreenManager.ChangeToScene 6"), O("collectButton", typeof(Button)).On("HomeScreenManager.ChangeToScene 9") }) }, typeof(Canvas)), TopBar(), O("SettingsWindow", new[]{ O("notificationToggle", typeof(Toggle)) }, typeof(SettingsWindow)),
			O("ProfileCanvas", new[]{ O("ProfilePanel", new[]{ O("nameTakenObject", typeof(Text)).Says("that name is taken").Off() }, typeof(ProfilePanel)).List("match3Totals", 7).List("memTotals", 4) }, typeof(Canvas)) }},
	};

	// The news feed: rows go into newsFeedScrollPanel, which sits two levels below the feed's ScrollRect.
	static Obj NewsFeed()
	{
		return O("dailyNewsLE", new[]{ O("Viewport", new[]{ O("newsFeedScrollPanel") }), O("dailyNewsScroll", typeof(Scrollbar)) }, typeof(ScrollRect), typeof(LayoutElement));
	}

	// The avatar list: eight starting-character card slots (tagged "Card"), four shown per half.
	static Obj[] AvatarCards()
	{
		var cards = new Obj[8];
		for (int i = 0; i < cards.Length; i++) cards[i] = O("Card" + i, typeof(Image), typeof(Button)).Tag("Card");
		return cards;
	}
}
