// The start's scene table: the scenes of PvP, tournaments, the wheel, leaderboards and the debug screen.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static readonly Dictionary<string, Obj[]> Pvp = new Dictionary<string, Obj[]>
	{
		// Test.SubmitName tells the player-name field from the player-id field by name.
		{"Debug", new[]{ O("Script", typeof(Test)), O("inputPlayer", typeof(InputField)), O("inputPlayerID", typeof(InputField)) }},
		// Tabs new, recent, event, friends; the new tab's panel switches between the default and the stronger opponents.
		{"PVPMenu", new[]{ O("PVPMain_Canvas", new[]{ O("searchText", typeof(Text)) }.Concat(Tabs(new[]{ Grid("defaultPlayerPanel"), Grid("strongerPlayerPanel") }, new[]{ Grid("recentGrid") },
				new[]{ Grid("eventGrid") }, new[]{ Grid("friendsGrid") }).Concat(new[]{ O("blocker").Off(), O("showOpponentText", typeof(Text)).Says("Show Stronger"),
				O("rematchPanel", typeof(Rematch_panel)).Off() })).ToArray(), typeof(PVPMain_Canvas))
			.Ref("UIButtons", Numbered("UIButtons", 4)).Ref("scrollPanelList", Numbered("scrollPanelList", 4)).List("tutorial", 2).List("tutorialArrow", 3), TopBar() }},
		{"LeaderBoards", new[]{ O("Script", typeof(leaderboards_UI)) }},
		{"WheelOfFortune", new[]{ O("Script", typeof(WheelOfFortune_Main)).List("tutorials", 3).List("tutorialArrows", 2), TopBar(), BackBtn(), O("levelUp", typeof(LevelUp)) }},
		// Tabs tournament, recent, rank, prizes. The code hides the parents of the time-left and your-rank texts, so each has its own.
		{"TourMenu", new[]{ O("Scripts", typeof(TournamentScene)).Ref("UIButtons", Numbered("UIButtons", 4)).Ref("scrollPanelList", Numbered("scrollPanelList", 4)),
			O("Tournament_Canvas", Tabs(new[]{ Grid("tourOpponentPanel"), Grid("strongerTourOpponentPanel") }, new[]{ Grid("recentGrid") },
				new[]{ Grid("rankPanel"), Grid("playerRankPanel").Off() }, new[]{ Grid("prizeMainPanel") }).Concat(new[]{ O("blocker").Off(),
				O("tourRegisterPanel", new[]{ O("tournamentTitleText", typeof(Text)), O("tournamentDescText", typeof(Text)), O("tournamentStartTimeText", typeof(Text)),
					O("tourStartTimeValue", typeof(Text)), O("tournamentEndTimeText", typeof(Text)), O("tourEndTimeValue", typeof(Text)), O("tournamentCostText", typeof(Text)),
					O("registationBtn", typeof(Button)), O("userRegisteredText", typeof(Text)), O("claimRewardButton", typeof(Button)) }),
				O("tourTitleSubHeading", new[]{ O("tourTitleSubHeadingInfo", typeof(Text)) }), O("yourRank", new[]{ O("yourRankText", typeof(Text)) }, typeof(Image), typeof(Button)),
				O("showButton", new[]{ O("showLabel", typeof(Text)).Says("Show Stronger") }, typeof(Image), typeof(Button)),
				O("rematchPanel", typeof(Rematch_panel)).Off(), Help("Tournament_Canvas") }).ToArray(), typeof(Canvas)), TopBar() }},
	};

	// A screen's tabs in its activeWindowList order: a button with its label, and a scroll panel over the grids the rows go in.
	static Obj[] Tabs(params Obj[][] grids)
	{
		var tabs = new List<Obj>();
		for (int i = 0; i < grids.Length; i++)
		{
			tabs.Add(O("UIButtons" + i, new[]{ O("label" + i, typeof(Text)) }, typeof(Image), typeof(Button)));
			tabs.Add(O("scrollPanelList" + i, grids[i], typeof(ScrollRect)));
		}
		return tabs.ToArray();
	}

	static Obj Grid(string name) { return O(name, typeof(GridLayoutGroup)); }
	static string[] Numbered(string name, int n) { return Enumerable.Range(0, n).Select(i => name + i).ToArray(); }
}
