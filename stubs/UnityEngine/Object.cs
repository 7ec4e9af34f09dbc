// Stands in for UnityEngine.Object, GameObject, Component, Behaviour and MonoBehaviour: the scene
// objects, their components and the messages (Awake, OnEnable, OnDisable, OnDestroy) Unity sends;
// Start, Update and coroutines run from PlayerLoopStandIn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public class Object
    {
        static int nextId;
        int id = ++nextId;
        string objectName = "";
        /// <summary>
        /// Set by Destroy; a destroyed object compares equal to null.
        /// </summary>
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && destroyed;
        public override int GetHashCode() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>
        /// Destroys at the end of the current frame (or after t seconds).
        /// </summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj) PlayerLoopStandIn.destroyQueue.Add((obj, Time.time + t));
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c) c.DestroyComponent();
            else obj.destroyed = true;
        }

        /// <summary>
        /// Live components (or GameObjects) of type T on active objects.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject go in GameObject.all.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                if (go is T g) found.Add(g);
                foreach (Component c in go.components) if (c is T t && !c.destroyed) found.Add(t);
            }
            return found.ToArray();
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        /// <summary>
        /// Copies the original's whole GameObject tree (components field by field, references inside
        /// the tree pointed at the copies), then wakes the copy's behaviours as Unity does.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            // An original that is neither a GameObject nor a Component fails this cast with an
            // InvalidCastException, whereas Unity's Instantiate also clones other Objects such as
            // ScriptableObjects.
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source, map, true);
            copy.name = source.name + "(Clone)";
            foreach (Object o in map.Values)
            {
                if (o is Component c) RemapFields(c, map);
            }
            copy.activeSelfField = source.activeSelf;
            copy.transform.SetParent(parent, worldPositionStays);
            copy.Refresh();
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, bool root)
        {
            GameObject go = new GameObject(source.name) { layer = source.layer, tag = source.tag };
            // The copy's root stays off until its references are remapped, so nothing wakes early.
            go.activeSelfField = !root && source.activeSelf;
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                // MemberwiseClone copies every field, private and non-serialized ones included,
                // and leaves lists and other reference fields shared with the original, since only
                // Object fields and arrays of Objects are repointed afterwards; Unity copies only
                // serialized fields and gives the clone its own serialized lists.
                Component n = (Component)c.MemberwiseClone();
                n.id = ++nextId;
                n.gameObject = go;
                n.OnCloned();
                go.components.Add(n);
                if (n is MonoBehaviour mb) PlayerLoopStandIn.behaviours.Add(mb);
                map[c] = n;
            }
            foreach (Transform child in source.transform)
            {
                CloneTree(child.gameObject, map, false).transform.SetParent(go.transform, false);
            }
            return go;
        }

        static void RemapFields(Component c, Dictionary<Object, Object> map)
        {
            for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(c);
                    if (v is Object o && map.TryGetValue(o, out Object n))
                    {
                        f.SetValue(c, n);
                    }
                    else if (v is Array arr && typeof(Object).IsAssignableFrom(arr.GetType().GetElementType()))
                    {
                        Array copy = (Array)arr.Clone();
                        for (int i = 0; i < copy.Length; i++)
                        {
                            if (copy.GetValue(i) is Object e && map.TryGetValue(e, out Object m)) copy.SetValue(m, i);
                        }
                        f.SetValue(c, copy);
                    }
                }
            }
        }
    }

    public class GameObject : Object
    {
        /// <summary>
        /// Every live GameObject, in creation order.
        /// </summary>
        internal static List<GameObject> all = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        internal bool activeSelfField = true;

        public int layer;
        /// <summary>
        /// Any string is accepted here, unlike Unity, whose tag setter throws for a tag that is not
        /// defined in the tag manager.
        /// </summary>
        public string tag = "Untagged";
        public Transform transform { get; }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            this.components.Add(transform);
            all.Add(this);
            foreach (Type t in components) AddComponent(t);
        }

        public GameObject gameObject => this;
        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy => activeSelfField && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            activeSelfField = value;
            Refresh();
        }

        /// <summary>
        /// Sends Awake/OnEnable/OnDisable to the behaviours of this tree whose active state changed.
        /// </summary>
        internal void Refresh()
        {
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour mb) mb.Refresh();
            }
            foreach (Transform child in transform) child.gameObject.Refresh();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            // Attributes such as RequireComponent and DisallowMultipleComponent are ignored here,
            // whereas Unity adds the required components and refuses a second disallowed one.
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb)
            {
                PlayerLoopStandIn.behaviours.Add(mb);
                mb.Refresh();
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T t && !c.destroyed) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in components) if (c is T t && !c.destroyed) found.Add(t);
            return found.ToArray();
        }

        /// <summary>
        /// First active GameObject with this name.
        /// </summary>
        public static GameObject Find(string name)
        {
            // A name containing '/' is compared literally here, while Unity's Find treats it as a
            // path through the hierarchy.
            foreach (GameObject go in all) if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        internal void DestroyTree()
        {
            foreach (Transform child in transform) child.gameObject.DestroyTree();
            foreach (Component c in components.ToArray())
            {
                if (!(c is Transform)) c.DestroyComponent();
            }
            transform.SetParent(null, false);
            all.Remove(this);
            destroyed = transform.destroyed = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool CompareTag(string tag) => gameObject.tag == tag;

        internal virtual void OnCloned() { }

        internal virtual void DestroyComponent()
        {
            gameObject.components.Remove(this);
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        bool enabledField = true;

        public bool enabled
        {
            get { return enabledField; }
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                if (this is MonoBehaviour mb) mb.Refresh();
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, isOn;

        /// <summary>
        /// Awake on first activation, then OnEnable/OnDisable as the behaviour turns on or off;
        /// turning its object off stops its coroutines.
        /// </summary>
        internal void Refresh()
        {
            if (destroyed) return;
            bool active = gameObject.activeInHierarchy;
            if (active && !awoken)
            {
                awoken = true;
                PlayerLoopStandIn.Send(this, "Awake");
            }
            bool on = active && enabled && !destroyed;
            if (on != isOn)
            {
                isOn = on;
                PlayerLoopStandIn.Send(this, on ? "OnEnable" : "OnDisable");
            }
            if (!active) StopAllCoroutines();
        }

        internal override void OnCloned()
        {
            awoken = started = isOn = false;
        }

        internal override void DestroyComponent()
        {
            if (isOn)
            {
                isOn = false;
                PlayerLoopStandIn.Send(this, "OnDisable");
            }
            if (awoken) PlayerLoopStandIn.Send(this, "OnDestroy");
            StopAllCoroutines();
            PlayerLoopStandIn.behaviours.Remove(this);
            base.DestroyComponent();
        }

        /// <summary>
        /// Runs the routine up to its first yield now; null (and an error) when the object is inactive.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = this, routine = routine };
            PlayerLoopStandIn.coroutines.Add(c);
            PlayerLoopStandIn.Step(c);
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) PlayerLoopStandIn.Stop(routine);
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in PlayerLoopStandIn.coroutines.ToArray())
            {
                if (c.owner == this) PlayerLoopStandIn.Stop(c);
            }
        }
    }
}
