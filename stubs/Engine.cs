// Stand-in for the engine's player loop (UnityEngine): the frame runner the host drives, messages by
// name, destroys, Instantiate's copy, coroutines and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>The host's handle on the engine: registers scenes and runs frames.</summary>
    public static class Engine
    {
        public const float FrameSeconds = 0.02f;

        /// <summary>Builders of the scenes, by name; SceneManager.LoadScene runs one.</summary>
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();

        public static bool QuitRequested { get; internal set; }

        /// <summary>The objects with no parent, in the order they were made.</summary>
        public static GameObject[] Roots => objects.Where(o => o.transform.parent == null).ToArray();

        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<(Object obj, float due)> destroyQueue = new List<(Object, float)>();
        static readonly List<Component> deferred = new List<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static int deferDepth;
        static float fixedAccumulator;
        internal static string sceneToLoad;
        internal static string activeScene = "";

        /// <summary>Destroys everything and puts time, input, physics and the libraries back to their start.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
            objects.Clear();
            destroyQueue.Clear();
            deferred.Clear();
            coroutines.Clear();
            deferDepth = 0;
            fixedAccumulator = 0f;
            sceneToLoad = null;
            activeScene = "";
            QuitRequested = false;
            Time.Reset();
            Input.Reset();
            Physics2D.Reset();
            PlayerPrefs.Reset();
            DG.Tweening.DOTween.Clear();
            TigerForge.EventManager.Clear();
        }

        /// <summary>Runs one frame of FrameSeconds.</summary>
        public static void Frame()
        {
            Time.BeginFrame();
            Input.BeginFrame();
            RunStarts();
            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-5f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                float dt = Time.deltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Call("FixedUpdate");
                Physics2D.Step(Time.fixedDeltaTime);
                Time.deltaTime = dt;
                RunStarts();
            }
            Call("Update");
            RunStarts();
            RunCoroutines();
            RunStarts();
            Call("LateUpdate");
            EndOfFrame();
        }

        /// <summary>Runs frames for the given seconds of unscaled time.</summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.RoundToInt(seconds / FrameSeconds);
            for (int i = 0; i < frames && !QuitRequested; i++) Frame();
        }

        static void Call(string message)
        {
            foreach (Behaviour b in AllBehaviours())
                if (b.started && b.enabledValue && !b.destroyed && b.gameObject.activeInHierarchy) Send(b, message);
        }

        static List<Behaviour> AllBehaviours()
        {
            var list = new List<Behaviour>();
            foreach (GameObject go in objects.ToArray())
                foreach (Component c in go.components)
                    if (c is Behaviour b) list.Add(b);
            return list;
        }

        static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (Behaviour b in AllBehaviours())
                {
                    if (b.started || !b.awoken || !b.enabledValue || b.destroyed || !b.gameObject.activeInHierarchy) continue;
                    b.started = true;
                    any = true;
                    Send(b, "Start");
                }
            }
        }

        internal static void Send(Component target, string message, object arg = null)
        {
            MethodInfo m = FindMethod(target.GetType(), message);
            if (m == null) return;
            try
            {
                m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError($"{e.InnerException.GetType().Name}: {e.InnerException.Message}\n{e.InnerException.StackTrace}");
            }
        }

        static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            MethodInfo m = null;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length <= 1);
            methods[(type, name)] = m;
            return m;
        }

        // ---------- lifecycle ----------

        internal static void ComponentAdded(Component c)
        {
            if (deferDepth > 0) deferred.Add(c);
            else if (c.gameObject.activeInHierarchy) Awaken(c);
        }

        static void Awaken(Component c)
        {
            if (!(c is Behaviour b) || b.awoken || b.destroyed) return;
            b.awoken = true;
            Send(b, "Awake");
            if (b.enabledValue && !b.destroyed && b.gameObject.activeInHierarchy) Send(b, "OnEnable");
        }

        /// <summary>Objects made inside a deferred block get Awake only when the outermost block ends.</summary>
        public static void BeginDefer() => deferDepth++;

        public static void EndDefer()
        {
            if (--deferDepth > 0) return;
            Component[] pending = deferred.ToArray();
            deferred.Clear();
            foreach (Component c in pending)
                if (!c.destroyed && c.gameObject.activeInHierarchy) Awaken(c);
        }

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is Behaviour b) || b.destroyed) continue;
                if (nowActive)
                {
                    if (deferDepth > 0) continue;
                    if (!b.awoken) Awaken(b);
                    else if (b.enabledValue) Send(b, "OnEnable");
                }
                else if (b.awoken && b.enabledValue)
                {
                    Send(b, "OnDisable");
                    StopCoroutines(b);
                }
            }
            // A child that is inactive itself stays inactive either way.
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) ActivationChanged(child.gameObject, nowActive);
        }

        internal static void ScheduleDestroy(Object obj, float delay) => destroyQueue.Add((obj, Time.time + delay));

        internal static void DestroyNow(Object obj)
        {
            // A Transform passed here is silently ignored, whereas Unity logs an error for an
            // attempt to destroy a Transform.
            if (obj == null) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                bool active = go.activeInHierarchy;
                foreach (Component c in go.components.ToArray()) DestroyComponent(c, active);
                go.transform.parentValue?.children.Remove(go.transform);
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Component comp && !(obj is Transform))
            {
                DestroyComponent(comp, comp.gameObject.activeInHierarchy);
                comp.gameObject.components.Remove(comp);
            }
            else if (!(obj is Transform)) obj.destroyed = true; // an asset: a mesh, a material
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c is Behaviour b && b.awoken)
            {
                if (active && b.enabledValue) Send(b, "OnDisable");
                Send(b, "OnDestroy");
                StopCoroutines(b);
            }
            c.destroyed = true;
        }

        static void EndOfFrame()
        {
            foreach (var item in destroyQueue.ToArray())
            {
                if (item.due > Time.time + 1e-4f) continue;
                destroyQueue.Remove(item);
                DestroyNow(item.obj);
            }
            if (sceneToLoad != null)
            {
                string name = sceneToLoad;
                sceneToLoad = null;
                LoadSceneNow(name);
            }
        }

        static void LoadSceneNow(string name)
        {
            if (!Scenes.TryGetValue(name, out Action build))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded: no builder registered");
                return;
            }
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null && !go.kept) DestroyNow(go);
            activeScene = name;
            BeginDefer();
            try { build(); }
            finally { EndDefer(); }
        }

        // ---------- coroutines ----------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            if (Step(co)) coroutines.Add(co);
            return co;
        }

        internal static void StopCoroutines(Behaviour owner) => coroutines.RemoveAll(co => co.owner == owner);

        // Advances the routine to its next yield; false when it has ended.
        static bool Step(Coroutine co)
        {
            if (!co.routine.MoveNext()) return false;
            // Only WaitForSeconds delays a routine here; any other yielded value, including a
            // nested IEnumerator or Coroutine that Unity would wait on, resumes the routine on the
            // next frame.
            co.resumeAt = co.routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0f;
            return true;
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (!coroutines.Contains(co)) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { coroutines.Remove(co); continue; }
                if (Time.time + 1e-4f < co.resumeAt) continue;
                if (!Step(co)) coroutines.Remove(co);
            }
        }

        // ---------- Instantiate ----------

        internal static T Clone<T>(T original, Transform parent, bool worldPose, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            BeginDefer();
            try
            {
                GameObject copy = CloneTree(source, map);
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
                copy.name = source.name + "(Clone)";
                if (parent != null)
                {
                    copy.transform.parentValue = parent;
                    parent.children.Add(copy.transform);
                }
                if (worldPose)
                {
                    copy.transform.position = position;
                    copy.transform.rotation = rotation;
                }
                foreach (Object o in map.Values)
                    if (o is Component c && !(c is Transform)) deferred.Add(c);
                return (T)map[original];
            }
            finally
            {
                EndDefer();
            }
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            go.activeSelfValue = source.activeSelfValue;
            if (source.transform is RectTransform) go.MakeRectTransform();
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components)
                if (!(c is Transform) && !c.destroyed) map[c] = go.AddComponentRaw(c.GetType());
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.parentValue = go.transform;
                go.transform.children.Add(childCopy.transform);
            }
            return go;
        }

        // Scripts copy their public and [SerializeField] fields; engine components copy all their
        // settings. References into the copied hierarchy point at the copies.
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool engine = from.GetType().Assembly == typeof(Object).Assembly;
            for (Type t = from.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
            {
                bool baseEngine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly) continue;
                    if (!engine && !baseEngine)
                    {
                        bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), false);
                        if (!serialized || typeof(Delegate).IsAssignableFrom(f.FieldType) || f.FieldType.IsInterface) continue;
                    }
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object copy) ? copy : o;
                case Array a:
                    Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(Remap(a.GetValue(i), map), i);
                    return na;
                case IList list when value.GetType().IsGenericType:
                    var nl = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) nl.Add(Remap(item, map));
                    return nl;
                default: return value;
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;

        internal static void BeginFrame()
        {
            unscaledDeltaTime = Engine.FrameSeconds;
            deltaTime = Engine.FrameSeconds * timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
        }
    }

    /// <summary>
    /// Only ten keys, and their numeric values are not Unity's KeyCode numbers; Unity's enum has
    /// many more keys.
    /// </summary>
    public enum KeyCode { None, Space, Escape, A, D, E, J, K, LeftArrow, RightArrow }

    /// <summary>Keys and mouse as the host sets them; Down and Up hold only on the frame of the change.</summary>
    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), prevHeld = new HashSet<KeyCode>();
        static HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static bool mouseHeld, mousePrev, mouseDown;

        public static Vector3 mousePosition { get; set; }

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed) held.Add(key); else held.Remove(key);
        }

        public static void SetMouseButton(bool pressed) => mouseHeld = pressed;

        internal static void BeginFrame()
        {
            down = new HashSet<KeyCode>(held.Except(prevHeld));
            up = new HashSet<KeyCode>(prevHeld.Except(held));
            prevHeld = new HashSet<KeyCode>(held);
            mouseDown = mouseHeld && !mousePrev;
            mousePrev = mouseHeld;
        }

        internal static void Reset()
        {
            held.Clear(); prevHeld.Clear(); down.Clear(); up.Clear();
            mouseHeld = mousePrev = mouseDown = false;
            mousePosition = Vector3.zero;
        }

        public static bool GetKey(KeyCode key) => prevHeld.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool anyKeyDown => down.Count > 0 || mouseDown;
        /// <summary>
        /// Only button 0 is modelled, so buttons 1 and 2, which Unity reports for right and middle
        /// clicks, always give false.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && mousePrev;
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
    }

    public static class Application
    {
        public static bool isPlaying => true;
        public static bool IsPlaying(Object obj) => true;
        public static int targetFrameRate { get; set; }
        /// <summary>
        /// Settable here and defaulting to the system temp folder, unlike Unity, where it is a
        /// read-only folder chosen per application.
        /// </summary>
        public static string persistentDataPath { get; set; } = System.IO.Path.GetTempPath();

        /// <summary>The Version of the game's build file (src/Game.csproj).</summary>
        public static string version
        {
            // Unity returns the version set in the player settings; this stub reads the
            // informational version of the assembly named Game, drops any '+' suffix, and gives an
            // empty string if there is none.
            get
            {
                Assembly game = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "Game");
                string v = game?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "";
                return v.Split('+')[0];
            }
        }

        public static void Quit() => Engine.QuitRequested = true;
    }

    public static class Screen
    {
        /// <summary>
        /// Only stored; unlike Unity, setting it has no effect on screen dimming.
        /// </summary>
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    /// <summary>
    /// Only four languages, unlike Unity's much longer list.
    /// </summary>
    public enum SystemLanguage { Belarusian, Russian, Turkish, Ukrainian }

    /// <summary>Preferences in one JSON file in persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedFrom;

        /// <summary>
        /// Unity keeps PlayerPrefs in a platform store such as the registry or a plist; this stub
        /// keeps string values in a JSON file, reloads them when persistentDataPath changes, and
        /// writes to disk only on Save.
        /// </summary>
        static string FilePath => System.IO.Path.Combine(Application.persistentDataPath, "playerprefs.json");

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = System.IO.File.Exists(FilePath)
                        ? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out string v) ? v : defaultValue;
        public static void SetString(string key, string value) => Values[key] = value;

        public static void Save()
        {
            System.IO.Directory.CreateDirectory(Application.persistentDataPath);
            System.IO.File.WriteAllText(FilePath, System.Text.Json.JsonSerializer.Serialize(Values));
        }

        internal static void Reset() => values = null;
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Built on System.Text.Json, which with these options writes public fields and public
        /// properties; Unity's JsonUtility writes public and [SerializeField] fields and skips
        /// properties, so output can differ.
        /// </summary>
        static readonly System.Text.Json.JsonSerializerOptions options = new System.Text.Json.JsonSerializerOptions { IncludeFields = true };

        public static string ToJson(object obj) => System.Text.Json.JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => System.Text.Json.JsonSerializer.Deserialize<T>(json, options);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message?.ToString() ?? "Null");
        /// <summary>
        /// The context object is ignored; in Unity it links the message to that object in the
        /// editor. Messages here go to the console, with a warning or error prefix for the other
        /// levels.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Console.WriteLine("warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.WriteLine("error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        /// <summary>
        /// Both draw methods do nothing, unlike Unity, which draws the ray or line in the Scene
        /// view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f) { }
    }

    /// <summary>Draws nothing.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only Single is defined; Unity's Additive mode is absent, and the two-argument LoadScene
    /// ignores its mode.
    /// </summary>
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>Loads at the end of the frame: see Engine.</summary>
        public static void LoadScene(string sceneName) => Engine.sceneToLoad = sceneName;
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadScene(sceneName);
        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };
    }
}
