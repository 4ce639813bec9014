// The start's scene table: the scenes of PvP, tournaments, the wheel, leaderboards and the debug screen.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static readonly Dictionary<string, Obj[]> Pvp = new Dictionary<string, Obj[]>
	{
		{"Debug", new[]{ O("Script", typeof(Test)) }},
		{"PVPMenu", new[]{ O("PVPMain_Canvas", new[]{ O("blocker") }, typeof(PVPMain_Canvas)), TopBar() }},
		{"LeaderBoards", new[]{ O("Script", typeof(leaderboards_UI)) }},
		{"WheelOfFortune", new[]{ O("Script", typeof(WheelOfFortune_Main)), TopBar(), BackBtn() }},
		{"TourMenu", new[]{ O("Scripts", typeof(TournamentScene)), O("Tournament_Canvas", new[]{ O("blocker") }), TopBar() }},
	};
}
