// Stand-in for Unity's engine (UnityEngine): objects, components and the frame loop, plain but working.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    /// <summary>
    /// Only inactive objects are searched here, no different from Unity's, but AddComponent,
    /// SetActive and Destroy do differ: SetActive sends no OnEnable or OnDisable in this stub,
    /// unlike Unity, which sends them as an object joins or leaves the active hierarchy.
    /// </summary>
    public class Object
    {
        private string _name = "";
        internal bool m_destroyed;

        public virtual string name { get => _name; set => _name = value; }

        // As in Unity, a destroyed object equals null.
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_destroyed;

        public static GameObject Instantiate(GameObject original, Transform parent) => Engine.Clone(original, parent, null);
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
            => Engine.Clone(original, null, (position, rotation));
        public static void Destroy(Object obj, float t = 0f) => Engine.DestroyLater(obj, t);
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
    }

    public struct Scene
    {
        private readonly bool _valid;
        internal Scene(bool valid) => _valid = valid;
        public bool IsValid() => _valid;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new();
        internal bool m_asset;   // an asset (a prefab): kept out of the scene, never woken or updated
        private bool _active = true;

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(transform);
            Engine.s_objects.Add(this);
            foreach (var type in components)
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
        }

        public Transform transform { get; }
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Scene scene => new(!m_destroyed && !transform.root.gameObject.m_asset);

        public void SetActive(bool value)
        {
            _active = value;
            if (value) Engine.Wake(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            Engine.Wake(this);
            return component;
        }

        internal void Attach(Component component)
        {
            component.m_gameObject = this;
            m_components.Add(component);
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.m_components.OfType<T>());
            foreach (var child in go.transform.m_children) Collect(child.gameObject, includeInactive, found);
        }

        /// <summary>
        /// Inactive objects are searched too in this stub, unlike Unity, whose GetComponentInParent
        /// without includeInactive skips components on inactive GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is { } found) return found;
            return default;
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;
        public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();

        // A copy as Unity's Instantiate makes it: public fields carried over, the rest fresh.
        internal Component CopyTo(GameObject target)
        {
            // Only public fields are copied, and by reference, so a public list or array is shared
            // with the original and a private [SerializeField] field starts fresh, unlike Unity,
            // whose Instantiate copies every serialized field by value.
            var copy = (Component)Activator.CreateInstance(GetType(), true);
            foreach (var field in PublicFields())
                if (!field.IsNotSerialized && !typeof(IDictionary).IsAssignableFrom(field.FieldType)) field.SetValue(copy, field.GetValue(this));
            target.Attach(copy);
            return copy;
        }

        // Public instance fields, inherited ones included: what Instantiate carries over and remaps.
        internal FieldInfo[] PublicFields() => GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken, m_started;

        /// <summary>
        /// Here a coroutine pauses while its behaviour is disabled or its object inactive, and a
        /// yielded enumerator waits only one frame, unlike Unity, which runs on through enabled =
        /// false, stops coroutines for good on deactivation and waits for a nested coroutine to
        /// finish.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal float m_resumeAt;
        internal int m_steppedIn;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) => m_seconds = seconds;
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    /// <summary>Stand-in only: the engine's frame loop, as a host part drives it.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> s_objects = new();
        private static readonly List<(Object obj, float at)> s_destroys = new();
        private static readonly List<Coroutine> s_routines = new();
        private static readonly Dictionary<(Type, string), MethodInfo> s_messages = new();

        /// <summary>One frame: Start where due, Update, LateUpdate, coroutines, then the frame's destroys.</summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            var live = Live().ToList();
            foreach (var b in live)
                if (!b.m_started && Runs(b)) { b.m_started = true; Send(b, "Start"); }
            foreach (var b in live) if (Runs(b)) Send(b, "Update");
            foreach (var b in live) if (Runs(b)) Send(b, "LateUpdate");
            // Coroutines resume after LateUpdate in this stub, unlike Unity, which resumes them
            // between Update and LateUpdate.
            foreach (var routine in s_routines.ToList())
                if (routine.m_steppedIn < Time.frameCount && Time.time >= routine.m_resumeAt && Runs(routine.m_owner)) Step(routine);
            DestroyDue(false);
        }

        /// <summary>Frames for the given span of game time.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            for (int i = 0, n = Mathf.CeilToInt(seconds / deltaTime); i < n; i++) Frame(deltaTime);
        }

        /// <summary>Destroys every object in the scene; assets (prefabs) stay, as they do in Unity.</summary>
        public static void Clear()
        {
            foreach (var go in s_objects.Where(o => o.transform.parent == null && !o.m_asset).ToList()) DestroyNow(go);
            DestroyDue(true);
            s_routines.Clear();
        }

        // Destroys asked for while destroying (from OnDestroy) are done in the same pass.
        private static void DestroyDue(bool all)
        {
            while (s_destroys.FindIndex(d => all || d.at <= Time.time) is var i and >= 0)
            {
                var pending = s_destroys[i];
                s_destroys.RemoveAt(i);
                DestroyNow(pending.obj);
            }
        }

        private static IEnumerable<MonoBehaviour> Live()
            => s_objects.Where(o => o.scene.IsValid() && o.activeInHierarchy).SelectMany(o => o.m_components.OfType<MonoBehaviour>());

        private static bool Runs(MonoBehaviour b) => b != null && b.m_awoken && b.enabled && b.gameObject.activeInHierarchy;

        internal static void Wake(GameObject go)
        {
            if (!go.scene.IsValid() || !go.activeInHierarchy) return;
            foreach (var b in go.m_components.OfType<MonoBehaviour>().ToList())
                if (!b.m_awoken && b != null) { b.m_awoken = true; Send(b, "Awake"); }
            foreach (var child in go.transform.m_children.ToList()) Wake(child.gameObject);
        }

        // Unity's messages are found by name, private ones included, the most derived first.
        private static void Send(MonoBehaviour target, string message)
        {
            var key = (target.GetType(), message);
            if (!s_messages.TryGetValue(key, out var method))
            {
                for (var type = target.GetType(); method == null && type != typeof(MonoBehaviour); type = type.BaseType)
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                s_messages[key] = method;
            }
            // An exception from a message is rethrown and ends the frame in this stub, unlike
            // Unity, which logs it and goes on with the other behaviours.
            try
            {
                method?.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { m_owner = owner, m_routine = routine };
            s_routines.Add(coroutine);
            Step(coroutine);
            return coroutine;
        }

        // Runs to the next yield; it goes on in a later frame, once any WaitForSeconds is up.
        private static void Step(Coroutine routine)
        {
            routine.m_steppedIn = Time.frameCount;
            if (!routine.m_routine.MoveNext()) { s_routines.Remove(routine); return; }
            routine.m_resumeAt = routine.m_routine.Current is WaitForSeconds wait ? Time.time + wait.m_seconds : 0f;
        }

        internal static void DestroyLater(Object obj, float delay)
        {
            if (obj != null) s_destroys.Add((obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                var tree = new List<GameObject>();
                Flatten(go, tree);
                foreach (var b in tree.SelectMany(o => o.m_components.OfType<MonoBehaviour>()).ToList())
                    if (b.m_awoken) Send(b, "OnDestroy");
                go.transform.SetParent(null, true);
                foreach (var o in tree)
                {
                    o.m_destroyed = true;
                    foreach (var c in o.m_components) c.m_destroyed = true;
                    s_objects.Remove(o);
                }
                s_routines.RemoveAll(r => r.m_owner.m_destroyed);
            }
            else if (obj is Component component)
            {
                if (component is MonoBehaviour { m_awoken: true } b) Send(b, "OnDestroy");
                component.m_destroyed = true;
                component.gameObject.m_components.Remove(component);
                s_routines.RemoveAll(r => r.m_owner == component);
            }
            else obj.m_destroyed = true;
        }

        private static void Flatten(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var child in go.transform.m_children) Flatten(child.gameObject, into);
        }

        internal static GameObject Clone(GameObject original, Transform parent, (Vector3 position, Quaternion rotation)? place)
        {
            var copies = new Dictionary<Object, Object>();
            var copy = CopyTree(original, copies);
            copy.name = original.name + "(Clone)";
            // References into the copied tree point at the copies, as Unity remaps them.
            foreach (var c in copies.Values.OfType<Component>())
                foreach (var field in c.PublicFields())
                    if (field.GetValue(c) is Object target && copies.TryGetValue(target, out var mapped)) field.SetValue(c, mapped);
            if (parent != null) copy.transform.SetParent(parent, false);
            if (place is { } p) { copy.transform.position = p.position; copy.transform.rotation = p.rotation; }
            Wake(copy);
            return copy;
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> copies)
        {
            var copy = source.transform is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            copies[source] = copy;
            copies[source.transform] = copy.transform;
            source.transform.CopyLocal(copy.transform);
            if (!source.activeSelf) copy.SetActive(false);
            foreach (var c in source.m_components)
                if (c is not Transform) copies[c] = c.CopyTo(copy);
            foreach (var child in source.transform.m_children) CopyTree(child.gameObject, copies).transform.SetParent(copy.transform, false);
            return copy;
        }
    }
}
