// The start's typed commands (scene, tap, press, touch, wait, show, quit): what a player's taps would do, also used by the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Commands
{
	const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

	// Runs one command line and writes its output; false when the command was quit.
	public static bool Execute(string line, TextWriter output)
	{
		List<string> words = Split(line);
		if (words.Count == 0) return true;
		try
		{
			if (words.Count < 2 && (words[0] == "scene" || words[0] == "wait" || words[0] == "tap" || words[0] == "press")) throw new ArgumentException(words[0] + " needs an argument");
			switch (words[0])
			{
				case "quit": return false;
				case "scene": LoadScene(words[1]); break;
				case "wait": EngineHost.RunFor(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
				case "show": foreach (string s in Show()) output.WriteLine(s); break;
				case "press": Press(words[1]); break;
				case "touch": Touch(words.Count > 1 ? words[1] : null); break;
				case "tap":
					int dot = words[1].LastIndexOf('.');
					if (dot < 0) throw new ArgumentException("usage: tap TYPE.METHOD [ARG...]");
					object result = Tap(words[1].Substring(0, dot), words[1].Substring(dot + 1), words.Skip(2).ToArray());
					if (result != null) output.WriteLine(result);
					break;
				default: throw new ArgumentException("unknown command '" + words[0] + "' (scene, tap, press, touch, wait, show, quit)");
			}
		}
		catch (Exception e)
		{
			if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
			output.WriteLine("error: " + e.Message);
		}
		return true;
	}

	public static void LoadScene(string name)
	{
		if (Array.IndexOf(Values.scenes, name) < 0) throw new ArgumentException("unknown scene '" + name + "'");
		if (!Scenes.Table.ContainsKey(name)) throw new ArgumentException("scene '" + name + "' is not in the start's scene table yet");
		int frame = Time.frameCount;
		SceneManager.LoadScene(name);
		EngineHost.RunUntil(() => Time.frameCount > frame && Application.loadedLevelName == name, 10f);
	}

	// Calls TYPE.METHOD on the first active component of TYPE (static methods need none), as a wired button would;
	// TYPE#N picks the Nth (from 1) active one in the order show lists them.
	public static object Tap(string typeName, string method, params string[] args)
	{
		int hash = typeName.IndexOf('#'), nth = hash < 0 ? 0 : int.Parse(typeName.Substring(hash + 1));
		if (hash >= 0) typeName = typeName.Substring(0, hash);
		Type type = GameType(typeName);
		MethodInfo[] named = type.GetMethods(All).Where(m => m.Name == method).OrderBy(m => m.IsPublic ? 0 : 1).ToArray();
		if (named.Length == 0) throw new ArgumentException("no method " + typeName + "." + method);
		foreach (MethodInfo m in named)
		{
			ParameterInfo[] ps = m.GetParameters();
			if (args.Length > ps.Length || args.Length < ps.Count(p => !p.IsOptional)) continue;
			object[] values = new object[ps.Length];
			bool ok = true;
			for (int i = 0; i < ps.Length && ok; i++)
			{
				if (i < args.Length) ok = Convert(args[i], ps[i].ParameterType, out values[i]);
				else values[i] = ps[i].DefaultValue;
			}
			if (!ok) continue;
			object target = null;
			if (!m.IsStatic)
			{
				target = nth > 0 ? Roots().SelectMany(r => r.GetComponentsInChildren<Component>()).Where(type.IsInstanceOfType).ElementAtOrDefault(nth - 1)
					: UnityEngine.Object.FindObjectOfType(type);
				if (target == null) throw new ArgumentException("no active " + typeName + (nth > 0 ? " #" + nth : ""));
			}
			return m.Invoke(target, values);
		}
		throw new ArgumentException("no " + typeName + "." + method + " takes (" + string.Join(", ", args) + ")");
	}

	// Clicks the Button on the active object of that name (or path), as the player's tap on it would.
	public static void Press(string name)
	{
		GameObject go = GameObject.Find(name);
		Button button = go == null ? null : go.GetComponent<Button>();
		if (button == null) throw new ArgumentException("no active button '" + name + "'");
		if (!button.interactable || !button.enabled) throw new ArgumentException("button '" + name + "' is not interactable");
		button.onClick.Invoke();
	}

	// A touch on the live object NAME (none: on empty space) for one frame, as the game's touch handlers read it; a disabled collider is not hit.
	// As the engine does, a hit collider's (3D or 2D) scripts get OnMouseDown as the touch lands and OnMouseUp as it lifts.
	// The hit lands in the touch's own frame, and as every frame of the start it comes a frame's time after the one before,
	// so its deltaTime (which a card's health bar steps by) is a frame's.
	public static void Touch(string name)
	{
		object hit = new RaycastHit();
		GameObject go = null;
		if (name != null)
		{
			go = GameObject.Find(name);
			if (go == null) throw new ArgumentException("no active object '" + name + "'");
			Collider c = Own<Collider>(go).FirstOrDefault();
			Collider2D c2 = Own<Collider2D>(go).FirstOrDefault();
			if (c != null && c.enabled) typeof(RaycastHit).GetProperty("collider").SetValue(hit, c);
			if (!(c != null && c.enabled || c2 != null && c2.enabled)) go = null;
		}
		Mouse(go, "OnMouseDown");
		Util.tapHit = (RaycastHit)hit;
		Util.tapPressed = true;
		EngineHost.Tick();
		Util.tapPressed = false;
		Util.tapHit = new RaycastHit();
		Mouse(go, "OnMouseUp");
	}

	static void Mouse(GameObject go, string message)
	{
		if (go != null) foreach (MonoBehaviour b in Own<MonoBehaviour>(go))
			b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
	}

	// The object's own components of that type (GetComponent would give a prefab's placeholder object one).
	static IEnumerable<T> Own<T>(GameObject go) where T : Component { return go.GetComponentsInChildren<T>(true).Where(x => x.gameObject == go); }

	static Type GameType(string name)
	{
		Assembly game = typeof(Values).Assembly;
		// Engine types too (InputField.set_text types into the field).
		Type t = game.GetType(name) ?? game.GetTypes().Concat(typeof(GameObject).Assembly.GetTypes()).FirstOrDefault(x => x.Name == name);
		if (t == null) throw new ArgumentException("unknown type '" + name + "'");
		return t;
	}

	static bool Convert(string arg, Type type, out object value)
	{
		value = null;
		if (arg == "null") return !type.IsValueType;
		if (type == typeof(string)) { value = arg; return true; }
		if (type == typeof(bool)) { bool b; bool ok = bool.TryParse(arg, out b); value = b; return ok; }
		if (type.IsEnum)
		{
			try { value = Enum.Parse(type, arg, true); return true; } catch (ArgumentException) { return false; }
		}
		if (type.IsPrimitive)
		{
			double d;
			if (!double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return false;
			value = System.Convert.ChangeType(d, type, CultureInfo.InvariantCulture);
			return true;
		}
		GameObject go = GameObject.Find(arg);
		if (go == null) return false;
		if (type == typeof(GameObject) || type == typeof(UnityEngine.Object)) { value = go; return true; }
		// A collision message (OnCollisionEnter2D) names the object hit; there is no physics to send it.
		if (type == typeof(Collision2D)) { value = new Collision2D(); type.GetProperty("collider").SetValue(value, go.GetComponent<Collider2D>()); return true; }
		if (!typeof(Component).IsAssignableFrom(type)) return false;
		value = go.GetComponent(type);
		return value != null;
	}

	// The active scene and every active, non-empty Text, TextMesh and InputField as "objectName: text".
	public static List<string> Show()
	{
		var lines = new List<string> { "scene: " + SceneManager.GetActiveScene().name };
		foreach (GameObject root in Roots())
			foreach (Component c in root.GetComponentsInChildren<Component>())
			{
				string s = c is Text && ((Text)c).enabled ? ((Text)c).text : c is TextMesh ? ((TextMesh)c).text : c is InputField ? ((InputField)c).text : null;
				if (!string.IsNullOrEmpty(s)) lines.Add(c.name + ": " + s.Replace("\n", " "));
			}
		return lines;
	}

	static GameObject[] Roots()
	{
		// The engine keeps its live objects in creation order; Unity offers no public list of them.
		var objects = (IList)typeof(EngineHost).GetField("objects", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		return objects.Cast<GameObject>().Where(g => g.transform.parent == null).ToArray();
	}

	// Words split on spaces; "quoted text" stays one word.
	public static List<string> Split(string line)
	{
		return Regex.Matches(line ?? "", "\"([^\"]*)\"|(\\S+)").Cast<Match>()
			.Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
	}
}
