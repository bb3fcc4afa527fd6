// Stand-in for the Unity engine: objects, components and behaviours, kept in one world that the
// host (the start, a test) drives through Host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;
        internal bool destroyed;
        internal bool kept;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        internal virtual bool isDestroyed { get { return destroyed; } }

        // As in the engine, the object goes after the frame's updates, or before the next frame
        // when destroyed between frames.
        public static void Destroy(Object obj)
        {
            if (!ReferenceEquals(obj, null)) World.doomed.Add(obj);
        }

        /// <summary>
        /// Only marks the objects as destroyed: no OnDisable or OnDestroy message is sent, unlike
        /// Unity.
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            if (obj is GameObject go) go.destroyTree();
            else if (obj is Component c) c.destroyed = true;
            else if (obj != null) obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            while (go?.transform.parent != null) go = go.transform.parent.gameObject;
            if (go != null) go.kept = true;
        }

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.isDestroyed;
            bool bNull = ReferenceEquals(b, null) || b.isDestroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return o != null; }

        public override bool Equals(object other) { return other is Object o ? this == o : other == null && isDestroyed; }

        public override int GetHashCode() { return base.GetHashCode(); }

        public override string ToString() { return name; }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public string tag = "Untagged";
        public Transform transform { get; }
        public GameObject gameObject { get { return this; } }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.attach(this);
            components.Add(transform);
            World.objects.Add(this);
        }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            // Only Awake, once per script, is sent on activation: no OnEnable or OnDisable is sent
            // here, unlike Unity.
            if (activeInHierarchy) awakeTree();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.attach(this);
            components.Add(c);
            if (activeInHierarchy) World.awake(c);
            return c;
        }

        internal void awakeTree()
        {
            foreach (Component c in components.ToArray()) World.awake(c);
            foreach (Transform t in transform.children.ToArray())
                if (t.gameObject.activeSelf) t.gameObject.awakeTree();
        }

        internal void destroyTree()
        {
            if (destroyed) return;
            destroyed = true;
            foreach (Component c in components) c.destroyed = true;
            foreach (Transform t in transform.children.ToArray()) t.gameObject.destroyTree();
        }

        public T GetComponent<T>() { return transform.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return transform.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return transform.GetComponentsInChildren<T>(); }
        public T GetComponentInParent<T>() { return transform.GetComponentInParent<T>(); }
        public void SendMessage(string methodName, object value) { transform.SendMessage(methodName, value); }

        public static GameObject Find(string name)
        {
            // Matches the plain name only, unlike Unity, which also takes a path such as "a/b".
            return World.live().Find(o => o.name == name);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // Any tag string is accepted, with null when no object has it, unlike Unity, which
            // throws for a tag that is not defined.
            return World.live().Find(o => o.tag == tag);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return World.live().FindAll(o => o.tag == tag).ToArray();
        }
    }

    public class Component : Object
    {
        private GameObject owner;

        internal void attach(GameObject go) { owner = go; }

        internal override bool isDestroyed { get { return destroyed || owner == null || owner.destroyed; } }

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public override string name { get { return owner.name; } set { owner.name = value; } }
        public string tag { get { return owner.tag; } set { owner.tag = value; } }

        public T GetComponent<T>()
        {
            foreach (Component c in owner.components)
                if (c is T t && !c.destroyed) return t;
            return default(T);
        }

        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : default(T);
        }

        // The object itself first, then its children depth-first in the order they were added,
        // skipping inactive objects but not disabled components.
        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>();
            collect(owner, found);
            return found.ToArray();
        }

        private static void collect<T>(GameObject go, List<T> found)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.components)
                if (c is T t && !c.destroyed) found.Add(t);
            foreach (Transform child in go.transform.children) collect(child.gameObject, found);
        }

        public T GetComponentInParent<T>()
        {
            // Inactive parents are searched too, unlike Unity's default, which skips components on
            // inactive objects.
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        public void SendMessage(string methodName, object value)
        {
            // A name no script has is skipped silently, unlike Unity's default, which logs an
            // error when there is no receiver.
            foreach (Component c in owner.components.ToArray())
                if (c is MonoBehaviour b) World.message(b, methodName, value);
        }
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        /// <summary>
        /// A plain field that is not derived from the parents, unlike Unity, whose position is in
        /// world space.
        /// </summary>
        public Vector3 position;

        public Transform parent { get { return parentTransform; } set { SetParent(value); } }

        public void SetParent(Transform newParent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (gameObject.activeInHierarchy) gameObject.awakeTree();
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field: changing it sends no OnEnable or OnDisable, unlike Unity.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine co = new Coroutine(this, routine);
            World.coroutines.Add(co);
            co.step();
            return co;
        }

        public void Invoke(string methodName, float time)
        {
            // Due by real time, so timeScale has no effect, unlike Unity, whose Invoke uses scaled
            // time.
            World.invokes.Add(new World.Pending { owner = this, method = methodName, at = Time.realTime + time });
        }
    }

    public class YieldInstruction { }

    public class WaitForEndOfFrame : YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingFor;
        private double resumeAt;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool ready()
        {
            // A null yield counts as ready at the next coroutine pass, which for a coroutine
            // started in Update is the same frame, unlike Unity, which resumes it next frame;
            // WaitForSeconds uses real time here, not scaled time as in Unity.
            if (waitingFor is Coroutine other) return other.done;
            if (waitingFor is WaitForSeconds) return Time.realTime >= resumeAt;
            return true;
        }

        // Runs the routine up to its next yield.
        internal void step()
        {
            while (!done)
            {
                // The coroutine stops only when its owner is destroyed, not when its object is
                // deactivated as in Unity.
                if (owner == null) { done = true; return; }
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) { done = true; return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                waitingFor = y;
                if (y is WaitForSeconds w) resumeAt = Time.realTime + w.seconds;
                return;
            }
        }
    }

    // The world the scripts live in: every object, the coroutines and the pending invokes.
    internal static class World
    {
        internal class Pending { public MonoBehaviour owner; public string method; public double at; }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Pending> invokes = new List<Pending>();
        internal static readonly List<Object> doomed = new List<Object>();

        internal static void destroyDoomed()
        {
            foreach (Object o in doomed.ToArray()) Object.DestroyImmediate(o);
            doomed.Clear();
        }

        internal static List<GameObject> live()
        {
            objects.RemoveAll(o => o.destroyed);
            return objects.FindAll(o => o.activeInHierarchy);
        }

        internal static void awake(Component c)
        {
            if (c is MonoBehaviour b && !b.awoken && !b.isDestroyed)
            {
                b.awoken = true;
                message(b, "Awake", null);
            }
        }

        private const BindingFlags any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // Calls a message by name whatever its access; an exception is logged and the frame goes on.
        internal static void message(MonoBehaviour b, string name, object arg)
        {
            for (Type t = b.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(any | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    int n = m.GetParameters().Length;
                    if (n > 1 || (n == 1 && arg == null && m.GetParameters()[0].ParameterType.IsValueType)) continue;
                    try { m.Invoke(b, n == 0 ? null : new[] { arg }); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                    return;
                }
            }
        }

        internal static List<MonoBehaviour> behaviours()
        {
            List<MonoBehaviour> all = new List<MonoBehaviour>();
            foreach (GameObject o in live())
                foreach (Component c in o.components.ToArray())
                    if (c is MonoBehaviour b && !b.destroyed) all.Add(b);
            return all;
        }
    }
}
