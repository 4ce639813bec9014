// Stand-in for the Unity engine: the frame loop (EngineHost), placeholders, cloning, scenes, Time, Application, Resources, PlayerPrefs, Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>
    /// Drives the imitation frame loop. Step advances Time, loads any requested scene and runs
    /// Start once for each running behaviour that has not started. It then runs FixedUpdate, Update
    /// and LateUpdate through per-type cached reflection lookups, resumes coroutines and Invoke
    /// calls between them, and applies delayed Destroy calls last. Tick paces Step to roughly 16 ms
    /// frames, while RunFor, RunUntil and FastForward let a driver move time. Clone builds and
    /// remaps copies before MakeLive registers them, and Wake fills unset serialized fields before
    /// Awake. Reset destroys all objects and clears the lists, prefs, Resources cache and data
    /// folder between runs.
    /// </summary>
    public static class EngineHost
    {
        public static Action<string> SceneBuilder;
        public static Func<Type, bool> SceneOnly;   // set by the start: scripts whose field stays unset outside their scene
        public static string[] SceneNames = new string[0];
        public static bool QuitRequested { get; internal set; }

        internal sealed class InvokeCall { internal MonoBehaviour owner; internal string method; internal float due, rate; internal int frame; }
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<InvokeCall> invokes = new List<InvokeCall>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
        static string pendingScene;
        static AsyncOperation pendingOp;
        internal static float levelLoadTime;
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double skipped, lastFrame;
        static bool inEndOfFrame;

        const int WaitFrame = 0, WaitSeconds = 1, WaitEndOfFrame = 2, WaitFixed = 3, WaitPoll = 4;
        const int Awake = 0, OnEnable = 1, Start = 2, FixedUpdate = 3, Update = 4, LateUpdate = 5, OnDisable = 6, OnDestroy = 7, OnLevelWasLoaded = 8;
        static readonly string[] messageNames = { "Awake", "OnEnable", "Start", "FixedUpdate", "Update", "LateUpdate", "OnDisable", "OnDestroy", "OnLevelWasLoaded" };
        static readonly Dictionary<Type, MethodInfo[]> messageCache = new Dictionary<Type, MethodInfo[]>();
        static readonly Assembly engine = typeof(Object).Assembly;
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static float RealNow { get { return (float)(clock.Elapsed.TotalSeconds + skipped); } }

        public static void Step()
        {
            double now = clock.Elapsed.TotalSeconds + skipped;
            Time.deltaTime = (float)(now - lastFrame) * Time.timeScale;
            lastFrame = now;
            Time.time += Time.deltaTime;
            Time.frameCount++;
            if (pendingScene != null) LoadPendingScene();
            foreach (var b in behaviours.ToArray())
                if (b.running && !b.started)
                {
                    b.started = true;
                    var e = Call(b, Start) as IEnumerator;
                    if (e != null) b.StartCoroutine(e);
                }
            // FixedUpdate runs exactly once per frame here, unlike Unity, which runs it on a fixed
            // timestep zero or more times per frame.
            Each(FixedUpdate);
            Resume(WaitFixed);
            Each(Update);
            Resume(WaitFrame);
            RunInvokes();
            Each(LateUpdate);
            inEndOfFrame = true;
            Resume(WaitEndOfFrame);
            inEndOfFrame = false;
            var due = doomed.FindAll(d => d.Value <= Time.time);
            doomed.RemoveAll(d => d.Value <= Time.time);
            foreach (var d in due) DestroyNow(d.Key);
        }

        public static void RunFor(float seconds)
        {
            var sw = Stopwatch.StartNew();
            while (!QuitRequested && sw.Elapsed.TotalSeconds < seconds) Tick();
        }

        public static bool RunUntil(Func<bool> done, float timeoutSeconds)
        {
            var sw = Stopwatch.StartNew();
            while (!done())
            {
                if (QuitRequested || sw.Elapsed.TotalSeconds >= timeoutSeconds) return false;
                Tick();
            }
            return true;
        }

        public static void Tick()
        {
            double t = clock.Elapsed.TotalMilliseconds;
            Step();
            Thread.Sleep(Math.Max(1, 16 - (int)(clock.Elapsed.TotalMilliseconds - t)));
        }

        public static void FastForward(float seconds) { skipped += seconds; }
        // The start declares a prefab object's scripts: asked for one it does not hold, the object and its copies answer null.
        public static void Declare(GameObject go) { go.declared = true; }

        public static void Reset()
        {
            foreach (var g in objects.ToArray()) DestroyNow(g);
            objects.Clear(); behaviours.Clear(); routines.Clear(); invokes.Clear(); doomed.Clear();
            pendingScene = null; pendingOp = null; QuitRequested = false;
            PlayerPrefs.DeleteAll();
            Resources.cache.Clear();
            EventSystem.current = null;
            clock.Restart();
            skipped = lastFrame = 0;
            Time.time = Time.deltaTime = levelLoadTime = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            Application.loadedLevelName = "";
            Application.loadedLevel = 0;
            if (Directory.Exists(Application.dataDir)) Directory.Delete(Application.dataDir, true);
        }

        // ---- messages ----
        static void Each(int msg)
        {
            foreach (var b in behaviours.ToArray())
                if (b.running && b.started && Messages(b.GetType())[msg] != null) Call(b, msg);
        }

        static MethodInfo[] Messages(Type type)
        {
            MethodInfo[] ms;
            if (messageCache.TryGetValue(type, out ms)) return ms;
            ms = new MethodInfo[messageNames.Length];
            for (int i = 0; i < ms.Length; i++) ms[i] = FindMethod(type, messageNames[i], i == OnLevelWasLoaded ? 1 : 0);
            return messageCache[type] = ms;
        }

        internal static MethodInfo FindMethod(Type type, string name, int argc = 0)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(Declared))
                    if (m.Name == name && m.GetParameters().Length == argc) return m;
            return null;
        }

        static object Call(MonoBehaviour b, int msg, params object[] args)
        {
            var m = Messages(b.GetType())[msg];
            return m == null ? null : Run(m, b, m.GetParameters().Length == 0 ? null : args);
        }

        static object Run(MethodInfo m, object target, object[] args)
        {
            try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e) { LogException(e); return null; }
        }

        static void LogException(Exception e) { Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace); }

        static bool CallByName(MonoBehaviour b, string name)
        {
            var m = FindMethod(b.GetType(), name);
            if (m != null) Run(m, b, null);
            return m != null;
        }

        // ---- life cycle ----
        internal static void Wake(MonoBehaviour b)
        {
            if (b.destroyed || !b.go.activeInHierarchy) return;
            if (!b.awoken) { b.awoken = true; Fill(b); Call(b, Awake); }
            if (!b.destroyed && b.enabledField && !b.running && b.go.activeInHierarchy) { b.running = true; Call(b, OnEnable); }
        }

        internal static void Disable(MonoBehaviour b)
        {
            if (b.running) { b.running = false; Call(b, OnDisable); }
        }

        internal static void ActiveChanged(GameObject g, bool was)
        {
            if (g.live && was != g.activeInHierarchy) Propagate(g, !was);
        }

        static void Propagate(GameObject g, bool on)
        {
            foreach (var c in g.components.ToArray())
            {
                var b = c as MonoBehaviour;
                if (b == null) continue;
                if (on) Wake(b);
                else { Disable(b); StopRoutines(b, r => true); }
            }
            if (on && !g.activeInHierarchy) return;
            foreach (var t in g.transform.children.ToArray())
                if (t.go.selfActive) Propagate(t.go, on);
        }

        internal static void QueueDestroy(Object o, float t)
        {
            if ((object)o != null) doomed.Add(new KeyValuePair<Object, float>(o, Time.time + t));
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            var g = o as GameObject;
            if (g != null)
            {
                DestroyTree(g);
                if (g.transform.parentT != null) g.transform.parentT.children.Remove(g.transform);
            }
            else if (o is Transform) Debug.LogError("Can't destroy Transform component of '" + o.name + "'.");
            else if (o is Component) { Kill((Component)o); ((Component)o).go.components.Remove((Component)o); }
            else o.destroyed = true;
        }

        static void DestroyTree(GameObject g)
        {
            foreach (var t in g.transform.children.ToArray()) DestroyTree(t.go);
            foreach (var c in g.components.ToArray()) Kill(c);
            g.destroyed = true;
            objects.Remove(g);
        }

        static void Kill(Component c)
        {
            var b = c as MonoBehaviour;
            if (b != null && !b.destroyed)
            {
                Disable(b);
                StopRoutines(b, r => true);
                invokes.RemoveAll(i => ReferenceEquals(i.owner, b));
                if (b.awoken) Call(b, OnDestroy);
                behaviours.Remove(b);
            }
            c.destroyed = true;
        }

        // ---- coroutines and Invoke ----
        internal static Coroutine StartRoutine(MonoBehaviour b, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!b.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + b.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = b, root = routine, methodName = methodName };
            c.stack.Push(routine);
            routines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopRoutines(MonoBehaviour b, Predicate<Coroutine> which)
        {
            foreach (var c in routines.ToArray())
                if (ReferenceEquals(c.owner, b) && which(c)) Finish(c);
        }

        static void Finish(Coroutine c) { c.finished = true; routines.Remove(c); }

        static void Advance(Coroutine c)
        {
            while (!c.finished)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { LogException(e); Finish(c); return; }
                if (c.finished) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object y = top.Current;
                c.frame = Time.frameCount;
                c.inEndOfFrame = inEndOfFrame;
                c.wait = WaitFrame;
                if (y is IEnumerator) { c.stack.Push((IEnumerator)y); continue; }
                if (y is WaitForSeconds) { c.wait = WaitSeconds; c.until = Time.time + ((WaitForSeconds)y).seconds; }
                else if (y is WaitForEndOfFrame) c.wait = WaitEndOfFrame;
                else if (y is WaitForFixedUpdate) c.wait = WaitFixed;
                else if (y is Coroutine) { var other = (Coroutine)y; c.wait = WaitPoll; c.done = () => other.finished; }
                else if (y != null)
                {
                    // Any yielded object with a bool isDone property is polled until it turns
                    // true, whereas Unity waits this way only on its own yield types and resumes
                    // after one frame for other objects.
                    var p = y.GetType().GetProperty("isDone");
                    if (p != null && p.PropertyType == typeof(bool)) { c.wait = WaitPoll; c.done = () => (bool)p.GetValue(y); }
                }
                return;
            }
        }

        static void Resume(int kind)
        {
            int f = Time.frameCount;
            foreach (var c in routines.ToArray())
            {
                if (c.finished) continue;
                bool due;
                if (kind == WaitEndOfFrame) due = c.wait == WaitEndOfFrame && (c.frame < f || !c.inEndOfFrame);
                else if (kind == WaitFixed) due = c.wait == WaitFixed && c.frame < f;
                else due = c.frame < f && (c.wait == WaitFrame || (c.wait == WaitSeconds && Time.time >= c.until) || (c.wait == WaitPoll && c.done()));
                if (due) Advance(c);
            }
        }

        internal static void AddInvoke(MonoBehaviour b, string method, float time, float rate)
        {
            invokes.Add(new InvokeCall { owner = b, method = method, due = Time.time + time, rate = rate, frame = Time.frameCount });
        }

        static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (!invokes.Contains(i) || i.frame >= Time.frameCount || Time.time < i.due) continue;
                if (i.rate > 0f) i.due += i.rate;
                else invokes.Remove(i);
                i.frame = Time.frameCount;
                if (!CallByName(i.owner, i.method))
                    Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
            }
        }

        // ---- scenes ----
        internal static AsyncOperation RequestScene(string name)
        {
            pendingScene = name;
            return pendingOp = new AsyncOperation();
        }

        static void LoadPendingScene()
        {
            string name = pendingScene;
            var op = pendingOp;
            pendingScene = null;
            pendingOp = null;
            foreach (var g in objects.ToArray())
                if (!g.destroyed && g.transform.parentT == null && !g.keep) DestroyNow(g);
            var kept = behaviours.ToArray();
            int index = Array.IndexOf(SceneNames, name);
            Application.loadedLevelName = name;
            Application.loadedLevel = index;
            levelLoadTime = Time.time;
            if (SceneBuilder != null) SceneBuilder(name);
            foreach (var b in kept)
                if (!b.destroyed && b.go.activeInHierarchy) Call(b, OnLevelWasLoaded, index);
            op.isDone = true;
        }

        // ---- lookups ----
        internal static Component FindLive(Type type, bool activeOnly)
        {
            foreach (var g in objects)
            {
                if (g.destroyed || (activeOnly && !g.activeInHierarchy)) continue;
                foreach (var c in g.components)
                    if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            }
            return null;
        }

        internal static GameObject FindGameObject(string path)
        {
            bool rooted = path.StartsWith("/");
            var parts = path.TrimStart('/').Split('/');
            foreach (var g in objects)
            {
                if (g.destroyed || g.name != parts[parts.Length - 1] || !g.activeInHierarchy) continue;
                var t = g.transform.parentT;
                int i = parts.Length - 2;
                for (; i >= 0 && t != null && t.name == parts[i]; i--) t = t.parentT;
                if (i < 0 && (!rooted || t == null)) return g;
            }
            return null;
        }

        // ---- placeholders ----
        static bool Serialized(FieldInfo f)
        {
            return (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly;
        }

        static bool Copyable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Copyable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Copyable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t.Assembly == engine || typeof(Object).IsAssignableFrom(t)
                || typeof(UnityEventBase).IsAssignableFrom(t)
                || (!t.IsGenericType && t.Assembly != typeof(object).Assembly && t.IsDefined(typeof(SerializableAttribute), false));
        }

        static void Fill(MonoBehaviour b)
        {
            for (var t = b.GetType(); t.Assembly != engine; t = t.BaseType)
                foreach (var f in t.GetFields(Declared))
                    if (Serialized(f) && f.GetValue(b) == null)
                    {
                        // Unity leaves an unassigned object reference null. Here, before Awake, an
                        // unset GameObject or engine component field gets a new child placeholder
                        // object, and a non-component asset gets a blank one. An unset script
                        // reference gets an existing live instance, or a new placeholder unless
                        // the owner is three levels deep or the type is scene-only.
                        var v = Placeholder(f.FieldType, f.Name, b.go);
                        if (v != null) f.SetValue(b, v);
                    }
        }

        static object Placeholder(Type ft, string name, GameObject owner)
        {
            if (ft == typeof(string)) return "";
            bool list = ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>);
            if (ft.IsArray || list) return !Copyable(ft) ? null : list ? Activator.CreateInstance(ft) : Array.CreateInstance(ft.GetElementType(), 0);
            if (!typeof(Object).IsAssignableFrom(ft) || ft.IsAbstract) return null;
            if (ft == typeof(GameObject)) return NewPlaceholder(name, owner);
            if (!typeof(Component).IsAssignableFrom(ft)) return Blank(ft, name);
            if (ft.Assembly != engine)
            {
                // A scene-only script (EngineHost.SceneOnly) absent from the scene leaves the field unset.
                var live = FindLive(ft, false);
                if (live != null || owner.depth >= 3 || (SceneOnly != null && SceneOnly(ft))) return live;
            }
            return NewPlaceholder(name, owner).GetComponent(ft);
        }

        internal static GameObject NewPlaceholder(string name, GameObject owner)
        {
            var g = new GameObject(name, owner.live) { placeholder = true, depth = owner.depth + 1 };
            g.transform.SetParent(owner.transform, false);
            return g;
        }

        internal static Object Blank(Type type, string name)
        {
            Object o;
            if (type == typeof(Sprite)) o = Sprite.Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
            else if (type == typeof(Texture) || type == typeof(Texture2D)) o = new Texture2D(4, 4);
            else o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? (original as Component)?.go;
            if (src == null) return original.CloneAsset();
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var root = CloneTree(src, null, map);
            root.name = src.name + "(Clone)";
            foreach (var pair in new List<KeyValuePair<Object, Object>>(map))
                if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
            if (position.HasValue) { root.transform.position = position.Value; root.transform.rotation = rotation.Value; }
            MakeLive(root);
            if (root.selfActive) Propagate(root, true);
            return map[original];
        }

        static GameObject CloneTree(GameObject s, Transform parent, Dictionary<Object, Object> map)
        {
            var g = new GameObject(s.name, false)
            {
                selfActive = s.selfActive, placeholder = parent == null ? s.IsPlaceholder : s.placeholder, declared = s.declared,
                depth = s.depth, tag = s.tag, layer = s.layer
            };
            map[s] = g;
            map[s.transform] = g.transform;
            g.transform.CopyFrom(s.transform);
            if (parent != null) { g.transform.parentT = parent; parent.children.Add(g.transform); }
            foreach (var c in s.components)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = g;
                g.components.Add(n);
                map[c] = n;
            }
            foreach (var t in s.transform.children)
                if (!t.go.destroyed) CloneTree(t.go, g.transform, map);
            return g;
        }

        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            var bf = from as Behaviour;
            if (bf != null) ((Behaviour)to).enabledField = bf.enabledField;
            for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(Declared))
                    if (t.Assembly == engine || (Serialized(f) && Copyable(f.FieldType))) f.SetValue(to, Remap(f.GetValue(from), map));
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            Object o = v as Object, m;
            if (o != null) return map.TryGetValue(o, out m) ? m : o;
            if (v is UnityEventBase e)
            {
                var copy = (UnityEventBase)Activator.CreateInstance(v.GetType());
                copy.saved.AddRange(e.saved);
                return copy;
            }
            var a = v as Array;
            if (a != null)
            {
                a = (Array)a.Clone();
                for (int i = 0; i < a.Length; i++) a.SetValue(Remap(a.GetValue(i), map), i);
                return a;
            }
            var l = v as IList;
            if (l == null || !v.GetType().IsGenericType) return v;
            var n = (IList)Activator.CreateInstance(v.GetType());
            foreach (var x in l) n.Add(Remap(x, map));
            return n;
        }

        static void MakeLive(GameObject g)
        {
            g.live = true;
            objects.Add(g);
            foreach (var c in g.components)
                if (c is MonoBehaviour) behaviours.Add((MonoBehaviour)c);
            foreach (var t in g.transform.children) MakeLive(t.go);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup { get { return EngineHost.RealNow; } }
        public static float timeSinceLevelLoad { get { return time - EngineHost.levelLoadTime; } }
    }

    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

    public static class Application
    {
        /// <summary>
        /// Unlike Unity's fixed per-application folder, data goes to a per-process temp folder that
        /// is deleted at exit and by EngineHost.Reset, so nothing persists between runs.
        /// </summary>
        internal static readonly string dataDir = Path.Combine(Path.GetTempPath(), "unity-standin-" + Environment.ProcessId);
        static Application() { AppDomain.CurrentDomain.ProcessExit += (s, e) => { if (Directory.Exists(dataDir)) Directory.Delete(dataDir, true); }; }
        /// <summary>
        /// Always true here; Unity gives false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static string loadedLevelName { get; internal set; } = "";
        public static int loadedLevel { get; internal set; }
        /// <summary>
        /// Always Android here, unlike Unity, which reports the platform actually running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static string persistentDataPath { get { Directory.CreateDirectory(dataDir); return dataDir; } }
        /// <summary>
        /// Only sets QuitRequested, which stops RunFor and RunUntil; Unity closes the player.
        /// </summary>
        public static void Quit() { EngineHost.QuitRequested = true; }
        /// <summary>
        /// Only logs the URL; Unity opens it.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
        public static void ExternalCall(string functionName, params object[] args) { Debug.Log("ExternalCall: " + functionName + "(" + string.Join(", ", args) + ")"); }
        public static void LoadLevel(string name) { EngineHost.RequestScene(name); }
        public static void LoadLevel(int index) { EngineHost.RequestScene(EngineHost.SceneNames[index]); }
        public static AsyncOperation LoadLevelAsync(string name) { return EngineHost.RequestScene(name); }
        public static AsyncOperation LoadLevelAsync(int index) { return EngineHost.RequestScene(EngineHost.SceneNames[index]); }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        public static Object Load(string path) { return Load(path, typeof(GameObject)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type systemTypeInstance)
        {
            var type = systemTypeInstance == typeof(Object) ? typeof(GameObject) : systemTypeInstance;
            Object o;
            // Unlike Unity, which returns null for a path with no asset, any path gives a
            // placeholder GameObject, component or blank asset, cached per type and path so
            // repeated loads return the same object.
            if (cache.TryGetValue(type.FullName + ":" + path, out o)) return o;
            string name = path.Substring(path.LastIndexOf('/') + 1);
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var g = new GameObject(name, false) { placeholder = true };
                o = type == typeof(GameObject) ? g : g.GetComponent(type);
            }
            else o = EngineHost.Blank(type, name);
            return cache[type.FullName + ":" + path] = o;
        }
        /// <summary>
        /// Unloads nothing and is already done, unlike Unity, which frees unreferenced assets over
        /// later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in this dictionary for the process, unlike Unity, which writes
        /// PlayerPrefs to disk and keeps them between runs.
        /// </summary>
        static readonly Dictionary<string, object> store = new Dictionary<string, object>();
        static T Get<T>(string key, T defaultValue) { object v; return store.TryGetValue(key, out v) && v is T ? (T)v : defaultValue; }
        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
        public static void SetInt(string key, int value) { store[key] = value; }
        public static void SetFloat(string key, float value) { store[key] = value; }
        public static void SetString(string key, string value) { store[key] = value; }
        public static bool HasKey(string key) { return store.ContainsKey(key); }
        public static void DeleteKey(string key) { store.Remove(key); }
        public static void DeleteAll() { store.Clear(); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { EngineHost.RequestScene(sceneName); }
        public static void LoadScene(int sceneBuildIndex) { EngineHost.RequestScene(EngineHost.SceneNames[sceneBuildIndex]); }
        public static Scene GetActiveScene() { return new Scene { name = Application.loadedLevelName, buildIndex = Application.loadedLevel }; }
    }
}
