// Stand-in for the Unity engine's object model: Object, GameObject, Component, Transform,
// Behaviour and MonoBehaviour, with the engine's callback order, coroutines and a frame loop
// (World, not the engine's: it advances the scene by a given time in frames of 1/60 s).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum Space { World, Self }

    public class Object {
        internal bool destroyed, kept;
        private static int nextInstanceID;
        private readonly int instanceID = ++nextInstanceID;
        public int GetInstanceID() => instanceID;
        private string objectName = "";
        public virtual string name { get => objectName; set => objectName = value ?? ""; }
        public HideFlags hideFlags;

        public static bool operator ==(Object a, Object b) {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        public static void Destroy(Object o) { if (o != null) World.Destroy(o, false); }
        public static void Destroy(Object o, float delay) { if (o != null) World.DestroyLater(o, delay); }
        public static void DestroyImmediate(Object o) { if (o != null) World.Destroy(o, true); }
        /// <summary>
        /// Only sets the flag that World.Clear checks, on any object; the engine also moves the
        /// object out of the loaded scene and warns when it is not a root GameObject, which this
        /// stub does not.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { ((o as Component)?.gameObject ?? o).kept = true; }
        /// <summary>
        /// Searches only MonoBehaviours, so Transforms, colliders and GameObjects are never found
        /// here, while the engine returns every loaded object of the type; objects inactive in the
        /// hierarchy are left out, as in the engine's default.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            World.Behaviours.OfType<T>().Where(b => (b as Component).gameObject.activeInHierarchy).ToArray();
    }

    public class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;
        public int layer;
        public string tag = "Untagged";
        public Transform transform { get; private set; }
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) { this.name = name; transform = new Transform(); transform.Attach(this); components.Add(transform); World.Objects.Add(this); }
        public GameObject(string name, params Type[] types) : this(name) { foreach (Type t in types) AddComponent(t); }

        public bool activeSelf => active;
        public bool activeInHierarchy => !destroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            bool now = activeInHierarchy;
            if (was != now) World.HierarchyActiveChanged(this, now);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) {
            if (type == typeof(RectTransform) && !(transform is RectTransform)) return ReplaceTransform(new RectTransform());
            // RequireComponent and DisallowMultipleComponent attributes are ignored here; the
            // engine adds required components and refuses a second disallowed one.
            Component c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            components.Add(c);
            c.OnAdded();
            World.Added(c);
            return c;
        }
        private Transform ReplaceTransform(Transform t) {
            Transform old = transform;
            t.Attach(this);
            t.localPosition = old.localPosition; t.localRotation = old.localRotation; t.localScale = old.localScale;
            foreach (Transform child in old.children.ToArray()) child.SetParent(t, false);
            Transform p = old.parent;
            old.SetParent(null, false);
            components[components.IndexOf(old)] = t;
            transform = t;
            if (p != null) t.SetParent(p, false);
            return t;
        }
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) =>
            transform.GetComponentsInChildren<Component>(includeInactive).Where(type.IsInstanceOfType).ToArray();
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();
    }

    public class Component : Object {
        private GameObject owner;
        internal void Attach(GameObject go) { owner = go; }
        internal virtual void OnAdded() { }
        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get => owner != null ? owner.name : base.name; set { if (owner != null) owner.name = value; else base.name = value; } }
        public string tag { get => owner.tag; set => owner.tag = value; }
        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
            var list = new List<T>();
            Collect(transform, includeInactive, list);
            return list.ToArray();
        }
        private static void Collect<T>(Transform t, bool includeInactive, List<T> list) {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            list.AddRange(t.gameObject.GetComponents<T>());
            foreach (Transform child in t.children.ToArray()) Collect(child, includeInactive, list);
        }
        public T GetComponentInParent<T>() {
            for (Transform t = transform; t != null; t = t.parent) {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }
        public T[] GetComponentsInParent<T>() {
            var list = new List<T>();
            for (Transform t = transform; t != null; t = t.parent) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }
    }

    public class Transform : Component, IEnumerable {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentT;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public Transform root => parentT == null ? this : parentT.root;
        public int childCount => children.Count;
        public Transform GetChild(int i) => children[i];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        /// <summary>
        /// The engine sends OnTransformParentChanged and refuses to make a transform a child of its
        /// own descendant; this stub does neither.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays) {
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            bool was = gameObject.activeInHierarchy;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays) {
                position = pos; rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            bool now = gameObject.activeInHierarchy;
            if (was != now) World.HierarchyActiveChanged(gameObject, now);
        }
        private static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public Transform Find(string n) {
            string[] parts = n.Split('/');
            Transform t = this;
            foreach (string part in parts) {
                t = t.children.FirstOrDefault(c => !c.destroyed && c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }

        /// <summary>
        /// Multiplies local scales axis by axis and ignores parent rotations, which the engine's
        /// value takes into account.
        /// </summary>
        public Vector3 lossyScale {
            get {
                Vector3 s = localScale;
                for (Transform p = parentT; p != null; p = p.parentT) s = Vector3.Scale(s, p.localScale);
                return s;
            }
        }
        public Quaternion rotation {
            get => parentT == null ? localRotation : parentT.rotation * localRotation;
            set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        public Vector3 position {
            get => parentT == null ? localPosition : parentT.TransformPoint(localPosition);
            set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p) {
            Vector3 local = Quaternion.Inverse(rotation) * (p - position);
            Vector3 s = lossyScale;
            return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
        }
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) {
            Quaternion q = Quaternion.Euler(x, y, z);
            if (relativeTo == Space.Self) localRotation = localRotation * q; else rotation = q * rotation;
        }
    }

    public class Behaviour : Component {
        private bool isEnabled = true;
        public bool enabled {
            get => isEnabled;
            set {
                if (isEnabled == value) return;
                isEnabled = value;
                if (this is MonoBehaviour mb && gameObject.activeInHierarchy) World.EnabledChanged(mb, value);
            }
        }
        public bool isActiveAndEnabled => isEnabled && gameObject != null && gameObject.activeInHierarchy && !destroyed;
    }

    public class YieldInstruction { }
    public class WaitForSeconds : YieldInstruction {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    /// <summary>
    /// Step resumes any yielded value other than WaitForSeconds, an IEnumerator or a Coroutine on
    /// the next frame's coroutine pass after Update, so these two resume there rather than after
    /// the next fixed step or at the end of the current frame as in the engine.
    /// </summary>
    public class WaitForFixedUpdate : YieldInstruction { }
    public class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal float waitUntil;
        internal Coroutine waitFor;
        internal bool done;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
    }

    public class MonoBehaviour : Behaviour {
        internal bool started, awoken;
        internal readonly List<Coroutine> routines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) {
            var c = new Coroutine(this, routine);
            routines.Add(c);
            World.Step(c);
            return c;
        }
        public void StopCoroutine(Coroutine c) { if (c != null) { c.done = true; routines.Remove(c); } }
        public void StopAllCoroutines() { foreach (var c in routines) c.done = true; routines.Clear(); }
        public void Invoke(string method, float delay) => World.InvokeLater(this, method, delay);
    }

    public static class Debug {
        /// <summary>
        /// Writes to standard output with a prefix, where the engine writes the bare message to its
        /// console and log file.
        /// </summary>
        public static void Log(object message) => Console.WriteLine("[Unity] " + message);
        public static void LogWarning(object message) => Console.WriteLine("[Unity Warning] " + message);
        public static void LogError(object message) => Console.WriteLine("[Unity Error] " + message);
    }

    /// <summary>Not the engine's: drives the scene. Advance(seconds) runs frames of 1/60 s.</summary>
    public static class World {
        public const float FrameTime = 1f / 60f;
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        private static readonly List<Object> PendingDestroy = new List<Object>();
        private static readonly List<(float at, Action act)> Timers = new List<(float, Action)>();
        private static readonly Dictionary<(Type, string), MethodInfo> Callbacks = new Dictionary<(Type, string), MethodInfo>();
        private static float fixedAccumulator;

        /// <summary>Raised after each frame; the host clears its one-frame inputs here.</summary>
        public static event Action FrameEnded;

        /// <summary>Runs whole frames until the given time has passed (at least one frame).</summary>
        public static void Advance(float seconds) {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
            for (int i = 0; i < frames; i++) Frame();
        }

        public static void Frame() {
            Time.BeginFrame(FrameTime);
            foreach (var mb in Live()) if (!mb.started) { mb.started = true; Call(mb, "Start"); }
            fixedAccumulator += FrameTime;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f) {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixed = true;
                foreach (var mb in Live()) if (mb.started) Call(mb, "FixedUpdate");
                Time.inFixed = false;
            }
            foreach (var mb in Live()) if (mb.started) Call(mb, "Update");
            foreach (var mb in Live()) foreach (var c in mb.routines.ToArray()) if (!c.done) Step(c);
            foreach (var t in Timers.Where(t => t.at <= Time.time).ToList()) { Timers.Remove(t); t.act(); }
            foreach (var mb in Live()) if (mb.started) Call(mb, "LateUpdate");
            FlushDestroyed();
            FrameEnded?.Invoke();
        }

        private static List<MonoBehaviour> Live() => Behaviours.Where(mb => !mb.destroyed && mb.isActiveAndEnabled).ToList();

        internal static void Step(Coroutine c) {
            if (c.done || c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; return; }
            if (c.waitFor != null && !c.waitFor.done) return;
            if (Time.time < c.waitUntil) return;
            c.waitFor = null;
            while (c.stack.Count > 0) {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); } catch (Exception e) { Debug.LogError(e); more = false; c.stack.Clear(); }
                if (!more) { c.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                if (y is WaitForSeconds w) c.waitUntil = Time.time + w.seconds;
                else if (y is Coroutine other) c.waitFor = other;
                return;
            }
            c.done = true;
            c.owner.routines.Remove(c);
        }

        internal static void Added(Component c) {
            if (c is MonoBehaviour mb) {
                Behaviours.Add(mb);
                if (c.gameObject.activeInHierarchy) { mb.awoken = true; Call(mb, "Awake"); if (mb.enabled && !mb.destroyed) Call(mb, "OnEnable"); }
            }
        }

        internal static void HierarchyActiveChanged(GameObject go, bool now) {
            foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(true)) {
                if (!mb.gameObject.activeInHierarchy && now) continue;
                if (now && !mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
                if (mb.enabled) Call(mb, now ? "OnEnable" : "OnDisable");
                if (!now) { foreach (var c in mb.routines) c.done = true; mb.routines.Clear(); }
            }
        }

        internal static void EnabledChanged(MonoBehaviour mb, bool now) => Call(mb, now ? "OnEnable" : "OnDisable");

        internal static void Destroy(Object o, bool now) {
            if (o.destroyed) return;
            if (!now) { if (!PendingDestroy.Contains(o)) PendingDestroy.Add(o); return; }
            if (o is GameObject go) {
                foreach (Transform child in go.transform.children.ToArray()) Destroy(child.gameObject, true);
                foreach (Component c in go.components.ToArray()) DestroyComponent(c);
                go.transform.parent?.children.Remove(go.transform);
                go.destroyed = true;
                Objects.Remove(go);
            } else if (o is Transform t) {
                Destroy(t.gameObject, true);
            } else if (o is Component comp) {
                DestroyComponent(comp);
                comp.gameObject.components.Remove(comp);
            } else {
                o.destroyed = true;
            }
        }

        private static void DestroyComponent(Component c) {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb) {
                if (mb.isActiveAndEnabled) Call(mb, "OnDisable");
                if (mb.awoken) Call(mb, "OnDestroy");
                foreach (var r in mb.routines) r.done = true;
                mb.routines.Clear();
                Behaviours.Remove(mb);
            }
            c.destroyed = true;
        }

        internal static void DestroyLater(Object o, float delay) => Timers.Add((Time.time + delay, () => Destroy(o, false)));

        internal static void InvokeLater(MonoBehaviour mb, string method, float delay) =>
            Timers.Add((Time.time + delay, () => { if (!mb.destroyed) Call(mb, method); }));

        private static void FlushDestroyed() {
            var list = PendingDestroy.ToList();
            PendingDestroy.Clear();
            foreach (Object o in list) Destroy(o, true);
        }

        private static void Call(MonoBehaviour mb, string method) {
            Type type = mb.GetType();
            if (!Callbacks.TryGetValue((type, method), out MethodInfo m)) {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                Callbacks[(type, method)] = m;
            }
            if (m == null) return;
            try {
                object result = m.Invoke(mb, null);
                // Any callback that returns an IEnumerator is started as a coroutine here; the
                // engine allows this for Start but reports an error for Update, LateUpdate or
                // FixedUpdate written as coroutines.
                if (result is IEnumerator routine) mb.StartCoroutine(routine);
            } catch (TargetInvocationException e) {
                Debug.LogError(mb.GetType().Name + "." + method + ": " + e.InnerException);
            }
        }

        /// <summary>Destroys every object in the scene but those kept by DontDestroyOnLoad.</summary>
        public static void Clear() {
            foreach (var go in Objects.ToArray()) if (!go.destroyed && !go.kept && go.transform.parent == null) Destroy(go, true);
            Timers.Clear();
            PendingDestroy.Clear();
        }
    }
}
