// Stand-in for the Unity engine (UnityEngine.dll): objects, components, transforms and the
// scripts' life cycle. Nothing is drawn; the values the project reads are computed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string _name = string.Empty;

        public virtual string name { get { return _name; } set { _name = value; } }

        internal static bool IsDead(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aDead = IsDead(a), bDead = IsDead(b);
            if (aDead || bDead) return aDead && bDead;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsDead(o); }

        public override bool Equals(object other) { return other is Object o ? this == o : (other == null && IsDead(this)); }

        public override int GetHashCode() { return base.GetHashCode(); }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsDead(obj)) return;
            // With no delay the object is destroyed at once in this stub, while Unity delays the
            // actual destruction until after the current Update loop.
            if (t > 0f) World.destroyAt.Add(new KeyValuePair<float, Object>(Time.time + t, obj));
            else obj.DestroyNow();
        }

        internal virtual void DestroyNow() { destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

        /// <summary>
        /// A null original fails here with a NullReferenceException at MemberwiseClone, and a
        /// destroyed one is copied. Unity throws an ArgumentException for both.
        /// </summary>
        public static Object Instantiate(Object original)
        {
            if (original is GameObject go) return go.CloneIntoScene(null);
            if (original is Component c) return c.gameObject.CloneIntoScene(null).GetComponent(c.GetType());
            Object copy = (Object)original.MemberwiseClone();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        /// <summary>Components of the type on active objects of the scene.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Only components are searched, so GameObject or ScriptableObject types give an empty
            // array here, unlike Unity.
            return World.Live().Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();
        }
    }

    /// <summary>The live scene: every GameObject not yet destroyed, coroutines and timed destroys.</summary>
    internal static class World
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<CoroutineRun> coroutines = new List<CoroutineRun>();
        internal static List<KeyValuePair<float, Object>> destroyAt = new List<KeyValuePair<float, Object>>();

        internal static IEnumerable<GameObject> Live()
        {
            return objects.Where(o => !o.destroyed && o.inScene).ToList();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene = true;
        internal bool keepOnLoad;
        private bool active = true;

        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            this.inScene = inScene;
            World.objects.Add(this);
            AddComponent(typeof(Transform));
        }

        public Transform transform { get { return (Transform)components[0]; } }

        public bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            active = value;
            // Every Behaviour gets OnEnable whenever the value is true, even when the object is
            // already active or the behaviour is disabled, and none ever gets OnDisable. Unity
            // sends these only to enabled behaviours on an actual change.
            foreach (Component c in components.ToList())
                if (c is Behaviour b && value) b.CallMessage("OnEnable");
        }

        public static GameObject Find(string name)
        {
            // Only the object's own name is compared, so a path with slashes finds nothing here,
            // unlike Unity.
            return World.Live().FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            c.OnAdded();
            // Awake is sent even when the object is inactive, and no OnEnable follows. Unity sends
            // Awake only to active objects and then OnEnable to enabled behaviours.
            if (inScene && c is MonoBehaviour mb) mb.CallMessage("Awake");
            return c;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }

        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>(components.OfType<T>());
            foreach (Transform child in transform.children) found.AddRange(child.gameObject.GetComponentsInChildren<T>());
            return found.ToArray();
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (Transform child in transform.children.ToList()) child.gameObject.DestroyNow();
            // No OnDestroy message is sent to the components, unlike Unity.
            foreach (Component c in components.ToList()) c.DestroyNow();
            if (transform.parent != null) transform.parent.children.RemoveAll(c => ReferenceEquals(c, transform));
            destroyed = true;
            World.objects.RemoveAll(o => ReferenceEquals(o, this));
        }

        /// <summary>Copies this object, its components and children; the copy lives in the scene.</summary>
        internal GameObject CloneIntoScene(Transform parent)
        {
            GameObject copy = new GameObject(parent == null ? name + "(Clone)" : name, true);
            copy.layer = layer;
            copy.active = active;
            Transform t = copy.transform;
            t.localPosition = transform.localPosition;
            t.localScale = transform.localScale;
            t.localEulerAngles = transform.localEulerAngles;
            if (parent != null) { t.parent_ = parent; parent.children.Add(t); }
            foreach (Component c in components.Skip(1))
            {
                // The copy is shallow, so fields that point at other components or objects of the
                // original still point there. Unity points such references at the matching parts
                // of the copy.
                Component cc = c.CloneFor(copy);
                copy.components.Add(cc);
            }
            foreach (Transform child in transform.children) child.gameObject.CloneIntoScene(t);
            foreach (Component c in copy.components.Skip(1))
                if (c is MonoBehaviour mb) mb.CallMessage("Awake");
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public override string name { get { return gameObject != null ? gameObject.name : base.name; } set { if (gameObject != null) gameObject.name = value; else base.name = value; } }

        internal virtual void OnAdded() { }

        internal virtual Component CloneFor(GameObject owner)
        {
            Component c = (Component)MemberwiseClone();
            c.gameObject = owner;
            c.destroyed = false;
            return c;
        }

        internal override void DestroyNow()
        {
            destroyed = true;
            if (gameObject != null && !(this is Transform)) gameObject.components.RemoveAll(c => ReferenceEquals(c, this));
        }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }

        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }

        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parent_;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition = Vector3.zero;
        public Vector3 localScale = Vector3.one;
        private Vector3 localEuler = Vector3.zero;

        /// <summary>Read back within 0..360 as the engine does, so a turn to -75 reads 285.</summary>
        public Vector3 localEulerAngles
        {
            get { return localEuler; }
            set { localEuler = new Vector3((value.x % 360 + 360) % 360, (value.y % 360 + 360) % 360, (value.z % 360 + 360) % 360); }
        }

        public Transform parent
        {
            get { return parent_; }
            set { SetParent(value); }
        }

        public Transform root { get { return parent_ == null ? this : parent_.root; } }

        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        public Vector3 lossyScale
        {
            get { return parent_ == null ? localScale : Vector3.Scale(parent_.lossyScale, localScale); }
        }

        /// <summary>Turns with the parents' z rotations, as the engine does.</summary>
        public Vector3 position
        {
            get { return parent_ == null ? localPosition : parent_.ToWorld(localPosition); }
            set { localPosition = parent_ == null ? value : parent_.ToLocal(value); }
        }

        private Vector3 ToWorld(Vector3 p)
        {
            Vector3 inParent = localPosition + TurnZ(Vector3.Scale(localScale, p), localEuler.z);
            return parent_ == null ? inParent : parent_.ToWorld(inParent);
        }

        private Vector3 ToLocal(Vector3 world)
        {
            Vector3 inParent = parent_ == null ? world : parent_.ToLocal(world);
            return Divide(TurnZ(inParent - localPosition, -localEuler.z), localScale);
        }

        private static Vector3 TurnZ(Vector3 v, float degrees)
        {
            float r = degrees * Mathf.Deg2Rad, cos = Mathf.Cos(r), sin = Mathf.Sin(r);
            return new Vector3(v.x * cos - v.y * sin, v.x * sin + v.y * cos, v.z);
        }

        public Vector3 eulerAngles
        {
            // Parent and local angles are simply added and not wrapped, so the reading can pass
            // 360. Unity combines the rotations and reads within 0..360.
            get { return parent_ == null ? localEulerAngles : parent_.eulerAngles + localEulerAngles; }
            set { localEulerAngles = parent_ == null ? value : value - parent_.eulerAngles; }
        }

        private static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
        }

        /// <summary>Keeps the world position, angles and scale, as the engine does.</summary>
        public void SetParent(Transform newParent) { SetParent(newParent, true); }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale, angles = eulerAngles;
            if (parent_ != null) parent_.children.RemoveAll(c => ReferenceEquals(c, this));
            parent_ = newParent;
            if (newParent != null) newParent.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                localScale = newParent == null ? scale : Divide(scale, newParent.lossyScale);
                eulerAngles = angles;
            }
        }

        /// <summary>
        /// Only direct children are matched by name, so a path with slashes finds nothing here,
        /// unlike Unity.
        /// </summary>
        public Transform Find(string n) { return children.FirstOrDefault(c => c.name == n); }

        public Transform FindChild(string n) { return Find(n); }

        internal override Component CloneFor(GameObject owner) { throw new InvalidOperationException(); }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;

        public bool isActiveAndEnabled { get { return enabled && gameObject.activeInHierarchy; } }

        internal void CallMessage(string message)
        {
            for (Type t = GetType(); t != null && t != typeof(Behaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    object result = m.Invoke(this, null);
                    if (result is IEnumerator routine && this is MonoBehaviour mb) mb.StartCoroutine(routine);
                    return;
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>
        /// The routine is started even on an inactive object, where Unity refuses it with an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            CoroutineRun run = new CoroutineRun(this, routine);
            World.coroutines.Add(run);
            run.Advance();
            return run.handle;
        }

        internal override Component CloneFor(GameObject owner)
        {
            MonoBehaviour copy = (MonoBehaviour)base.CloneFor(owner);
            copy.started = false;
            return copy;
        }
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = type.Name;
            return so;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>A started coroutine: a stack of enumerators and what the top one waits for.</summary>
    internal class CoroutineRun
    {
        internal readonly MonoBehaviour owner;
        internal readonly Coroutine handle = new Coroutine();
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingFor;
        private float resumeAt;
        internal bool finished;

        internal CoroutineRun(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Ready()
        {
            switch (waitingFor)
            {
                case WaitForSeconds _: return Time.time >= resumeAt;
                case WWW www: return www.isDone;
                case CoroutineRun inner: return inner.finished;
                case Coroutine c: return !World.coroutines.Any(r => r.handle == c);
                default: return true;
            }
        }

        /// <summary>Runs the body up to its next yield.</summary>
        internal void Advance()
        {
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext()) { stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                waitingFor = y;
                if (y is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
            finished = true;
            World.coroutines.Remove(this);
        }
    }
}
