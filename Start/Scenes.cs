// The start's scene table: for each scene of Values.scenes, the objects its code finds (by name or type) and the
// game components they carry. Inspector references are left to the engine's placeholders.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	public class Obj
	{
		public string name; public Type[] types; public Obj[] children = new Obj[0];
		public Dictionary<string, int> lists = new Dictionary<string, int>();
		// An inspector list or array of this object's components holds that many placeholder entries.
		public Obj List(string field, int count) { lists[field] = count; return this; }
	}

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
	static Dictionary<string, Obj[]> table;
	public static Dictionary<string, Obj[]> Table { get { return table ?? (table = Merge(Home, Store, Cards, Quests, Pvp)); } }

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
		foreach (var list in o.lists) foreach (Type t in o.types) FillList(go.GetComponent(t), list.Key, list.Value);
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

	static void FillList(Component c, string field, int count)
	{
		FieldInfo f = c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		if (f != null)
		{
			GameObject go = c.gameObject;
			Type item = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.GetGenericArguments()[0];
			Array items = Array.CreateInstance(item, count);
			for (int i = 0; i < count; i++)
			{
				GameObject child = new GameObject(field + i);
				child.transform.SetParent(go.transform, false);
				items.SetValue(item == typeof(GameObject) ? (object)child : child.AddComponent(item), i);
			}
			f.SetValue(c, f.FieldType.IsArray ? (object)items : Activator.CreateInstance(f.FieldType, items));
		}
	}

	static string Norm(string s) { return s.Replace("_", "").Replace(" ", "").ToLowerInvariant(); }
}
