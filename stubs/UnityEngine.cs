// Stand-in for the Unity engine's core (UnityEngine): objects, components, transforms, messages,
// coroutines, input, time and the frame that Unity runs. Only what the scripts call, plus Host, the
// part the start uses to play the host (reset the world, build prefabs, feed keys, step frames).
// Written from the scripts' use of it; it is not Unity's code.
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
        private string objectName = "";
        public virtual string name { get => objectName; set => objectName = value; }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        /// <summary>
        /// Gives the bare name; Unity's ToString adds the type in parentheses after it.
        /// </summary>
        public override string ToString() => name;

        public static void Destroy(Object o) { if (o) Host.pendingDestroy.Add(o); }
        public static T Instantiate<T>(T original) where T : Object => Host.Clone(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Host.Clone(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Host.Clone(original, null, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Host.Clone(original, parent, position, rotation);
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Host.components.OfType<T>().Where(c => (c as Component).gameObject.activeInHierarchy).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool self = true;
        internal bool outside;
        public string tag = "Untagged";
        public int layer;
        public Transform transform { get; }
        public GameObject gameObject => this;

        public GameObject(string name = "New Game Object") : this(name, false) { }
        internal GameObject(string name, bool outside)
        {
            this.name = name;
            this.outside = outside;
            Host.objects.Add(this);
            transform = new Transform();
            Attach(transform);
        }

        /// <summary>Stand-in only: a prefab, kept outside the running scene; its children and
        /// components sleep there until Instantiate clones them.</summary>
        public static GameObject Prefab(string name) => new GameObject(name, true);

        public bool activeSelf => self;
        public bool activeInHierarchy => !destroyed && self && (transform.parentT ? transform.parentT.gameObject.activeInHierarchy : !outside);

        public void SetActive(bool value)
        {
            if (value == self) return;
            var changing = Host.Tree(this).Where(o => o.activeInHierarchy != value).ToList();
            self = value;
            foreach (var o in changing.Where(o => o.activeInHierarchy == value))
                foreach (var b in o.components.OfType<MonoBehaviour>().ToList())
                {
                    if (value) Host.Wake(b);
                    else if (b.enabled && b.awoken) Host.Call(b, "OnDisable");
                }
        }

        internal T Attach<T>(T c) where T : Component
        {
            c.gameObject = this;
            components.Add(c);
            Host.components.Add(c);
            if (c is Collider2D col) Host.colliders.Add(col);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponents<Component>().All(c => !r.type.IsInstanceOfType(c))) AddComponent(r.type);
            var c = Attach((Component)Activator.CreateInstance(type, true));
            // Unity's serializer leaves serialized arrays and strings empty, never null.
            foreach (var f in Host.SerializedFields(type))
                if (f.GetValue(c) == null)
                {
                    // Only strings and arrays are filled; Unity's serializer also gives a null
                    // List<T> or serializable class field a new empty instance.
                    if (f.FieldType == typeof(string)) f.SetValue(c, "");
                    else if (f.FieldType.IsArray) f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                }
            if (c is MonoBehaviour b && activeInHierarchy) Host.Wake(b);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => Host.Tree(this).Where(o => o == this || o.self).SelectMany(o => o.components.OfType<T>()).FirstOrDefault();
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t; t = t.parentT)
                foreach (var c in t.gameObject.components.OfType<T>()) return c;
            return default;
        }
        public bool CompareTag(string other) => tag == other;
        public void SendMessage(string methodName) => Host.Send(this, methodName, null);

        /// <summary>
        /// An undefined tag gives null here and an empty array below, where Unity throws a
        /// UnityException.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Host.objects.Where(o => o.activeInHierarchy && o.tag == tag).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string other) => gameObject.CompareTag(other);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool on = true;
        public bool enabled
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                if (this is MonoBehaviour b && gameObject.activeInHierarchy && b.awoken) Host.Call(b, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        /// <summary>
        /// On an inactive object the routine still runs to its first yield here; Unity logs an
        /// error and does not start it.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine);
    }

    public sealed class Transform : Component
    {
        internal Vector3 localPos;
        internal float localAngle;
        internal Vector3 scale = Vector3.one;
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Vector3 position
        {
            get => parentT ? parentT.TransformPoint(localPos) : localPos;
            set => localPos = parentT ? parentT.InverseTransformPoint(value) : value;
        }
        public Vector3 localScale { get => scale; set => scale = value; }
        internal float angle => localAngle + (parentT ? parentT.angle : 0f);
        public Quaternion localRotation { get => Quaternion.Euler(0f, 0f, localAngle); set => localAngle = value.zAngle; }
        public Quaternion rotation
        {
            get => Quaternion.Euler(0f, 0f, angle);
            set => localAngle = value.zAngle - (parentT ? parentT.angle : 0f);
        }
        /// <summary>The angle as set, given back in 0..360.</summary>
        public Vector3 eulerAngles
        {
            get => new Vector3(0f, 0f, Mathf.Repeat(angle, 360f));
            set => localAngle = value.z - (parentT ? parentT.angle : 0f);
        }
        /// <summary>Rotations here are about z only, which leaves forward as it is.</summary>
        public Vector3 forward => new Vector3(0f, 0f, 1f);
        /// <summary>
        /// Only the z angle turns the transform; Unity also applies the x and y angles.
        /// </summary>
        public void Rotate(float xAngle, float yAngle, float zAngle) => localAngle += zAngle;

        public Transform parent { get => parentT; set => SetParent(value); }
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            float worldAngle = angle;
            if (parentT) parentT.children.Remove(this);
            parentT = newParent;
            if (newParent) newParent.children.Add(this);
            // Only position and angle are kept in world space; the local scale stays as it was,
            // where Unity changes it to keep the world scale.
            if (!worldPositionStays) return;
            position = world;
            localAngle = worldAngle - (parentT ? parentT.angle : 0f);
        }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Turn(Vector3.Scale(scale, p), localAngle) + localPos;
            return parentT ? parentT.TransformPoint(v) : v;
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Turn((parentT ? parentT.InverseTransformPoint(p) : p) - localPos, -localAngle);
            return new Vector3(scale.x == 0 ? 0 : v.x / scale.x, scale.y == 0 ? 0 : v.y / scale.y, scale.z == 0 ? 0 : v.z / scale.z);
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object wait;
        internal float until;
        internal int frame;
    }
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public static class Time
    {
        /// <summary>
        /// Frames are fixed at 0.02 seconds, so deltaTime equals fixedDeltaTime and each frame runs
        /// exactly one FixedUpdate; in Unity deltaTime follows the frame rate and a frame runs zero
        /// or more fixed steps.
        /// </summary>
        public static float deltaTime => fixedDeltaTime;
        public static float fixedDeltaTime => 0.02f;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum KeyCode { None, Space, A, D, S, W, Escape, LeftArrow, RightArrow, UpArrow, DownArrow }

    /// <summary>Keys come from the host each frame; the Horizontal axis moves as Unity's default
    /// does: toward the keys at 3 a second, back to 0 at 3 a second, snapping to 0 on reversal.</summary>
    public static class Input
    {
        private static HashSet<KeyCode> held = new HashSet<KeyCode>(), before = new HashSet<KeyCode>();
        private static float horizontal;

        internal static void Reset() { held.Clear(); before.Clear(); horizontal = 0f; }
        internal static void Feed(IEnumerable<KeyCode> keys)
        {
            before = held;
            held = new HashSet<KeyCode>(keys);
            float target = (GetKey(KeyCode.D) || GetKey(KeyCode.RightArrow) ? 1f : 0f) - (GetKey(KeyCode.A) || GetKey(KeyCode.LeftArrow) ? 1f : 0f);
            if (target != 0f && horizontal != 0f && Math.Sign(target) != Math.Sign(horizontal)) horizontal = 0f;
            horizontal = Mathf.MoveTowards(horizontal, target, 3f * Time.deltaTime);
        }
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !before.Contains(key);
        /// <summary>
        /// Only Horizontal is set up; Vertical and the other axes of Unity's default input settings
        /// throw here.
        /// </summary>
        public static float GetAxis(string axisName) =>
            axisName == "Horizontal" ? horizontal : throw new ArgumentException("Input Axis " + axisName + " is not setup.");
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type type;
        public RequireComponent(Type requiredComponent) { type = requiredComponent; }
    }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }

    public interface ICanvasRaycastFilter { bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera); }

    /// <summary>Stand-in only: the host's side of the engine. Reset empties the world; Step runs one
    /// frame in Unity's order with the keys held during it.</summary>
    public static class Host
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Collider2D> colliders = new List<Collider2D>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        /// <summary>Exceptions the scripts threw; Unity logs them and goes on, and so does this.</summary>
        public static readonly List<Exception> errors = new List<Exception>();

        public static void Reset(string sceneName)
        {
            foreach (var o in objects) { o.destroyed = true; o.components.ForEach(c => c.destroyed = true); }
            objects.Clear(); components.Clear(); colliders.Clear(); pendingDestroy.Clear(); coroutines.Clear(); errors.Clear();
            Physics2D.Reset();
            Input.Reset();
            Random.state = new System.Random(0);
            Time.time = 0f;
            Time.frameCount = 0;
            SceneManagement.SceneManager.Reset(sceneName);
            Photon.Pun.PhotonNetwork.Reset();
        }

        public static void Step(params KeyCode[] keys)
        {
            Time.frameCount++;
            Time.time = Time.frameCount * Time.fixedDeltaTime;
            RunStarts();
            foreach (var b in Running()) if (Runs(b)) Call(b, "FixedUpdate");
            Physics2D.Simulate();
            Resume(true);
            Input.Feed(keys);
            RunStarts();
            foreach (var b in Running()) if (Runs(b)) Call(b, "Update");
            Resume(false);
            while (pendingDestroy.Count > 0)
            {
                var batch = pendingDestroy.ToList();
                pendingDestroy.Clear();
                batch.ForEach(Remove);
            }
            SceneManagement.SceneManager.Flush();
        }

        private static bool Runs(MonoBehaviour b) => b && b.enabled && b.gameObject.activeInHierarchy;
        private static List<MonoBehaviour> Running() => components.OfType<MonoBehaviour>().Where(b => b.started && Runs(b)).ToList();

        private static void RunStarts()
        {
            List<MonoBehaviour> waiting;
            while ((waiting = components.OfType<MonoBehaviour>().Where(b => b.awoken && !b.started && Runs(b)).ToList()).Count > 0)
                foreach (var b in waiting)
                    if (!b.started && Runs(b)) { b.started = true; Call(b, "Start"); }
        }

        internal static void Wake(MonoBehaviour b)
        {
            if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
            if (b.enabled && b) Call(b, "OnEnable");
        }

        internal static IEnumerable<GameObject> Tree(GameObject root) =>
            new[] { root }.Concat(root.transform.children.ToList().SelectMany(c => Tree(c.gameObject)));

        internal static void Remove(Object o)
        {
            if (!o) return;
            if (o is Component c)
            {
                if (c is MonoBehaviour b && b.awoken)
                {
                    if (Runs(b)) Call(b, "OnDisable");
                    Call(b, "OnDestroy");
                }
                Forget(c);
                c.gameObject.components.Remove(c);
                return;
            }
            var go = (GameObject)o;
            var tree = Tree(go).ToList();
            foreach (var g in tree)
                foreach (var b in g.components.OfType<MonoBehaviour>().Where(b => b.awoken && Runs(b)).ToList()) Call(b, "OnDisable");
            foreach (var g in tree)
                foreach (var b in g.components.OfType<MonoBehaviour>().Where(b => b.awoken).ToList()) Call(b, "OnDestroy");
            foreach (var g in tree)
            {
                g.components.ForEach(Forget);
                g.destroyed = true;
                objects.Remove(g);
            }
            if (go.transform.parentT) go.transform.parentT.children.Remove(go.transform);
        }

        private static void Forget(Component c)
        {
            c.destroyed = true;
            components.Remove(c);
            if (c is Collider2D col) colliders.Remove(col);
        }

        /// <summary>Calls a message the way Unity finds it: by name, on the class or any base
        /// class, private ones too.</summary>
        internal static void Call(MonoBehaviour target, string message, object argument = null)
        {
            var type = target.GetType();
            if (!methods.TryGetValue((type, message), out var method))
            {
                for (var t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length <= 1);
                methods[(type, message)] = method;
            }
            if (method == null) return;
            try { method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { argument }); }
            catch (TargetInvocationException e)
            {
                errors.Add(e.InnerException);
                Console.Error.WriteLine(type.Name + "." + message + ": " + e.InnerException);
            }
        }

        internal static void Send(GameObject target, string message, object argument)
        {
            foreach (var b in target.components.OfType<MonoBehaviour>().ToList()) Call(b, message, argument);
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                        yield return f;
        }

        /// <summary>Clones a whole tree: every component is made new, its serialized fields are
        /// copied, and references into the tree point at the clone.</summary>
        internal static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            var source = original as GameObject ?? (original as Component).gameObject;
            var root = CloneTree(source, map, pairs);
            root.name = source.name + "(Clone)";
            foreach (var (from, to) in pairs)
            {
                if (from is Behaviour fb) ((Behaviour)to).on = fb.on;
                foreach (var f in SerializedFields(from.GetType())) f.SetValue(to, Map(f.GetValue(from), map));
            }
            if (parent) root.transform.SetParent(parent, false);
            if (position.HasValue) { root.transform.position = position.Value; root.transform.rotation = rotation.Value; }
            foreach (var o in Tree(root).ToList())
                if (o.activeInHierarchy)
                    foreach (var b in o.components.OfType<MonoBehaviour>().ToList()) Wake(b);
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer, self = source.self };
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPos = source.transform.localPos;
            go.transform.localAngle = source.transform.localAngle;
            go.transform.scale = source.transform.scale;
            foreach (var c in source.components.Where(c => !(c is Transform)))
            {
                var copy = go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in source.transform.children)
            {
                var clone = CloneTree(child.gameObject, map, pairs);
                clone.transform.parentT = go.transform;
                go.transform.children.Add(clone.transform);
            }
            return go;
        }

        private static object Map(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (value is Array a && value.GetType().GetElementType().IsSubclassOf(typeof(Object)))
            {
                var copy = (Array)a.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Map(copy.GetValue(i), map), i);
                return copy;
            }
            // Other arrays are cloned shallowly and every other reference, such as a List or a
            // serializable class instance, is shared with the original, where Unity's Instantiate
            // gives the clone its own copies.
            return value is Array array ? array.Clone() : value;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            if (Advance(c)) coroutines.Add(c);
            return c;
        }

        private static bool Advance(Coroutine c)
        {
            try
            {
                if (!c.routine.MoveNext()) return false;
            }
            catch (Exception e)
            {
                errors.Add(e);
                Console.Error.WriteLine(c.owner.GetType().Name + " coroutine: " + e);
                return false;
            }
            c.wait = c.routine.Current;
            c.frame = Time.frameCount;
            c.until = Time.time + (c.wait is WaitForSeconds w ? w.seconds : 0f);
            return true;
        }

        /// <summary>Resumes the coroutines waiting for the fixed step, or the others (null and
        /// WaitForSeconds) once their frame or time has come. They stop with their object.</summary>
        private static void Resume(bool fixedStep)
        {
            foreach (var c in coroutines.ToList())
            {
                if (!c.owner || !c.owner.gameObject.activeInHierarchy) { coroutines.Remove(c); continue; }
                if ((c.wait is WaitForFixedUpdate) != fixedStep) continue;
                if (!fixedStep && (c.frame >= Time.frameCount || c.until > Time.time + 1e-4f)) continue;
                if (!Advance(c)) coroutines.Remove(c);
            }
        }
    }
}
