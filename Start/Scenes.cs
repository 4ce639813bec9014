// The start's scene table: for each scene of Values.scenes, the objects its code finds (by name or type) and the
// game components they carry. Inspector references are left to the engine's placeholders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	public class Obj
	{
		public string name; public Type[] types; public Obj[] children = new Obj[0];
		public Dictionary<string, int> lists = new Dictionary<string, int>();
		public Dictionary<string, Type[]> listParts = new Dictionary<string, Type[]>();
		public string tag;
		// An inspector list or array of this object's components holds that many placeholder entries (each also carrying the "with" components).
		public Obj List(string field, int count, params Type[] with) { lists[field] = count; listParts[field] = with; return this; }
		public Obj Tag(string t) { tag = t; return this; }
		public Dictionary<string, string[]> refs = new Dictionary<string, string[]>();
		public bool off;
		// An inspector field, list or array of this object's components points at the named scene objects (or their components); no names: left empty.
		public Obj Ref(string field, params string[] names) { refs[field] = names; return this; }
		// The object was saved inactive in the scene.
		public Obj Off() { off = true; return this; }
		public string text;
		// The text the scene saved in this object's Text (a button's label, say).
		public Obj Says(string t) { text = t; return this; }
		public Dictionary<string, object> values = new Dictionary<string, object>();
		// A value the scene saved in an inspector field of this object's components or its Transform (a turn count, a position).
		public Obj Set(string field, object value) { values[field] = value; return this; }
		public string click;
		// The call the scene or prefab saved in this object's Button's On Click: a typed tap ("TYPE.METHOD ARG...").
		public Obj On(string tap) { click = tap; return this; }
	}

	static Obj O(string name, params Type[] types) { return new Obj { name = name, types = types }; }
	static Obj O(string name, Obj[] children, params Type[] types) { return new Obj { name = name, types = types, children = children }; }
	// The refill prompt shows one cost sprite per storePriceTypes value.
	static Obj TopBar() { return O("TopBar_Canvas", new[]{ O("purchaseMessage", typeof(PurchaseMessage)).List("costImages", 3) }, typeof(Canvas), typeof(TopBar_Canvas)); }
	// Evolve/enhance screens: the two card slots, and the timer texts inside panels (the managers hide a timer's parent;
	// timePanel shows only while a card is enhancing or evolving).
	static Obj[] CardSlots(string slot, string mainSlot, Type info)
	{
		return new[]{ O(slot, typeof(Image), typeof(Button), info), O(mainSlot, typeof(Image), typeof(Button), info),
			O("timerPanel", new[]{ O("timerText", typeof(Text)) }), O("timePanel", new[]{ O("hour", typeof(Text)) }).Off() };
	}

	static Obj ChatTab(int i, string handler) { return O("tabButton" + i, typeof(Button)).On("ChatManager." + handler); }
	static Obj ChatPanel(string channel) { return O(channel + "ChatPanel", new[]{ O("InitialMessage", typeof(Text)) }); }

	static Obj BackBtn() { return O("backBtn", typeof(Button), typeof(BackButton)); }
	// A help button opens its scene's FAQ list over the panel named.
	static Obj Help(string panel) { return O("helpButton", typeof(Button), typeof(HelpButton)).On("HelpButton.OpenFAQ " + panel); }

	// "levelUp" belongs to the reward window: a scene object where the window is one (Match3, mg3d, Battle), else the prefab's.
	// Prefab contents the code relies on, put into the Resources placeholder (Find on a placeholder makes a child of the asset).
	static readonly Dictionary<string, Obj> Prefabs = new Dictionary<string, Obj>
	{
		// The chat: a panel per channel, each holding its initial message; the tabs and the send button call the chat's handlers.
		{"Prefabs/Chat/Chat Panel", O("Chat Panel", new[]{ ChatTab(0, "GlobalTab"), ChatTab(1, "Season1Tab"), ChatTab(2, "Season2Tab"), O("sendButton", typeof(Button)).On("ChatManager.SendChatMessage"),
			ChatPanel("global"), ChatPanel("season1"), ChatPanel("season2") }, typeof(ChatManager)).List("tabButton", 3).Ref("sendButton", "sendButton")
			.Ref("globalChatPanel", "globalChatPanel").Ref("season1ChatPanel", "season1ChatPanel").Ref("season2ChatPanel", "season2ChatPanel")
			.Ref("globalInitialMessage", "globalChatPanel/InitialMessage").Ref("season1InitialMessage", "season1ChatPanel/InitialMessage").Ref("season2InitialMessage", "season2ChatPanel/InitialMessage")},
		// A chat row shows the card back until the sender's avatar has loaded.
		{"Prefabs/Chat/Chat Object", O("Chat Object", new[]{ O("avatarImage", typeof(Image)).Set("sprite", Resources.Load<Sprite>("Sprites/Abilities/backcard")) }, typeof(ChatObject)).Ref("avatarImage", "avatarImage")},
		// A bought featured pack's reward panel: seven reward card slots.
		{"Prefabs/Store/CardPack Panel", O("CardPack Panel", typeof(CardPackPanel)).List("storeCards", 7)},
		// The reward window: its card, level-up glare, "my cards" button, and the three stars in a row of their own (an empty row is hidden).
		{"Prefabs/Reward/rewardWindow", O("rewardWindow", new[]{ RewardCard(), O("levelUp", typeof(LevelUp)), O("myCardButton", typeof(BoxCollider2D), typeof(RewardMyCardButton)),
			O("stars", new[]{ O("star0"), O("star1"), O("star2") }) }, typeof(RewardsPF)).Ref("rewardCard", "rewardCard").Ref("cardObjCollider", "rewardCard").Ref("myCardButton", "myCardButton").Ref("starObjs", "stars/star0", "stars/star1", "stars/star2")},
		// The spread deals copies of its level-up card, which shows its back until it is turned over.
		{"Prefabs/StartingPointForCardSpread", O("StartingPointForCardSpread", new[]{ O("card", typeof(SpriteRenderer), typeof(LevelUpCard)).Set("sprite", Resources.Load<Sprite>("Sprites/Abilities/backcard")) }, typeof(CardSpread)).Ref("card", "card")},
		// The level-up backdrop: a touch on it closes the spread.
		{"Prefabs/Backdrop", O("Backdrop", typeof(BoxCollider2D), typeof(LevelUpBackdrop))},
		// A help question: its answer starts hidden until the question is tapped.
		{"Prefabs/HomeScreen/Q&APanel", O("Q&APanel", new[]{ O("answerText", typeof(Text)).Off() }, typeof(QAManager)).Ref("answerText", "answerText")},
		// The card detail: its description text scrolls inside a ScrollRect two levels up.
		{"Prefabs/DeckBuilder/Card Details Canvas", O("Card Details Canvas", new[]{ O("panel", new[]{ O("descScroll", new[]{ O("descContent", new[]{ O("cardDescription", typeof(Text)) }) }, typeof(ScrollRect)) }) }, typeof(Canvas), typeof(GetCard))
			.Ref("cardDescription", "panel/descScroll/descContent/cardDescription").Ref("cardInfo")},
	};

	// A prefab's references are paths from the prefab's root.
	static void Stock(GameObject go, Obj o, Transform root = null)
	{
		root = root ?? go.transform;
		foreach (Type t in o.types) go.GetComponent(t);
		EngineHost.Declare(go);
		if (o.tag != null) go.tag = o.tag;
		SetValues(go, o);
		OnClick(go, o);
		if (o.off) go.SetActive(false);
		foreach (var list in o.lists) foreach (Type t in o.types) FillList(go.GetComponent(t), list.Key, list.Value, o.listParts[list.Key], new List<Component>());
		foreach (Obj c in o.children) Stock(go.transform.Find(c.name).gameObject, c, root);
		foreach (var f in o.refs) foreach (Type t in o.types) Point(go.GetComponent(t), f.Key, f.Value, path => root.Find(path).gameObject);
	}
	static Dictionary<string, Obj[]> table;
	public static Dictionary<string, Obj[]> Table { get { return table ?? (table = Merge(Home, Store, Cards, Quests, Pvp)); } }

	// The game modes' controllers: the code tells which mode runs by whether such a field is set, so outside its scene it stays unset.
	public static bool InScene(Type t) { return t == typeof(BattleMode) || t == typeof(Match3Mode) || t == typeof(GameboardController); }

	static Dictionary<string, Obj[]> Merge(params Dictionary<string, Obj[]>[] parts)
	{
		var all = new Dictionary<string, Obj[]>();
		foreach (var part in parts) foreach (var row in part) all[row.Key] = row.Value;
		return all;
	}


	// Builds the scene as a loaded scene file would: every object exists before any of them wakes.
	public static void Build(string scene)
	{
		Obj[] objs;
		if (!Table.TryGetValue(scene, out objs)) { Debug.LogError("Scene '" + scene + "' is not in the start's scene table"); return; }
		foreach (var p in Prefabs.Concat(CardPrefabs).Concat(QuestPrefabs)) if (Resources.Load<GameObject>(p.Key).transform.childCount == 0) Stock(Resources.Load<GameObject>(p.Key), p.Value);
		var built = new List<GameObject>();
		var parts = new List<Component>();
		var roots = new List<GameObject>();
		foreach (Obj o in objs) roots.Add(Make(o, null, built, parts));
		foreach (Component c in parts) Wire(c, built);
		foreach (var r in refd) foreach (var f in r.Value.refs) foreach (Type t in r.Value.types) Point(r.Key.GetComponent(t), f.Key, f.Value, n => built.Find(x => x.name == n));
		refd.Clear();
		for (int i = 0; i < roots.Count; i++) roots[i].SetActive(!objs[i].off);
	}

	static readonly List<KeyValuePair<GameObject, Obj>> refd = new List<KeyValuePair<GameObject, Obj>>();

	static void Point(Component c, string field, string[] names, Func<string, GameObject> find)
	{
		FieldInfo f = c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		// An engine component keeps its inspector fields behind properties (ScrollRect.content).
		PropertyInfo p = f == null ? c.GetType().GetProperty(field) : null;
		if (f == null && p == null) return;
		Type ft = f != null ? f.FieldType : p.PropertyType;
		bool many = ft.IsArray || ft.IsGenericType;
		Type item = ft.IsArray ? ft.GetElementType() : many ? ft.GetGenericArguments()[0] : ft;
		Array items = Array.CreateInstance(item, names.Length);
		for (int i = 0; i < names.Length; i++)
		{
			GameObject g = find(names[i]);
			items.SetValue(item == typeof(GameObject) ? (object)g : g.GetComponent(item), i);
		}
		// No names: left empty in the scene, held as Unity's editor holds it, a "fake null" object (== null, so the wake gives it no placeholder).
		object none = names.Length > 0 || many ? null : Activator.CreateInstance(item, true);
		if (none != null) typeof(UnityEngine.Object).GetField("destroyed", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(none, true);
		object v = !many ? none ?? items.GetValue(0) : ft.IsArray ? (object)items : Activator.CreateInstance(ft, items);
		if (f != null) f.SetValue(c, v); else p.SetValue(c, v);
	}

	static GameObject Make(Obj o, Transform parent, List<GameObject> built, List<Component> parts)
	{
		GameObject go = new GameObject(o.name);
		if (parent != null) go.transform.SetParent(parent, false);
		else go.SetActive(false);
		if (o.tag != null) go.tag = o.tag;
		if (o.off) go.SetActive(false);
		if (o.refs.Count > 0) refd.Add(new KeyValuePair<GameObject, Obj>(go, o));
		foreach (Type t in o.types) parts.Add(go.AddComponent(t));
		if (o.text != null) go.GetComponent<Text>().text = o.text;
		SetValues(go, o);
		OnClick(go, o);
		built.Add(go);
		foreach (Obj c in o.children) Make(c, go.transform, built, parts);
		// A list entry declared as a child named FIELD+i (with its own children) is used as that entry.
		foreach (var list in o.lists) foreach (Type t in o.types) FillList(go.GetComponent(t), list.Key, list.Value, o.listParts[list.Key], parts);
		return go;
	}

	static void SetValues(GameObject go, Obj o)
	{
		foreach (var v in o.values) foreach (Component c in o.types.Select(t => go.GetComponent(t)).Concat(new Component[]{ go.transform }))
		{
			// "TYPE.field" sets that component's field alone.
			string[] key = v.Key.Split('.');
			if (key.Length > 1 && c.GetType().Name != key[0]) continue;
			FieldInfo f = c.GetType().GetField(key.Last()); PropertyInfo p = c.GetType().GetProperty(key.Last());
			if (f != null) f.SetValue(c, v.Value); else if (p != null) p.SetValue(c, v.Value);
		}
	}

	// A saved call stays with the button (and its copies), whatever listeners the code adds or removes.
	static void OnClick(GameObject go, Obj o)
	{
		if (o.click != null) ((List<UnityEngine.Events.UnityAction>)typeof(UnityEngine.Events.UnityEventBase).GetField("saved", BindingFlags.Instance | BindingFlags.NonPublic)
			.GetValue(go.GetComponent<Button>().onClick)).Add(() => Commands.Execute("tap " + o.click, Console.Out));
	}

	// A GameObject or component field named like a scene object (topBarCanvas -> "TopBar_Canvas") points at that object (or its component).
	static void Wire(Component b, List<GameObject> built)
	{
		if (b is MonoBehaviour)
			for (Type t = b.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					bool isGo = f.FieldType == typeof(GameObject);
					if (!isGo && !typeof(Component).IsAssignableFrom(f.FieldType) || f.GetValue(b) != null) continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
					foreach (GameObject other in built)
						if (Norm(other.name) == Norm(f.Name) && (isGo || other.GetComponent(f.FieldType) != null))
						{
							f.SetValue(b, isGo ? (object)other : other.GetComponent(f.FieldType));
							break;
						}
				}
	}

	static void FillList(Component c, string field, int count, Type[] with, List<Component> parts)
	{
		FieldInfo f = c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		if (f != null)
		{
			GameObject go = c.gameObject;
			Type item = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.GetGenericArguments()[0];
			Array items = Array.CreateInstance(item, count);
			for (int i = 0; i < count; i++)
			{
				// Assets (sprites, clips) are blank placeholder assets, not child objects.
				if (item != typeof(GameObject) && !typeof(Component).IsAssignableFrom(item)) { items.SetValue(Resources.Load(go.name + "/" + field + i, item), i); continue; }
				Transform asset = go.transform.Find(field + i);
				GameObject child = asset != null ? asset.gameObject : new GameObject(field + i);
				child.transform.SetParent(go.transform, false);
				foreach (Type w in with) parts.Add(child.AddComponent(w));
				items.SetValue(item == typeof(GameObject) ? (object)child : child.GetComponent(item) ?? child.AddComponent(item), i);
			}
			f.SetValue(c, f.FieldType.IsArray ? (object)items : Activator.CreateInstance(f.FieldType, items));
		}
	}

	static string Norm(string s) { return s.Replace("_", "").Replace(" ", "").ToLowerInvariant(); }
}
