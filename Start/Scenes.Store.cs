// The start's scene table: the scenes of the Store.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static readonly Dictionary<string, Obj[]> Store = new Dictionary<string, Obj[]>
	{
		// Tabs in tabStates order; cost sprites per storePriceTypes, reward sprites per storePackType; reward panels
		// and their power-up panels per rewardScreenType (0 card pack, 1 power-ups).
		{"Store", new[]{ O("Canvas", StoreParts(), typeof(Canvas), typeof(Store_Canvas))
			.Ref("tabButtons", Names("tab", 4)).Ref("scrollRectPanels", Names("scrollPanel", 4)).List("saleImagePanels", 4)
			.List("costSprites", 3).List("rewardSprites", 9).Ref("rewardsPanels", "cardPackPanel", "powerUpsPanel")
			.Ref("match3ParentPanel", Names("match3Parent", 2)).Ref("match3PowerUpPanel", Names("match3PowerUps", 2))
			.Ref("memoryParentPanel", Names("memoryParent", 2)).Ref("memoryPowerUpPanel", Names("memoryPowerUps", 2))
			.Ref("powerUpPanel", "powerUp", "powerUp").Ref("storeCards", Names("storeCard", 7)).Ref("topBar", "TopBar_Canvas"), TopBar() }},
	};

	static string[] Names(string name, int n)
	{
		var names = new string[n];
		for (int i = 0; i < n; i++) names[i] = name + i;
		return names;
	}

	// Reward panel i shows the power-ups in its match-3 and memory panels (the code hides a power-up panel's parent).
	static Obj[] PowerUpPanels(int i)
	{
		return new[]{ O("match3Parent" + i, new[]{ O("match3PowerUps" + i) }), O("memoryParent" + i, new[]{ O("memoryPowerUps" + i) }) };
	}

	// A tab button holds its label, a scroll panel the content the tiles go in; the card pack panel holds the seven
	// reward cards and its reveal/claim button, the yes/no panel its texts.
	static Obj[] StoreParts()
	{
		var parts = new List<Obj>();
		string[] tabs = { "packs", "gold", "silver", "extras" };
		for (int i = 0; i < tabs.Length; i++)
		{
			parts.Add(O("tab" + i, new[]{ O("label", typeof(Text)).Says(tabs[i]) }, typeof(Image), typeof(Button)));
			parts.Add(O("scrollPanel" + i, new[]{ O("content", typeof(ContentSizeFitter)) }, typeof(ScrollRect)));
		}
		var cardPack = new List<Obj>(PowerUpPanels(0)) { O("claimButtonText", typeof(Text)), O("cardPackLockImage", new[]{ O("cardPackLockText", typeof(Text)) }) };
		foreach (string card in Names("storeCard", 7)) cardPack.Add(O(card, typeof(Image), typeof(Button), typeof(OpenCardDetail), typeof(Store_Card)));
		parts.Add(O("cardPackPanel", cardPack.ToArray()));
		parts.Add(O("powerUpsPanel", PowerUpPanels(1)));
		parts.Add(O("powerUp", new[]{ O("amount", typeof(Text)) }, typeof(Image)).Off());
		parts.Add(O("yesNoPanel", new[]{ O("yesNoTitleText", typeof(Text)), O("yesNoMessageText", typeof(Text)), O("yesNoCostText", typeof(Text)),
			O("yesNoCostImage", typeof(Image)), O("yesNoButton", typeof(Image), typeof(Button)) }).Off());
		parts.Add(O("lockPanel", new[]{ O("lockPanelText", typeof(Text)) }).Off());
		return parts.ToArray();
	}
}
