// Stand-in for Unity's UnityEngine core (not Unity itself): objects, GameObjects, components, the
// MonoBehaviour lifecycle and the frame loop that Unity's player would run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static int nextId;
        internal static Dictionary<int, Object> live = new Dictionary<int, Object>();
        int id;
        string objectName;
        internal bool destroyed;

        public Object() { Register(); }

        void Register()
        {
            // IDs count up from 1 in creation order. In Unity, objects created at run time get
            // negative IDs.
            id = ++nextId;
            live[id] = this;
        }

        public string name
        {
            get => this is Component c ? c.gameObject.name : objectName;
            set { if (this is Component c) c.gameObject.name = value; else objectName = value; }
        }

        public int GetInstanceID() => id;

        /// <summary>
        /// Unity prints the type's full name, so a GameObject shows as "(UnityEngine.GameObject)".
        /// This stub prints only the short type name.
        /// </summary>
        public override string ToString() => $"{name} ({GetType().Name})";

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a ? a : null, b ? b : null);
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>Clones the GameObject tree, remapping references that point into it, as Unity does.</summary>
        public static T Instantiate<T>(T original, Transform parent = null) where T : Object
        {
            var source = original is Component oc ? oc.gameObject : original as GameObject;
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component, Component)>();
            var copy = CloneTree(source, map, pairs);
            copy.name = source.name + "(Clone)";
            foreach (var (from, to) in pairs)
            {
                bool stub = IsStandIn(from);
                for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Scripts get only their public fields copied. Unity also copies private
                        // fields marked [SerializeField] and leaves out public fields marked
                        // [NonSerialized].
                        if (stub || f.IsPublic)
                        {
                            f.SetValue(to, Remap(f.GetValue(from), map));
                        }
                    }
                }
            }
            copy.transform.SetParent(parent, false);
            return original is Component ? (T)map[original] : (T)(Object)copy;
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var copy = new GameObject(source.name, source.transform.GetType()) { layer = source.layer };
            copy.activeSelfFlag = source.activeSelf;
            var t = copy.transform;
            t.localPosition = source.transform.localPosition;
            t.localRotation = source.transform.localRotation;
            t.localScale = source.transform.localScale;
            map[source] = copy;
            map[source.transform] = t;
            foreach (var c in source.components.Where(c => c != source.transform))
            {
                var n = IsStandIn(c) ? (Component)c.MemberwiseClone() : (Component)Activator.CreateInstance(c.GetType(), true);
                n.Register();
                if (n is MonoBehaviour mb)
                {
                    mb.awoken = mb.started = mb.running = false;
                }
                if (n is Behaviour b)
                {
                    b.on = ((Behaviour)c).on;
                }
                copy.Attach(n);
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (Transform child in source.transform.children.ToArray())
            {
                CloneTree(child.gameObject, map, pairs).transform.Link(t);
            }
            return copy;
        }

        /// <summary>Stand-in components are copied whole; scripts by their public fields, as Unity serializes them.</summary>
        static bool IsStandIn(Component c) => c.GetType().Assembly == typeof(Object).Assembly;

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out var m) ? m : o;
                case Array a:
                    var array = (Array)a.Clone();
                    for (int i = 0; i < a.Length; i++)
                    {
                        array.SetValue(Remap(a.GetValue(i), map), i);
                    }
                    return array;
                case IList l when l.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(l.GetType());
                    foreach (var e in l)
                    {
                        list.Add(Remap(e, map));
                    }
                    return list;
                default:
                    return value;
            }
        }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            Player.pending.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!obj)
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(true))
                {
                    mb.Destroying();
                }
                foreach (var t in go.GetComponentsInChildren<Transform>(true))
                {
                    foreach (var c in t.gameObject.components)
                    {
                        c.Unregister();
                    }
                    t.gameObject.Unregister();
                }
                go.transform.Link(null);
                return;
            }
            // A Transform is removed here like any other component. Unity refuses to destroy a
            // Transform and logs an error.
            if (obj is Component comp)
            {
                (comp as MonoBehaviour)?.Destroying();
                comp.gameObject.components.Remove(comp);
            }
            obj.Unregister();
        }

        internal void Unregister()
        {
            destroyed = true;
            live.Remove(id);
            if (this is MonoBehaviour mb)
            {
                Player.behaviours.Remove(mb);
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        public int layer;

        public Transform transform { get; private set; }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform)Attach((Component)Activator.CreateInstance(components.FirstOrDefault(typeof(Transform).IsAssignableFrom) ?? typeof(Transform), true));
            foreach (var t in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
            {
                AddComponent(t);
            }
        }

        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => activeSelfFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfFlag != value)
            {
                activeSelfFlag = value;
                Player.Refresh(this);
            }
        }

        internal Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb)
            {
                Player.behaviours.Add(mb);
            }
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Fills null public arrays, lists, strings and [Serializable] classes as Unity's serializer does.</summary>
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            if (c is MonoBehaviour)
            {
                // Only public fields are filled. Unity's serializer also fills private fields
                // marked [SerializeField].
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    var t = f.FieldType;
                    if (f.GetValue(c) != null || typeof(Object).IsAssignableFrom(t))
                    {
                        continue;
                    }
                    if (t.IsArray)
                    {
                        f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
                    }
                    else if (t == typeof(string))
                    {
                        f.SetValue(c, "");
                    }
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) || t.IsClass && t.IsDefined(typeof(SerializableAttribute)))
                    {
                        f.SetValue(c, Activator.CreateInstance(t));
                    }
                }
            }
            Attach(c);
            (c as MonoBehaviour)?.Sync();
            return c;
        }

        /// <summary>An active GameObject by name.</summary>
        public static GameObject Find(string name) => live.Values.OfType<GameObject>().FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        /// <summary>Searches this object always, and children whose own active flag is on unless includeInactive.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive)
        {
            found.AddRange(components.OfType<T>());
            foreach (var child in transform.children)
            {
                if (includeInactive || child.gameObject.activeSelf)
                {
                    child.gameObject.Collect(found, includeInactive);
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool on = true;

        public bool enabled
        {
            get => on;
            set
            {
                on = value;
                (this as MonoBehaviour)?.Sync();
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal bool awoken, started, running;

        /// <summary>Calls a lifecycle method by name; an exception is logged and the frame goes on, as in Unity.</summary>
        internal void Call(string method)
        {
            var key = (GetType(), method);
            if (!methods.TryGetValue(key, out var m))
            {
                methods[key] = m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            }
            try
            {
                // The method's return value is dropped. A Start written as an IEnumerator iterator
                // therefore runs none of its body, whereas Unity runs such a Start as a coroutine.
                m?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }

        internal void Sync()
        {
            if (destroyed)
            {
                return;
            }
            bool active = gameObject.activeInHierarchy;
            if (active && !awoken)
            {
                awoken = true;
                Call("Awake");
            }
            if (active && enabled != running)
            {
                running = enabled;
                Call(running ? "OnEnable" : "OnDisable");
            }
            else if (!active)
            {
                Disable();
            }
        }

        /// <summary>As in Unity, OnDestroy follows OnDisable only for a behaviour that has woken.</summary>
        internal void Destroying()
        {
            Disable();
            if (awoken)
            {
                Call("OnDestroy");
            }
        }

        internal void Disable()
        {
            if (running)
            {
                running = false;
                Call("OnDisable");
            }
        }
    }

    /// <summary>The stand-in's own frame loop: what Unity's player does once per frame.</summary>
    public static class Player
    {
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Object> pending = new List<Object>();

        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            Input.BeginFrame();
            foreach (var b in behaviours.ToArray().Where(b => b.running && !b.started))
            {
                b.started = true;
                b.Call("Start");
            }
            // Only Update and LateUpdate are called each frame. Unity's frame also runs
            // FixedUpdate and resumes coroutines.
            foreach (var method in new[] { "Update", "LateUpdate" })
            {
                foreach (var b in behaviours.ToArray())
                {
                    if (b.running && b.started)
                    {
                        b.Call(method);
                    }
                }
            }
            foreach (var o in pending.ToArray())
            {
                Object.DestroyImmediate(o);
            }
            pending.Clear();
        }

        /// <summary>Forgets every object without callbacks and resets time and input.</summary>
        public static void Reset()
        {
            Object.live.Clear();
            Object.nextId = 0;
            behaviours.Clear();
            pending.Clear();
            Time.time = Time.deltaTime = 0;
            Time.frameCount = 0;
            Input.Reset();
        }

        internal static void Refresh(GameObject go)
        {
            foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                mb.Sync();
            }
        }
    }
}
