// Stand-in for the Unity engine's core: objects and their null rule, game objects, transforms,
// components and behaviours with their messages, coroutines, Instantiate, the clock and the player
// loop. It is not Unity's code: it does what the game scripts call, as the engine documents it.
// EngineLoop is not Unity API: it is the loop that the host and the tests step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        private string m_name;
        internal bool m_destroyed;

        public string name { get => m_name; set => m_name = value; }

        internal static bool IsNull(Object o) => (object)o == null || o.m_destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) { return an && bn; }
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => ReferenceEquals(this, other) || (other == null && m_destroyed);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        /// <summary>
        /// This stub returns only the name, unlike Unity, whose ToString adds the type in
        /// parentheses after the name.
        /// </summary>
        public override string ToString() => m_name;

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // The rotation argument is ignored in this stub, unlike Unity, which gives the copy
            // that rotation; the position becomes the copy's local position.
            return Cloner.Instantiate(original, position);
        }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (!IsNull(obj)) { EngineLoop.s_pendingDestroy.Add(obj); }
        }

        public static void DestroyImmediate(Object obj) => EngineLoop.DestroyNow(obj);

        /// <summary>The first component of type T on an active object.</summary>
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

        private static IEnumerable<Object> FindObjectsOfType(Type type) =>
            EngineLoop.s_objects.ToArray().Where(go => go.activeInHierarchy)
                .SelectMany(go => go.m_components).Where(type.IsInstanceOfType);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var so = (T)Activator.CreateInstance(typeof(T), true);
            // The new instance is named after its type and gets no Awake or OnEnable, unlike
            // Unity, which leaves the name empty and sends both messages when CreateInstance runs.
            so.name = typeof(T).Name;
            return so;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        private readonly Transform m_transform;

        public int layer;
        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws when the tag is
        /// not defined in its tag list.
        /// </summary>
        public string tag = "Untagged";

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            EngineLoop.s_objects.Add(this);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => m_activeSelf && !m_destroyed && (m_transform.m_parent == null || m_transform.m_parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) { return; }
            bool was = activeInHierarchy;
            m_activeSelf = value;
            EngineLoop.ActivationChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            AttachRaw(c);
            if (activeInHierarchy) { EngineLoop.Wake(c); }
            return c;
        }

        internal void AttachRaw(Component c)
        {
            c.m_gameObject = this;
            m_components.Add(c);
            if (c is MonoBehaviour mb) { EngineLoop.s_behaviours.Add(mb); }
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_components) { if (c is T t) { return t; } }
            return default;
        }

        /// <summary>
        /// This stub searches the object and its ancestors whether they are active or not, unlike
        /// Unity, which by default skips inactive objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = m_transform; t != null; t = t.m_parent)
            {
                var found = t.gameObject.GetComponent<T>();
                if (found != null) { return found; }
            }
            return default;
        }

        /// <summary>Self and descendants, active objects only, depth first.</summary>
        public T GetComponentInChildren<T>()
        {
            var all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            var result = new List<T>();
            Collect(this, result);
            return result.ToArray();
        }

        private static void Collect<T>(GameObject go, List<T> result)
        {
            if (!go.activeInHierarchy) { return; }
            foreach (var c in go.m_components) { if (c is T t) { result.Add(t); } }
            foreach (var child in go.m_transform.m_children) { Collect(child.gameObject, result); }
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;
        internal bool m_awoken;
        internal bool m_waking;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;
        public string tag { get => m_gameObject.tag; set => m_gameObject.tag = value; }
        public new string name { get => m_gameObject.name; set => m_gameObject.name = value; }
        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();
        public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>();
    }

    public class Transform : Component
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        public Vector3 localPosition;
        public Vector3 localEulerAngles;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => m_parent; set => SetParent(value, true); }

        /// <summary>Parent rotation and scale are ignored: world position is parent position plus local.</summary>
        public Vector3 position
        {
            get => m_parent == null ? localPosition : m_parent.position + localPosition;
            set => localPosition = m_parent == null ? value : value - m_parent.position;
        }

        /// <summary>
        /// This stub returns the local angles, unlike Unity, whose eulerAngles is the world
        /// rotation that includes the parents' rotation.
        /// </summary>
        public Vector3 eulerAngles { get => localEulerAngles; set => localEulerAngles = value; }

        /// <summary>
        /// Only the z angle is used here, so x and y rotation have no effect on right and up,
        /// unlike Unity, which derives both from the full rotation.
        /// </summary>
        public Vector3 right
        {
            get { float a = localEulerAngles.z * Mathf.Deg2Rad; return new Vector3((float)Math.Cos(a), (float)Math.Sin(a), 0); }
        }

        public Vector3 up
        {
            get { float a = localEulerAngles.z * Mathf.Deg2Rad; return new Vector3(-(float)Math.Sin(a), (float)Math.Cos(a), 0); }
        }

        /// <summary>
        /// This stub moves along the parent's axes without turning by the object's own rotation,
        /// unlike Unity, whose Translate(Vector3) works in the object's own space by default.
        /// </summary>
        public void Translate(Vector3 translation) => localPosition += translation;

        /// <summary>
        /// Only the world position is kept when worldPositionStays is true, unlike Unity, which
        /// also keeps the world rotation and scale.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            var go = gameObject;
            bool was = go.activeInHierarchy;
            var world = position;
            m_parent?.m_children.Remove(this);
            m_parent = newParent;
            newParent?.m_children.Add(this);
            if (worldPositionStays) { position = world; }
            EngineLoop.ActivationChanged(go, was);
        }
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;
        internal bool m_live;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) { return; }
                m_enabled = value;
                if (value && m_awoken) { EngineLoop.Wake(this); }
                else if (!value) { EngineLoop.Sleep(this); }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_started;

        /// <summary>
        /// On an inactive object the first Step ends the coroutine, and a finished Coroutine is
        /// returned with no error logged, unlike Unity, which logs an error and does not start it.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            EngineLoop.s_coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) { routine.m_done = true; }
        }

        public void StopAllCoroutines()
        {
            foreach (var c in EngineLoop.s_coroutines) { if (c.m_owner == this) { c.m_done = true; } }
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    /// <summary>
    /// The header and range arguments are discarded in this stub, unlike Unity, whose attributes
    /// keep them in their header, min and max fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    public class YieldInstruction { }

    /// <summary>Waits in scaled game time.</summary>
    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSecondsRealtime(float time) { m_seconds = time; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        private readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        private object m_wait;
        private int m_yieldFrame;
        private double m_resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_stack.Push(routine);
        }

        internal bool Ready
        {
            get
            {
                if (EngineLoop.s_frame <= m_yieldFrame) { return false; }
                switch (m_wait)
                {
                    case WaitForSeconds _: return Time.s_time >= m_resumeAt;
                    case WaitForSecondsRealtime _: return Time.s_realtime >= m_resumeAt;
                    case Coroutine c: return c.m_done;
                    default: return true;
                }
            }
        }

        /// <summary>Runs the routine until its next yield; a yielded IEnumerator runs nested at once.</summary>
        internal void Step()
        {
            while (!m_done)
            {
                if (Object.IsNull(m_owner) || !m_owner.gameObject.activeInHierarchy) { m_done = true; return; }
                var top = m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { EngineLoop.LogException(e); m_done = true; return; }
                if (!moved)
                {
                    m_stack.Pop();
                    if (m_stack.Count == 0) { m_done = true; }
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator nested) { m_stack.Push(nested); continue; }
                m_wait = current;
                m_yieldFrame = EngineLoop.s_frame;
                if (current is WaitForSeconds ws) { m_resumeAt = Time.s_time + ws.m_seconds; }
                else if (current is WaitForSecondsRealtime wr) { m_resumeAt = Time.s_realtime + wr.m_seconds; }
                return;
            }
        }
    }

    public static class Time
    {
        internal static double s_time, s_realtime;
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static float time => (float)s_time;
        public static float realtimeSinceStartup => (float)s_realtime;
        public static float deltaTime { get; internal set; }
    }

    /// <summary>
    /// Not Unity API: the player loop. One Frame is 1/60 s of real time, scaled by Time.timeScale;
    /// fixed steps (FixedUpdate, then physics), Start, Update, coroutines, OnRenderImage on camera
    /// objects, then end-of-frame destruction.
    /// </summary>
    public static class EngineLoop
    {
        public const double FrameTime = 1.0 / 60.0;

        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static readonly List<Object> s_pendingDestroy = new List<Object>();
        internal static int s_frame;
        private static double s_fixedAccumulator;
        private static readonly RenderTexture s_source = new RenderTexture(), s_destination = new RenderTexture();
        private static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Clears every object, coroutine, device and clock value, for a fresh start.</summary>
        public static void Reset()
        {
            foreach (var go in s_objects.ToArray())
            {
                if (go.transform.parent == null) { DestroyNow(go); }
            }
            s_objects.Clear();
            s_behaviours.Clear();
            s_coroutines.Clear();
            s_pendingDestroy.Clear();
            s_frame = 0;
            s_fixedAccumulator = 0;
            Time.s_time = Time.s_realtime = 0;
            Time.timeScale = 1f;
            Physics2D.ResetState();
            InputSystem.InputSystem.ResetState();
        }

        /// <summary>Runs frames for that many seconds of real time (60 frames a second).</summary>
        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameTime - 1e-6);
            for (int i = 0; i < frames; i++) { Frame(); }
        }

        public static void Frame()
        {
            s_frame++;
            double dt = FrameTime * Time.timeScale;
            Time.s_realtime += FrameTime;
            Time.s_time += dt;
            RunStarts();
            s_fixedAccumulator += dt;
            while (Time.timeScale > 0 && s_fixedAccumulator >= Time.fixedDeltaTime - 1e-9)
            {
                s_fixedAccumulator -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                foreach (var b in Live()) { Send(b, "FixedUpdate"); }
                Physics2D.Step(Time.fixedDeltaTime);
            }
            Time.deltaTime = (float)dt;
            RunStarts();
            foreach (var b in Live()) { Send(b, "Update"); }
            foreach (var c in s_coroutines.ToArray())
            {
                if (!c.m_done && c.Ready) { c.Step(); }
            }
            s_coroutines.RemoveAll(c => c.m_done);
            foreach (var cam in s_objects.ToArray())
            {
                if (!cam.activeInHierarchy || cam.GetComponent<Camera>() == null) { continue; }
                foreach (var b in cam.m_components.OfType<MonoBehaviour>().ToArray())
                {
                    if (b.m_enabled) { Send(b, "OnRenderImage", s_source, s_destination); }
                }
            }
            for (int i = 0; i < s_pendingDestroy.Count; i++) { DestroyNow(s_pendingDestroy[i]); }
            s_pendingDestroy.Clear();
        }

        private static IEnumerable<MonoBehaviour> Live() =>
            s_behaviours.ToArray().Where(b => b.m_started && b.m_enabled && !b.m_destroyed && b.gameObject.activeInHierarchy);

        private static void RunStarts()
        {
            foreach (var b in s_behaviours.ToArray())
            {
                if (!b.m_started && b.m_awoken && b.m_enabled && !b.m_destroyed && b.gameObject.activeInHierarchy)
                {
                    b.m_started = true;
                    Send(b, "Start");
                }
            }
        }

        internal static void LogException(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null) { e = t.InnerException; }
            Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        /// <summary>Finds a message by name on the type or a base type, private ones included.</summary>
        private static MethodInfo Find(Type type, string message, int argc)
        {
            if (s_messages.TryGetValue((type, message), out var found)) { return found; }
            for (var t = type; t != null && t != typeof(Component); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == argc);
                if (found != null) { break; }
            }
            s_messages[(type, message)] = found;
            return found;
        }

        internal static void Send(Component target, string message, params object[] args)
        {
            var method = Find(target.GetType(), message, args.Length);
            if (method == null || target.m_destroyed) { return; }
            try { method.Invoke(target, args); }
            catch (Exception e) { LogException(e); }
        }

        /// <summary>Sends a message to every awake behaviour on the object, disabled ones too.</summary>
        internal static void SendToObject(GameObject go, string message, object arg)
        {
            foreach (var c in go.m_components.ToArray())
            {
                if (c is MonoBehaviour b && b.m_awoken) { Send(b, message, arg); }
            }
        }

        /// <summary>Awake once, then OnEnable (never while its Awake runs) unless it already ran without an OnDisable since.</summary>
        internal static void Wake(Component c)
        {
            if (c.m_destroyed || c.m_waking) { return; }
            if (!c.m_awoken)
            {
                c.m_awoken = c.m_waking = true;
                Send(c, "Awake");
                c.m_waking = false;
            }
            if (c is Behaviour b && b.m_enabled && !b.m_live && c.gameObject.activeInHierarchy)
            {
                b.m_live = true;
                Send(c, "OnEnable");
            }
        }

        /// <summary>OnDisable, if OnEnable ran since the last one.</summary>
        internal static void Sleep(Component c)
        {
            if (c is Behaviour b && b.m_live)
            {
                b.m_live = false;
                Send(c, "OnDisable");
            }
        }

        /// <summary>Wakes what is newly active (a moved object may not have woken yet), or disables.</summary>
        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            if (go.activeInHierarchy) { Activate(go); }
            else if (wasActive) { Deactivate(go); }
        }

        /// <summary>Awake and OnEnable, parents before children.</summary>
        internal static void Activate(GameObject go)
        {
            if (!go.m_activeSelf || go.m_destroyed) { return; }
            foreach (var c in go.m_components.ToArray()) { Wake(c); }
            foreach (var child in go.transform.m_children.ToArray()) { Activate(child.gameObject); }
        }

        private static void Deactivate(GameObject go)
        {
            if (!go.m_activeSelf) { return; }
            foreach (var c in go.m_components.ToArray())
            {
                Sleep(c);
                if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); }
            }
            foreach (var child in go.transform.m_children.ToArray()) { Deactivate(child.gameObject); }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) { return; }
            if (obj is Component c && !(c is Transform))
            {
                Sleep(c);
                if (c.m_awoken) { Send(c, "OnDestroy"); }
                Forget(c);
                c.gameObject.m_components.Remove(c);
                return;
            }
            // Destroying a Transform reaches this line and destroys its whole game object in this
            // stub, unlike Unity, which refuses to destroy a Transform and logs an error.
            var go = obj as GameObject ?? ((Component)obj).gameObject;
            if (go.activeInHierarchy) { Deactivate(go); }
            DestroyTree(go);
            go.transform.m_parent?.m_children.Remove(go.transform);
            go.transform.m_parent = null;
        }

        private static void DestroyTree(GameObject go)
        {
            if (go.m_destroyed) { return; }
            foreach (var c in go.m_components.ToArray())
            {
                if (c.m_awoken) { Send(c, "OnDestroy"); }
            }
            go.m_destroyed = true;
            foreach (var c in go.m_components) { Forget(c); }
            s_objects.Remove(go);
            foreach (var child in go.transform.m_children.ToArray()) { DestroyTree(child.gameObject); }
        }

        private static void Forget(Component c)
        {
            c.m_destroyed = true;
            if (c is MonoBehaviour mb)
            {
                s_behaviours.Remove(mb);
                mb.StopAllCoroutines();
            }
        }
    }

    /// <summary>Copies a hierarchy with its components; references into the original point into the copy.</summary>
    internal static class Cloner
    {
        private static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        internal static T Instantiate<T>(T original, Vector3 position) where T : Object
        {
            var source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var copy = CloneTree(source, map);
            copy.name = source.name + "(Clone)";
            copy.transform.localPosition = position;
            foreach (var pair in map.ToArray())
            {
                if (pair.Key is Component from && !(from is Transform)) { CopyFields(from, (Component)pair.Value, map); }
            }
            if (copy.activeInHierarchy) { EngineLoop.Activate(copy); }
            return original is GameObject ? (T)(object)copy : (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name) { layer = source.layer, tag = source.tag };
            copy.m_activeSelf = source.m_activeSelf;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localEulerAngles = source.transform.localEulerAngles;
            copy.transform.localScale = source.transform.localScale;
            foreach (var c in source.m_components)
            {
                if (c is Transform) { continue; }
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.AttachRaw(cc);
                if (c is Behaviour b) { ((Behaviour)cc).m_enabled = b.m_enabled; }
                map[c] = cc;
            }
            foreach (var child in source.transform.m_children)
            {
                var childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.m_parent = copy.transform;
                copy.transform.m_children.Add(childCopy.transform);
            }
            return copy;
        }

        private static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            foreach (var f in Fields(from.GetType())) { f.SetValue(to, Remap(f.GetValue(from), map)); }
        }

        /// <summary>
        /// Serialized fields: for scripts, public or [SerializeField] ones that are not delegates; for
        /// engine components, their own state that is not marked [NonSerialized].
        /// </summary>
        private static FieldInfo[] Fields(Type type)
        {
            if (s_fields.TryGetValue(type, out var fields)) { return fields; }
            var list = new List<FieldInfo>();
            for (var t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) { continue; }
                    if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) { continue; }
                    list.Add(f);
                }
            }
            return s_fields[type] = list.ToArray();
        }

        private static object Remap(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
                case Array array:
                    var newArray = (Array)array.Clone();
                    for (int i = 0; i < array.Length; i++) { newArray.SetValue(Remap(array.GetValue(i), map), i); }
                    return newArray;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) { newList.Add(Remap(item, map)); }
                    return newList;
            }
            var type = value.GetType();
            // Fields that hold other class instances are shared between the original and the copy
            // here, unlike Unity, which gives each copy its own instance of a [Serializable]
            // class.
            if (!type.IsValueType || type.IsPrimitive || type.IsEnum || type.Assembly == typeof(Object).Assembly) { return value; }
            var boxed = RuntimeHelpers.GetObjectValue(value);
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                f.SetValue(boxed, Remap(f.GetValue(boxed), map));
            }
            return boxed;
        }
    }
}
