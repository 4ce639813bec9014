// The start's scene table: for each scene of Values.scenes, the objects its code finds (by name or type) and the
// game components they carry. Inspector references are left to the engine's placeholders.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
	public class Obj { public string name; public Type[] types; public Obj[] children = new Obj[0]; }

	static Obj O(string name, params Type[] types) { return new Obj { name = name, types = types }; }
	static Obj O(string name, Obj[] children, params Type[] types) { return new Obj { name = name, types = types, children = children }; }
	static Obj TopBar() { return O("TopBar_Canvas", typeof(Canvas), typeof(TopBar_Canvas)); }
	// Evolve/enhance screens: the two card slots, and the timer texts inside panels (the managers hide a timer's parent).
	static Obj[] CardSlots(string slot, string mainSlot, Type info)
	{
		return new[]{ O(slot, typeof(Image), typeof(Button), info), O(mainSlot, typeof(Image), typeof(Button), info),
			O("timerPanel", new[]{ O("timerText", typeof(Text)) }), O("hourPanel", new[]{ O("hour", typeof(Text)) }) };
	}

	static Obj BackBtn() { return O("backBtn", typeof(Button), typeof(BackButton)); }

	// "levelUp" belongs to the reward window: a scene object where the window is one (Match3, mg3d, Battle).
	public static readonly Dictionary<string, Obj[]> Table = new Dictionary<string, Obj[]>
	{
		{"Match3", new[]{ O("Script", typeof(Match3Mode)), BackBtn(), O("levelUp", typeof(LevelUp)) }},
		{"mg3d", new[]{ O("GameBoard", typeof(GameboardController), typeof(MemoryController)), BackBtn(), O("levelUp", typeof(LevelUp)) }},
		{"Battle", new[]{ O("Script", typeof(BattleMode)), O("AIBtn", typeof(BoxCollider2D), typeof(AIBtnScript)), BackBtn(), O("levelUp", typeof(LevelUp)) }},
		{"Quests", new[]{ O("Scripts", typeof(Quests)), TopBar() }},
		{"MainMenu", new[]{ O("Script", typeof(MainMenu)) }},
		{"EpisodeSelection", new[]{ O("Script", typeof(GenerateEpisodes)), O("ChatButton", typeof(Button), typeof(ChatButton)) }},
		{"DeckBuilder", new[]{ O("Script", typeof(DeckBuilder), typeof(TabSelecting), typeof(MyCardTutorial), typeof(OpenCardDetail), typeof(CardEvolutionDisplay), typeof(EnhanceStatusDisplay), typeof(DeckSorting)), O("Canvas", typeof(Canvas)), TopBar() }},
		{"Debug", new[]{ O("Script", typeof(Test)) }},
		{"PVPMenu", new[]{ O("PVPMain_Canvas", new[]{ O("blocker") }, typeof(PVPMain_Canvas)), TopBar() }},
		{"CardCollections", new[]{ O("Script", typeof(CardCollectionsManager), typeof(CardCollectionTutorial), typeof(OpenCardDetail)), O("Canvas", new[]{ O("Background") }, typeof(Canvas)), TopBar() }},
		{"EvolveScreen", new[]{ O("Script", CardSlots("evolveCardInfo", "evolvingCardInfo", typeof(EvolveCardInfo)), typeof(EvolutionManager), typeof(EvolutionTutorial)), TopBar() }},
		{"LeaderBoards", new[]{ O("Script", typeof(leaderboards_UI)) }},
		{"WheelOfFortune", new[]{ O("Script", typeof(WheelOfFortune_Main)), TopBar(), BackBtn() }},
		{"EnhanceScreen", new[]{ O("Script", CardSlots("enhanceCardInfo", "enhancingCardInfo", typeof(EnhanceCardInfo)), typeof(EnhancementManager), typeof(EnhancementTutorial)), TopBar() }},
		{"ChooseAvatar", new[]{ O("Script", typeof(ChooseAvatar)) }},
		{"TestScreen", new Obj[0]},
		{"HomeScreen", new[]{ O("Script", typeof(HomeScreenManager), typeof(OpenCardDetail)), O("Canvas", typeof(Canvas)), TopBar(), O("SettingsWindow", typeof(SettingsWindow)) }},
		{"Store", new[]{ O("Canvas", typeof(Canvas), typeof(Store_Canvas)), TopBar() }},
		{"TourMenu", new[]{ O("Scripts", typeof(TournamentScene)), O("Tournament_Canvas", new[]{ O("blocker") }), TopBar() }},
	};

	// Builds the scene as a loaded scene file would: every object exists before any of them wakes.
	public static void Build(string scene)
	{
		Obj[] objs;
		if (!Table.TryGetValue(scene, out objs)) { Debug.LogError("Scene '" + scene + "' is not in the start's scene table"); return; }
		var built = new List<GameObject>();
		var parts = new List<Component>();
		var roots = new List<GameObject>();
		foreach (Obj o in objs) roots.Add(Make(o, null, built, parts));
		foreach (Component c in parts) Wire(c, built);
		foreach (GameObject go in roots) go.SetActive(true);
	}

	static GameObject Make(Obj o, Transform parent, List<GameObject> built, List<Component> parts)
	{
		GameObject go = new GameObject(o.name);
		if (parent != null) go.transform.SetParent(parent, false);
		else go.SetActive(false);
		foreach (Type t in o.types) parts.Add(go.AddComponent(t));
		built.Add(go);
		foreach (Obj c in o.children) Make(c, go.transform, built, parts);
		return go;
	}

	// An engine-component field named like a scene object (topBarCanvas -> "TopBar_Canvas") points at that object's component.
	static void Wire(Component b, List<GameObject> built)
	{
		if (b is MonoBehaviour)
			for (Type t = b.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!typeof(Component).IsAssignableFrom(f.FieldType) || f.GetValue(b) != null) continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
					foreach (GameObject other in built)
						if (Norm(other.name) == Norm(f.Name) && other.GetComponent(f.FieldType) != null)
						{
							f.SetValue(b, other.GetComponent(f.FieldType));
							break;
						}
				}
	}

	static string Norm(string s) { return s.Replace("_", "").Replace(" ", "").ToLowerInvariant(); }
}
