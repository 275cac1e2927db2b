/*
 * Stand-in for the Unity engine (UnityEngine, UnityEngine.SceneManagement). Not the engine: a plain
 * player loop with only the members the game's scripts call, behaving as Unity does where they rely
 * on it (object tree, lifecycle order, coroutines, Invoke, SendMessage, Instantiate, Destroy, scene
 * loading, PlayerPrefs, Resources, WWW). The host (example/) registers the scene builders and prefabs
 * and runs the frames through EngineHost. What the game shows is printed, one line each: every change
 * of a Text and every object shown or hidden.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>The host's side of the stand-in: scenes, prefabs, the frame loop and the printed screen.</summary>
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<KeyValuePair<float, KeyValuePair<MonoBehaviour, string>>> invokes = new List<KeyValuePair<float, KeyValuePair<MonoBehaviour, string>>>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        internal static readonly Dictionary<string, Object> prefabs = new Dictionary<string, Object>();
        internal static bool building;
        internal static int pendingLevel = -1;
        static readonly object printLock = new object();

        /// <summary>Where the printed screen goes; Console by default.</summary>
        public static Action<string> Output = Console.WriteLine;
        public static readonly List<string> Errors = new List<string>();
        public static int loadedLevel = -1;

        public static void Print(string line)
        {
            lock (printLock) { Output(line); }
        }

        public static void RegisterScene(int index, Action build) { scenes[index] = build; }

        public static void RegisterPrefab(string path, Object prefab)
        {
            GameObject go = prefab is Component c ? c.gameObject : (GameObject)prefab;
            foreach (GameObject g in go.Tree()) { g.isPrefab = true; objects.Remove(g); }
            prefabs[path] = go;
        }

        /// <summary>Destroys the scene (all but the DontDestroyOnLoad objects) and builds scene n.</summary>
        public static void LoadLevelNow(int level)
        {
            pendingLevel = -1;
            foreach (GameObject go in objects.ToList())
            {
                if (go.transform.parent == null && !go.ddol && !go.destroyed) Object.DestroyNow(go);
            }
            if (!scenes.ContainsKey(level)) throw new InvalidOperationException("no scene " + level);
            loadedLevel = level;
            building = true;
            try { scenes[level](); }
            finally { building = false; }
            foreach (GameObject go in objects.ToList())
            {
                if (go.activeInHierarchy) foreach (Component c in go.components.ToList()) c.Wake();
            }
        }

        /// <summary>One frame: Start, Update, coroutines, Invoke, LateUpdate, then destroys and a pending level load.</summary>
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            List<MonoBehaviour> live = LiveBehaviours();
            foreach (MonoBehaviour m in live)
            {
                if (!m.started && m.Alive()) { m.started = true; m.Call("Start"); }
            }
            foreach (MonoBehaviour m in live) if (m.started && m.Alive()) m.Call("Update");
            foreach (Coroutine co in coroutines.ToList()) co.Step();
            coroutines.RemoveAll(co => co.finished);
            foreach (var inv in invokes.Where(i => i.Key <= Time.time).ToList())
            {
                invokes.Remove(inv);
                if (inv.Value.Key != null) inv.Value.Key.Call(inv.Value.Value);
            }
            foreach (MonoBehaviour m in live) if (m.started && m.Alive()) m.Call("LateUpdate");
            Input.EndFrame();
            foreach (Object o in destroyQueue.ToList()) Object.DestroyNow(o);
            destroyQueue.Clear();
            if (pendingLevel >= 0) LoadLevelNow(pendingLevel);
        }

        static List<MonoBehaviour> LiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in objects.ToList())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components) if (c is MonoBehaviour m && m.awoken) list.Add(m);
            }
            return list;
        }

        /// <summary>Every live object of the scene with that name, active or not, in creation order.</summary>
        public static List<GameObject> FindAll(string name)
        {
            return objects.Where(g => !g.destroyed && g.name == name).ToList();
        }

        /// <summary>Calls OnApplicationQuit on every live component, as the player does when it closes.</summary>
        public static void Quit()
        {
            foreach (GameObject go in objects.ToList())
                foreach (Component c in go.components.ToList()) c.Call("OnApplicationQuit");
        }

        internal static void Error(string text)
        {
            lock (printLock) { Errors.Add(text); }
            Print("[error] " + text);
        }

        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> methodCache = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name)
        {
            var key = new KeyValuePair<Type, string>(type, name);
            lock (methodCache)
            {
                if (methodCache.TryGetValue(key, out MethodInfo found)) return found;
                MethodInfo method = null;
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(mi => mi.Name == name);
                }
                methodCache[key] = method;
                return method;
            }
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public enum KeyCode { None, Backspace, Tab, Return, Escape, Space, Mouse0, Mouse1 }

    public class Object
    {
        string objectName;
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
            if (aNull || bNull) return aNull == bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return o != null; }

        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }

        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

        public override string ToString() { return name; }

        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent); }

        public static Object Instantiate(Object original) { return Clone(original, null); }

        public static Object Instantiate(Object original, Transform parent) { return Clone(original, parent); }

        public static void Destroy(Object obj)
        {
            if (obj != null && !EngineHost.destroyQueue.Contains(obj)) EngineHost.destroyQueue.Add(obj);
        }

        public static void DestroyImmediate(Object obj) { if (obj != null) DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            // A target below the root marks its whole root here, so the parent and every sibling
            // also survive a scene load. Unity keeps only root objects this way and just logs a
            // warning for a child.
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            while (go.transform.parent != null) go = go.transform.parent.gameObject;
            go.ddol = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in EngineHost.objects)
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (go is T g) return g;
                T c = go.GetComponent<T>();
                if (c != null) return c;
            }
            return null;
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is Component comp)
            {
                comp.Call("OnDestroy");
                comp.destroyed = true;
                comp.gameObject.components.Remove(comp);
                EngineHost.coroutines.RemoveAll(co => co.owner == comp);
                return;
            }
            GameObject go = (GameObject)obj;
            List<GameObject> tree = go.Tree();
            foreach (GameObject g in tree)
                foreach (Component c in g.components.ToList()) if (c.awoken) c.Call("OnDestroy");
            if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
            foreach (GameObject g in tree)
            {
                g.destroyed = true;
                foreach (Component c in g.components) c.destroyed = true;
                EngineHost.objects.Remove(g);
            }
            EngineHost.coroutines.RemoveAll(co => co.owner.destroyed);
        }

        static Object Clone(Object original, Transform parent)
        {
            GameObject source = original is Component oc ? oc.gameObject : (GameObject)original;
            var map = new Dictionary<Object, Object>();
            GameObject root = CloneTree(source, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            }
            if (parent != null) root.transform.SetParent(parent, false);
            if (!EngineHost.building && root.activeInHierarchy)
            {
                foreach (GameObject g in root.Tree()) foreach (Component c in g.components.ToList()) c.Wake();
            }
            if (original is Component) return map[original];
            return root;
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name);
            copy.activeSelfValue = source.activeSelf;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localScale = source.transform.localScale;
            ((RectTransform)copy.transform).sizeDelta = ((RectTransform)source.transform).sizeDelta;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                Component made = copy.AddComponentUnawake(c.GetType());
                if (c is Behaviour b) ((Behaviour)made).enabledValue = b.enabled;
                map[c] = made;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.parentValue = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        static readonly Type[] engineBases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour) };

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && !engineBases.Contains(t); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), false);
                    // Public readonly fields pass this test and are copied into the clone, while
                    // Unity does not serialize readonly fields.
                    if (!engineType && (!serialized || f.IsDefined(typeof(NonSerializedAttribute), false))) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is Events.UnityEvent ev) return ev.CloneFor(map);
            if (value is Array array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Remap(array.GetValue(i), map), i);
                return copy;
            }
            // Any other reference is handed to the copy as it is, such as a List, a plain
            // serializable class or an array of non-engine values. The clone then shares it with
            // the original, while Unity gives the clone its own deserialized copy.
            return value;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool isPrefab;
        internal bool ddol;
        public bool isStatic;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            var t = new RectTransform();
            t.go = this;
            components.Add(t);
            EngineHost.objects.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }

        public bool activeSelf { get { return activeSelfValue; } }

        public bool activeInHierarchy
        {
            get { return !destroyed && activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public string Path()
        {
            return transform.parent == null ? name : transform.parent.gameObject.Path() + "/" + name;
        }

        internal List<GameObject> Tree()
        {
            var list = new List<GameObject> { this };
            foreach (Transform child in transform.children.ToList()) list.AddRange(child.gameObject.Tree());
            return list;
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            if (!isPrefab && !EngineHost.building) EngineHost.Print((value ? "[show] " : "[hide] ") + Path());
            ActivationChanged(was);
        }

        internal void ActivationChanged(bool was)
        {
            bool now = activeInHierarchy;
            if (was == now || isPrefab || EngineHost.building) return;
            foreach (GameObject g in Tree())
            {
                if (!g.activeSelfValue) continue;
                foreach (Component c in g.components.ToList())
                {
                    if (now) { if (!c.awoken) c.Wake(); else if (c is Behaviour b && b.enabled) c.Call("OnEnable"); }
                    else if (c.awoken)
                    {
                        if (c is MonoBehaviour m) m.StopAllCoroutines();
                        c.Call("OnDisable");
                    }
                }
            }
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }

        public T GetComponentInChildren<T>()
        {
            // Tree includes inactive children, so a component on an inactive child can be returned
            // here. Unity's GetComponentInChildren without includeInactive skips inactive objects.
            foreach (GameObject g in Tree()) { T c = g.GetComponent<T>(); if (c != null) return c; }
            return default(T);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            Component c = AddComponentUnawake(type);
            if (!EngineHost.building && !isPrefab && activeInHierarchy) c.Wake();
            return c;
        }

        internal Component AddComponentUnawake(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            return c;
        }

        public static GameObject Find(string name)
        {
            // The name is compared whole, so a name with '/' is not read as a hierarchy path,
            // unlike Unity's GameObject.Find.
            return EngineHost.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        /// <summary>
        /// options is never read, so a message that no component receives passes silently even with
        /// RequireReceiver, where Unity logs an error.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!activeInHierarchy) return;
            foreach (Component c in components.ToList())
            {
                MethodInfo m = EngineHost.FindMethod(c.GetType(), methodName);
                if (m == null) continue;
                c.Invoke(m, m.GetParameters().Length == 0 ? new object[0] : new[] { value });
            }
        }

        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public override string name { get { return go.name; } set { go.name = value; } }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { go.SendMessage(methodName, value, options); }

        internal void Wake()
        {
            if (awoken || destroyed) return;
            awoken = true;
            Call("Awake");
            if (!(this is Behaviour b) || b.enabled) Call("OnEnable");
        }

        internal bool Alive() { return !destroyed && go.activeInHierarchy && (!(this is Behaviour b) || b.enabled); }

        internal void Call(string methodName, object arg = null)
        {
            MethodInfo m = EngineHost.FindMethod(GetType(), methodName);
            if (m != null) Invoke(m, m.GetParameters().Length == 0 ? new object[0] : new[] { arg });
        }

        internal object Invoke(MethodInfo m, object[] args)
        {
            try { return m.Invoke(this, args); }
            catch (TargetInvocationException e)
            {
                EngineHost.Error(GetType().Name + "." + m.Name + ": " + e.InnerException);
                return null;
            }
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (awoken && go.activeInHierarchy) Call(value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled { get { return enabled && go.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                EngineHost.Error("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            co.Step();
            if (!co.finished) EngineHost.coroutines.Add(co);
            return co;
        }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = EngineHost.FindMethod(GetType(), methodName);
            var routine = (IEnumerator)Invoke(m, m.GetParameters().Length == 0 ? new object[0] : new[] { value });
            return routine == null ? null : StartCoroutine(routine);
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in EngineHost.coroutines.Where(c => c.owner == this)) co.finished = true;
        }

        public void Invoke(string methodName, float time)
        {
            EngineHost.invokes.Add(new KeyValuePair<float, KeyValuePair<MonoBehaviour, string>>(Time.time + time, new KeyValuePair<MonoBehaviour, string>(this, methodName)));
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        internal bool finished;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

        internal void Step()
        {
            if (finished) return;
            if (owner.destroyed || !owner.gameObject.activeInHierarchy) { finished = true; return; }
            // Only a WWW is waited on. Any other yielded value resumes the routine on the next
            // frame, including a nested Coroutine or IEnumerator, which Unity waits on until it
            // finishes.
            if (routine.Current is WWW www && !www.isDone) return;
            try { if (!routine.MoveNext()) finished = true; }
            catch (Exception e)
            {
                finished = true;
                EngineHost.Error(owner.GetType().Name + " coroutine: " + e);
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return parentValue; } set { SetParent(value); } }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        public Vector3 lossyScale
        {
            get { return parentValue == null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale); }
        }

        public Vector3 position
        {
            get { return parentValue == null ? localPosition : parentValue.position + Vector3.Scale(parentValue.lossyScale, localPosition); }
            set
            {
                if (parentValue == null) { localPosition = value; return; }
                Vector3 s = parentValue.lossyScale;
                Vector3 d = value - parentValue.position;
                localPosition = new Vector3(s.x == 0 ? d.x : d.x / s.x, s.y == 0 ? d.y : d.y / s.y, s.z == 0 ? d.z : d.z / s.z);
            }
        }

        public void SetParent(Transform newParent) { SetParent(newParent, true); }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            bool was = gameObject.activeInHierarchy;
            Vector3 world = position;
            if (parentValue != null) parentValue.children.Remove(this);
            parentValue = newParent;
            if (newParent != null) newParent.children.Add(this);
            if (worldPositionStays) position = world;
            gameObject.ActivationChanged(was);
        }

        public void SetAsLastSibling()
        {
            if (parentValue == null) return;
            parentValue.children.Remove(this);
            parentValue.children.Add(this);
        }

        public void SetAsFirstSibling()
        {
            if (parentValue == null) return;
            parentValue.children.Remove(this);
            parentValue.children.Insert(0, this);
        }

        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        public Rect rect { get { return new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y); } }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Input
    {
        static readonly bool[] buttons = new bool[3];
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }

        public static bool GetMouseButton(int button) { return buttons[button]; }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }

        /// <summary>Host: presses or releases a mouse button.</summary>
        public static void SetMouseButton(int button, bool pressed) { buttons[button] = pressed; }

        /// <summary>Host: a key goes down and is held for the next frame.</summary>
        public static void PressKey(KeyCode key) { down.Add(key); held.Add(key); }

        /// <summary>
        /// held is cleared with down, so GetKey reports a key only in the frame after PressKey.
        /// Unity's GetKey stays true for as long as the key is held.
        /// </summary>
        internal static void EndFrame() { down.Clear(); held.Clear(); }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    public static class Handheld
    {
        public static void Vibrate() { EngineHost.Print("[vibrate]"); }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get; set; } = Environment.MachineName;
    }

    public static class Application
    {
        public static string version { get; set; } = "1.0";
        public static bool isEditor { get; set; }
        public static bool isPlaying { get; set; } = true;

        public static void LoadLevel(int index) { EngineHost.pendingLevel = index; }

        public static void OpenURL(string url) { EngineHost.Print("[open url] " + url); }
    }

    public static class Debug
    {
        public static void Log(object message) { EngineHost.Print(message == null ? "Null" : message.ToString()); }
        public static void LogError(object message) { EngineHost.Print("[log error] " + message); }
    }

    /// <summary>Kept in a file per device, as on a phone. TAVLA_PREFS_DIR sets the folder.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string device;

        static string FilePath()
        {
            string dir = Environment.GetEnvironmentVariable("TAVLA_PREFS_DIR");
            if (string.IsNullOrEmpty(dir)) dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tavla-prefs");
            Directory.CreateDirectory(dir);
            return System.IO.Path.Combine(dir, SystemInfo.deviceUniqueIdentifier + ".prefs");
        }

        static Dictionary<string, string> Values()
        {
            if (values == null || device != SystemInfo.deviceUniqueIdentifier)
            {
                device = SystemInfo.deviceUniqueIdentifier;
                values = new Dictionary<string, string>();
                string file = FilePath();
                if (File.Exists(file))
                {
                    foreach (string line in File.ReadAllLines(file))
                    {
                        int eq = line.IndexOf('=');
                        if (eq > 0) values[line.Substring(0, eq)] = line.Substring(eq + 1);
                    }
                }
            }
            return values;
        }

        static void Save() { File.WriteAllLines(FilePath(), Values().Select(p => p.Key + "=" + p.Value)); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            // Every value is stored as text, so a key set with SetString("5") reads back as 5
            // here, where Unity returns the default for a key of another type. Each Set also
            // writes the file at once, rather than on Save or quit as Unity does.
            return Values().TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue;
        }

        public static void SetInt(string key, int value) { Values()[key] = value.ToString(); Save(); }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values().TryGetValue(key, out string v) ? v : defaultValue;
        }

        public static void SetString(string key, string value) { Values()[key] = value; Save(); }

        public static bool HasKey(string key) { return Values().ContainsKey(key); }

        public static void DeleteKey(string key) { if (Values().Remove(key)) Save(); }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public static class Resources
    {
        /// <summary>Files come from Resources/ beside the program; prefabs from what the host registered.</summary>
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(TextAsset))
            {
                string dir = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");
                string file = Directory.Exists(System.IO.Path.GetDirectoryName(System.IO.Path.Combine(dir, path)))
                    ? Directory.GetFiles(System.IO.Path.GetDirectoryName(System.IO.Path.Combine(dir, path)), System.IO.Path.GetFileName(path) + ".*").FirstOrDefault()
                    : null;
                return file == null ? null : (T)(Object)new TextAsset { text = File.ReadAllText(file), name = path };
            }
            Object prefab = Load(path);
            if (prefab == null || prefab is T) return (T)prefab;
            return ((GameObject)prefab).GetComponent<T>();
        }

        public static Object Load(string path)
        {
            return EngineHost.prefabs.TryGetValue(path, out Object prefab) ? prefab : null;
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Newtonsoft also fills public properties and types without Serializable, while Unity's
        /// JsonUtility fills only serialized fields.
        /// </summary>
        public static T FromJson<T>(string json) { return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json); }
    }

    public sealed class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }

        public void AddField(string fieldName, int value) { AddField(fieldName, value.ToString()); }
    }

    /// <summary>Real HTTP in the background. TAVLA_API_URL (default http://127.0.0.1:8480) replaces the
    /// scheme and host of every URL, so no run reaches the hosts that the code names.</summary>
    public class WWW
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        volatile bool done;
        public string url { get; private set; }
        public string text { get; private set; } = string.Empty;
        public string error { get; private set; }
        public byte[] bytes { get; private set; } = new byte[0];
        public bool isDone { get { return done; } }

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            this.url = Redirect(url);
            Task.Run(async () =>
            {
                try
                {
                    HttpResponseMessage response = form == null
                        ? await client.GetAsync(this.url)
                        : await client.PostAsync(this.url, new FormUrlEncodedContent(form.fields));
                    bytes = await response.Content.ReadAsByteArrayAsync();
                    text = System.Text.Encoding.UTF8.GetString(bytes);
                    if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
                catch (Exception e) { error = e.Message; }
                done = true;
            });
        }

        public static string Redirect(string url)
        {
            string target = Environment.GetEnvironmentVariable("TAVLA_API_URL");
            if (string.IsNullOrEmpty(target)) target = "http://127.0.0.1:8480";
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) ? target.TrimEnd('/') + uri.PathAndQuery : url;
        }

        /// <summary>
        /// Only a PNG header's width and height are copied, and no pixels are decoded. Any other
        /// data, a JPEG included, leaves the texture unchanged, while Unity decodes both PNG and
        /// JPEG into it.
        /// </summary>
        public void LoadImageIntoTexture(Texture2D texture)
        {
            byte[] b = bytes;
            if (b.Length > 24 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                texture.width = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
                texture.height = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
            }
        }
    }

    public enum TextureFormat { RGB24, RGBA32, ARGB32, DXT1 }

    public class Texture2D : Object
    {
        public int width, height;

        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>
        /// format and mipChain are ignored here.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;

        /// <summary>
        /// pivot is ignored, so the sprite keeps no pivot, unlike Unity's Sprite.Create.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, name = "sprite " + texture.width + "x" + texture.height };
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;

        public void Play() { EngineHost.Print("[sound] " + (clip == null ? "none" : clip.name)); }
    }

    public class Camera : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    public static class Mathf
    {
        public static float Abs(float f) { return Math.Abs(f); }
        public static int Abs(int i) { return Math.Abs(i); }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero { get { return new Vector2(0f, 0f); } }
        public static Vector2 one { get { return new Vector2(1f, 1f); } }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
        public static Vector2 operator *(float d, Vector2 a) { return a * d; }
        public static Vector2 operator /(Vector2 a, float d) { return new Vector2(a.x / d, a.y / d); }
        /// <summary>
        /// The test is exact here, while Unity's Vector2 == also counts vectors that differ by a
        /// tiny amount as equal.
        /// </summary>
        public static bool operator ==(Vector2 a, Vector2 b) { return a.x == b.x && a.y == b.y; }
        public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }

        public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
        {
            t = Math.Max(0f, Math.Min(1f, t));
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }

        public static float Distance(Vector2 a, Vector2 b) { return (float)Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y)); }

        public override bool Equals(object o) { return o is Vector2 v && v == this; }
        public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode(); }
        public override string ToString() { return "(" + x + ", " + y + ")"; }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y) { this.x = x; this.y = y; z = 0f; }
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator *(float d, Vector3 a) { return a * d; }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
        /// <summary>
        /// The test is exact here, while Unity's Vector3 == also counts vectors that differ by a
        /// tiny amount as equal.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

        public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }

        public override bool Equals(object o) { return o is Vector3 v && v == this; }
        public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode(); }
        public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
        public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }

        public override string ToString() { return "RGBA(" + r + ", " + g + ", " + b + ", " + a + ")"; }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static implicit operator Color32(Color c)
        {
            return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        }

        public static implicit operator Color(Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }

        static byte ToByte(float f) { return (byte)Math.Round(Math.Max(0f, Math.Min(1f, f)) * 255f); }

        public static Color32 Lerp(Color32 a, Color32 b, float t)
        {
            t = Math.Max(0f, Math.Min(1f, t));
            return new Color32((byte)(a.r + (b.r - a.r) * t), (byte)(a.g + (b.g - a.g) * t), (byte)(a.b + (b.b - a.b) * t), (byte)(a.a + (b.a - a.a) * t));
        }
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex) { Application.LoadLevel(sceneBuildIndex); }
    }
}
