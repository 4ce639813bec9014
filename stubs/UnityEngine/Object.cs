// Stand-in for the Unity engine: the object model (Object, GameObject, Component, Transform, RectTransform).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public class MissingReferenceException : Exception { public MissingReferenceException(string message) : base(message) { } }

    public class Object
    {
        string _name = "";
        internal bool destroyed;
        public virtual string name { get { return _name; } set { _name = value; } }

        internal static bool IsNull(Object o) { return (object)o == null || o.destroyed; }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public static bool operator ==(Object a, Object b) { bool na = IsNull(a), nb = IsNull(b); return na || nb ? na && nb : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object ? this == (Object)o : o == null && destroyed; }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj, float t = 0f) { EngineHost.QueueDestroy(obj, t); }
        public static void DestroyObject(Object obj, float t = 0f) { EngineHost.QueueDestroy(obj, t); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keep = true;
        }
        public static Object FindObjectOfType(Type type) { return EngineHost.FindLive(type, true); }
        public static Object Instantiate(Object original) { return EngineHost.Clone(original, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return EngineHost.Clone(original, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)EngineHost.Clone(original, null, null); }
        internal Object CloneAsset() { var c = (Object)MemberwiseClone(); c.name = name + "(Clone)"; return c; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool selfActive = true, live, keep, placeholder, declared;
        internal int depth;
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool live)
        {
            this.name = name;
            // Every object starts with a RectTransform in this stub, unlike Unity, which gives a
            // plain Transform to objects that are not part of the UI.
            components.Add(new RectTransform { go = this });
            this.live = live;
            if (live) EngineHost.objects.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return selfActive; } }
        public bool activeInHierarchy { get { var p = transform.parentT; return selfActive && (p == null || p.go.activeInHierarchy); } }
        internal bool IsPlaceholder { get { var p = transform.parentT; return placeholder || (p != null && p.go.IsPlaceholder); } }

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            bool was = activeInHierarchy;
            selfActive = value;
            EngineHost.ActiveChanged(this, was);
        }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return transform;
            var c = (Component)Activator.CreateInstance(Concrete(type), true);
            c.go = this;
            components.Add(c);
            var mb = c as MonoBehaviour;
            if (live && mb != null)
            {
                EngineHost.behaviours.Add(mb);
                EngineHost.Wake(mb);
            }
            return c;
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        // A declared prefab object (EngineHost.Declare) has no game script but those it holds.
        internal bool CanAdd(Type t) { return IsPlaceholder && !(declared && Concrete(t).Assembly != typeof(Object).Assembly) && typeof(Component).IsAssignableFrom(Concrete(t)) && !Concrete(t).IsAbstract; }
        static Type Concrete(Type t) { return t == typeof(Renderer) ? typeof(SpriteRenderer) : t == typeof(UI.Graphic) ? typeof(UI.Image) : t; }
        Component Own(Type t)
        {
            foreach (var c in components) if (t.IsInstanceOfType(c)) return c;
            return null;
        }
        /// <summary>
        /// On a placeholder object, this stub adds a missing component and returns it, unlike
        /// Unity, where GetComponent never adds a component and gives null when none is found.
        /// </summary>
        public Component GetComponent(Type type) { return Own(type) ?? (CanAdd(type) ? AddComponent(type) : null); }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        Component InChildren(Type t, bool inactive)
        {
            if (!inactive && !activeInHierarchy) return null;
            var c = Own(t);
            if (c != null) return c;
            foreach (var ch in transform.children)
                if ((c = ch.go.InChildren(t, inactive)) != null) return c;
            return null;
        }
        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            return InChildren(type, includeInactive) ?? (CanAdd(type) ? AddComponent(type) : null);
        }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

        public Component GetComponentInParent(Type type)
        {
            for (var t = transform; t != null; t = t.parentT)
            {
                var c = t.go.activeInHierarchy ? t.go.Own(type) : null;
                if (c != null) return c;
            }
            return CanAdd(type) ? AddComponent(type) : null;
        }
        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

        void Collect<T>(List<T> list, bool inactive)
        {
            if (!inactive && !activeInHierarchy) return;
            foreach (var c in components) if (c is T) list.Add((T)(object)c);
            foreach (var ch in transform.children) ch.go.Collect(list, inactive);
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }

        public static GameObject Find(string name) { return EngineHost.FindGameObject(name); }
        /// <summary>
        /// Only an empty object named after the primitive is made here, unlike Unity, which also
        /// adds a mesh, a renderer and a collider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type) { return new GameObject(type.ToString()); }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }
        public override string name { get { return go != null ? go.name : base.name; } set { if (go != null) go.name = value; else base.name = value; } }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return go.GetComponentInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get { return parentT; } set { SetParent(value); } }
        public Transform root { get { return parentT == null ? this : parentT.root; } }
        public int childCount { get { return children.Count; } }
        /// <summary>
        /// On a placeholder object, an index past the end creates new child placeholders until the
        /// index exists, unlike Unity, which throws for an index out of range.
        /// </summary>
        public Transform GetChild(int index)
        {
            while (index >= children.Count && go.IsPlaceholder) EngineHost.NewPlaceholder("Child" + children.Count, go);
            return children[index];
        }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public Vector3 position
        {
            // World position here is the parent's position plus localPosition, so parent rotation
            // and scale are ignored, unlike Unity; TransformPoint below ignores them in the same
            // way.
            get { return parentT == null ? localPosition : parentT.position + localPosition; }
            set { localPosition = parentT == null ? value : value - parentT.position; }
        }
        public Quaternion rotation
        {
            get { return parentT == null ? localRotation : parentT.rotation * localRotation; }
            set { localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        public Vector3 TransformPoint(Vector3 position) { return this.position + position; }
        public void Rotate(Vector3 eulerAngles) { localRotation = localRotation * Quaternion.Euler(eulerAngles); }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentT) return;
            Vector3 wp = position;
            Quaternion wr = rotation;
            bool was = go.activeInHierarchy;
            if (parentT != null) parentT.children.Remove(this);
            parentT = p;
            if (p != null) p.children.Add(this);
            if (worldPositionStays) { position = wp; rotation = wr; }
            EngineHost.ActiveChanged(go, was);
        }

        public Transform Find(string name)
        {
            var r = FindPath(name.Split('/'), 0);
            // When a placeholder object has no match, each missing step of the path is created, so
            // the lookup never returns null, unlike Unity, which returns null when nothing
            // matches.
            if (r != null || !go.IsPlaceholder) return r;
            r = this;
            foreach (var part in name.Split('/')) r = r.FindPath(new[] { part }, 0) ?? EngineHost.NewPlaceholder(part, r.go).transform;
            return r;
        }
        public Transform FindChild(string name) { return Find(name); }
        Transform FindPath(string[] parts, int i)
        {
            foreach (var c in children)
            {
                if (c.name != parts[i]) continue;
                var r = i == parts.Length - 1 ? c : c.FindPath(parts, i + 1);
                if (r != null) return r;
            }
            return null;
        }

        public int GetSiblingIndex() { return parentT == null ? 0 : parentT.children.IndexOf(this); }
        public void SetSiblingIndex(int index)
        {
            if (parentT == null) return;
            var list = parentT.children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        internal virtual void CopyFrom(Transform t) { localPosition = t.localPosition; localRotation = t.localRotation; localScale = t.localScale; }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set { Vector2 d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set { Vector2 d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }
        public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }

        internal override void CopyFrom(Transform t)
        {
            base.CopyFrom(t);
            var r = (RectTransform)t;
            sizeDelta = r.sizeDelta;
            pivot = r.pivot;
        }
    }
}
