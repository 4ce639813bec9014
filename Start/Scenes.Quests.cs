// The start's scene table: the scenes of episodes, quest maps and the mini-games.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static readonly Dictionary<string, Obj[]> Quests = new Dictionary<string, Obj[]>
	{
		{"Match3", new[]{ O("Script", typeof(Match3Mode)), BackBtn(), O("levelUp", typeof(LevelUp)) }},
		{"mg3d", new[]{ O("GameBoard", typeof(GameboardController), typeof(MemoryController)), BackBtn(), O("levelUp", typeof(LevelUp)) }},
		{"Battle", new[]{ O("Script", typeof(BattleMode)), O("AIBtn", typeof(BoxCollider2D), typeof(AIBtnScript)), BackBtn(), O("levelUp", typeof(LevelUp)) }},
		{"Quests", new[]{ O("Scripts", typeof(Quests)), TopBar() }},
		{"EpisodeSelection", new[]{ O("Script", typeof(GenerateEpisodes)), O("ChatButton", typeof(Button), typeof(ChatButton)) }},
	};
}
