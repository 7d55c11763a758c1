// Plain stand-in for the Unity engine, written for this plug-in's calls: objects, game objects,
// components and their life cycle (Awake, Start, LateUpdate, Destroy), as Unity documents them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string _name = string.Empty;
        internal bool destroyed;

        public virtual string name { get => _name; set => _name = value; }
        public HideFlags hideFlags { get; set; }

        /// <summary>As in Unity, a destroyed object compares equal to null and tests false.</summary>
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => (other == null || other is Object) && this == (Object)other;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        public static Object Instantiate(Object original, Transform parent) =>
            Cloner.Instantiate(original, parent, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Cloner.Instantiate(original, null, position, rotation);

        /// <summary>Destroys the object once the delay has passed, at the end of that frame.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj) Engine.pending.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        /// <summary>This stand-in loads no other scene, so every object already lives on.</summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>Every live component or scriptable object of the type.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var go in Engine.objects.ToArray())
                if (go.activeInHierarchy)
                    foreach (var c in go.components)
                        if (type.IsInstanceOfType(c)) found.Add(c);
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public int layer { get; set; }
        public Transform transform { get; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)Attach(typeof(Transform));
            Engine.objects.Add(this);
        }

        /// <summary>Turning an object on runs Awake of the components it wakes in its hierarchy.</summary>
        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            active = value;
            // Neither OnEnable nor OnDisable is sent when activity changes, here or in
            // AddComponent, unlike Unity, which sends OnEnable after Awake and OnDisable on
            // deactivation.
            if (!was && activeInHierarchy) Engine.AwakeTree(this);
        }

        /// <summary>Awake runs at once when the object is active in the hierarchy.</summary>
        public Component AddComponent(Type componentType)
        {
            var c = Attach(componentType);
            if (activeInHierarchy) Engine.Awake(c);
            return c;
        }

        internal Component Attach(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var found = new List<Component>();
            Collect(transform, type, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect(Transform t, Type type, bool includeInactive, List<Component> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            foreach (var c in t.gameObject.components)
                if (type.IsInstanceOfType(c)) found.Add(c);
            foreach (var child in t.children) Collect(child, type, includeInactive, found);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public Component[] GetComponentsInChildren(Type t, bool includeInactive) =>
            gameObject.GetComponentsInChildren(t, includeInactive);

        /// <summary>The first component of the type on this object or one of its ancestors.</summary>
        public Component GetComponentInParent(Type t)
        {
            // Every ancestor is searched whether it is active or not, unlike Unity, whose
            // GetComponentInParent(Type) skips components on inactive game objects.
            for (var tr = transform; tr != null; tr = tr.parent)
            {
                var c = tr.gameObject.GetComponent(t);
                if (c != null) return c;
            }
            return null;
        }
    }

    public class Behaviour : Component
    {
    }

    /// <summary>Its messages (Awake, Start, LateUpdate) are private methods found by name.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// No Awake or OnEnable runs on the new instance in this stub, unlike Unity, which sends
        /// both when it creates a scriptable object.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) =>
            (ScriptableObject)Activator.CreateInstance(type, true);
    }

    /// <summary>
    /// The engine's frame loop: Awake on activation, Start once before the first LateUpdate, then
    /// LateUpdate every frame, and the destruction that Destroy scheduled.
    /// </summary>
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<KeyValuePair<Object, float>> pending = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> messages =
            new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        internal static void AwakeTree(GameObject go)
        {
            foreach (var c in go.components.ToArray()) Awake(c);
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) AwakeTree(child.gameObject);
        }

        internal static void Awake(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb == null || mb.awoken) return;
            mb.awoken = true;
            Send(mb, "Awake");
        }

        /// <summary>
        /// Only Start and LateUpdate are sent here; Unity also sends Update, FixedUpdate and its
        /// other per-frame messages, which this stub never calls.
        /// </summary>
        internal static void Frame()
        {
            var live = new List<MonoBehaviour>();
            foreach (var go in objects.ToArray())
                if (go.activeInHierarchy)
                    foreach (var c in go.components)
                        if (c is MonoBehaviour mb && mb.awoken) live.Add(mb);
            foreach (var mb in live)
                if (!mb.started && mb) { mb.started = true; Send(mb, "Start"); }
            foreach (var mb in live)
                if (mb) Send(mb, "LateUpdate");
            foreach (var p in pending.ToArray())
                if (p.Value <= Time.time) { pending.Remove(p); DestroyNow(p.Key); }
        }

        /// <summary>
        /// No OnDestroy message is sent to the destroyed behaviours, unlike Unity, which sends it
        /// to those that had been active.
        /// </summary>
        private static void DestroyNow(Object o)
        {
            if (!o) return;
            if (o is GameObject go)
            {
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.components) c.destroyed = true;
                go.transform.parent?.children.Remove(go.transform);
                objects.Remove(go);
            }
            else if (o is Component c) c.gameObject.components.Remove(c);
            o.destroyed = true;
        }

        /// <summary>An exception in a message is logged, and the other objects go on.</summary>
        private static void Send(MonoBehaviour mb, string message)
        {
            var key = new KeyValuePair<Type, string>(mb.GetType(), message);
            if (!messages.TryGetValue(key, out var m))
            {
                for (var t = mb.GetType(); m == null && t != null; t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                        | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = m;
            }
            if (m == null) return;
            try { m.Invoke(mb, null); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        }
    }
}
