// Stand-in for the Unity engine: the frame loop, messages, scenes, time, input and the host API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        const float Step = 1f / 60f;
        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static readonly List<GameObject> _objects = new List<GameObject>();
        internal static readonly List<Component> _all = new List<Component>();
        static readonly List<Object> _pendingDestroy = new List<Object>();
        static readonly List<KeyValuePair<string, Action>> _scenes = new List<KeyValuePair<string, Action>>();
        static readonly List<Invocation> _invokes = new List<Invocation>();
        static readonly Dictionary<(Type, string), MethodInfo[]> _methods = new Dictionary<(Type, string), MethodInfo[]>();
        static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();
        // Inside a frame or a scene load, Destroy and LoadLevel wait for the end of the frame.
        static bool _inFrame, _loading;
        static int? _pendingLoad;
        internal static int _loadedLevel = -1;
        internal static string _loadedLevelName = "";
        internal static string _prefsFile = "PlayerPrefs.txt";

        class Invocation { public MonoBehaviour target; public string name; public float time; }

        // ---- host API ----
        public static bool quit;
        public static Touch[] touches = new Touch[0];
        public static Vector3 mousePosition;
        public static bool mouseButton;
        public static int ExceptionCount;
        public static List<string> Errors = new List<string>();
        public static event Action<string> Logged;
        // The way the device is held; Screen.orientation follows only when the game sets it.
        public static DeviceOrientation deviceOrientation = DeviceOrientation.LandscapeLeft;
        // GUI buttons drawn in the last frame's OnGUI, and the text of one to tap in the next.
        public static readonly List<string> guiButtons = new List<string>();
        public static string guiClick;

        static readonly HashSet<KeyCode> _keysPending = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> _keysDown = new HashSet<KeyCode>();
        internal static bool _mouseHeld, _mouseDown, _mouseUp;
        internal static Vector3 _mousePosition;

        public static void Reset(string prefsFile)
        {
            _pendingDestroy.Clear();
            _loading = true;
            foreach (GameObject go in _objects.Where(o => o.transform.parent == null).ToArray()) DestroyNow(go);
            ProcessDestroy();
            _pendingLoad = null;
            foreach (Component c in _all) c._destroyed = true;
            foreach (GameObject go in _objects) go._destroyed = true;
            _objects.Clear(); _all.Clear(); _pendingDestroy.Clear(); _invokes.Clear(); _scenes.Clear();
            _loadedLevel = -1; _loadedLevelName = ""; _inFrame = _loading = false;
            Time._Reset();
            // Each run draws the same random sequence, as time is simulated too.
            Random._random = new System.Random(0);
            touches = new Touch[0]; mousePosition = Vector3.zero; mouseButton = false;
            _keysPending.Clear(); _keysDown.Clear(); _mouseHeld = _mouseDown = _mouseUp = false; _mousePosition = Vector3.zero;
            quit = false; ExceptionCount = 0; Errors = new List<string>();
            deviceOrientation = DeviceOrientation.LandscapeLeft; Screen.orientation = ScreenOrientation.LandscapeLeft; guiClick = null;
            Physics._contacts.Clear();
            Social._Reset();
            _prefsFile = prefsFile;
            PlayerPrefs._values = null;
        }

        public static void RegisterScene(string name, Action build) { _scenes.Add(new KeyValuePair<string, Action>(name, build)); }

        public static GameObject NewPrefab(string name) { return new GameObject(name, true); }

        public static void PressKey(KeyCode k) { _keysPending.Add(k); }

        public static IEnumerable<GameObject> Roots()
        {
            return _objects.Where(o => !o._destroyed && !o._template && o.transform.parent == null).ToArray();
        }

        public static GameObject Find(string path)
        {
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (GameObject root in Roots())
            {
                if (root.name != first) continue;
                Transform t = slash < 0 ? root.transform : root.transform.Find(path.Substring(slash + 1));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        public static void Pause(bool paused)
        {
            foreach (Component c in _all.ToArray())
                if (c is MonoBehaviour && !c._destroyed && c.gameObject.activeInHierarchy) Call(c, "OnApplicationPause", paused, true);
        }

        public static void Run(float seconds)
        {
            for (float t = 0; t < seconds - Step / 2; t += Step) Frame();
        }

        public static void Frame()
        {
            _inFrame = true;
            try
            {
                // Every frame advances unscaled time by exactly 1/60 s whatever wall-clock time
                // passes, so realtimeSinceStartup counts frames rather than the real seconds Unity
                // reports.
                Time.deltaTime = Step * Time.timeScale;
                Time.unscaledDeltaTime = Step;
                _keysDown.Clear();
                _keysDown.UnionWith(_keysPending);
                _keysPending.Clear();
                _mouseDown = mouseButton && !_mouseHeld;
                _mouseUp = !mouseButton && _mouseHeld;
                _mouseHeld = mouseButton;
                _mousePosition = mousePosition;
                Social._Frame();

                foreach (MonoBehaviour b in Behaviours())
                    if (b._live && !b._started) { b._started = true; Call(b, "Start"); }
                // FixedUpdate runs exactly once per frame and only while timeScale is above zero,
                // where Unity runs zero or more fixed steps as scaled time accrues; Time.deltaTime
                // also keeps the frame value inside FixedUpdate, where Unity returns
                // fixedDeltaTime, and physics advances by fixedDeltaTime times timeScale.
                if (Time.timeScale > 0)
                {
                    foreach (MonoBehaviour b in Behaviours()) if (b._live && b._started) Call(b, "FixedUpdate");
                    Physics.Step(Time.fixedDeltaTime * Time.timeScale);
                }
                foreach (MonoBehaviour b in Behaviours()) if (b._live && b._started) Call(b, "Update");
                RunInvokes();
                foreach (MonoBehaviour b in Behaviours()) if (b._live && b._started) Call(b, "LateUpdate");
                guiButtons.Clear();
                // OnGUI is called once per frame with no event phases, where Unity calls it
                // several times per frame, once for each layout, repaint and input event.
                foreach (MonoBehaviour b in Behaviours()) if (b._live && b._started) Call(b, "OnGUI");
                guiClick = null;
                ProcessDestroy();
                if (_pendingLoad.HasValue)
                {
                    int level = _pendingLoad.Value;
                    _pendingLoad = null;
                    DoLoad(level);
                }

                Time.time += Time.deltaTime;
                Time.timeSinceLevelLoad += Time.deltaTime;
                Time.realtimeSinceStartup += Step;
                Time.frameCount++;
                _keysDown.Clear();
                _mouseDown = _mouseUp = false;
            }
            finally { _inFrame = false; }
        }

        static MonoBehaviour[] Behaviours() { return _all.OfType<MonoBehaviour>().ToArray(); }

        // ---- logging ----
        internal static void Log(string text, bool error)
        {
            if (error) Errors.Add(text);
            if (Logged != null) Logged(text);
        }

        internal static void LogException(Exception e)
        {
            ExceptionCount++;
            Log(e.ToString(), true);
        }

        // ---- messages ----
        static MethodInfo[] Methods(Type type, string name)
        {
            MethodInfo[] r;
            if (_methods.TryGetValue((type, name), out r)) return r;
            // Only the most derived class that declares the message counts; methods with 0 or 1 parameter.
            r = new MethodInfo[0];
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                r = t.GetMethods(Declared).Where(m => m.Name == name && m.GetParameters().Length <= 1).ToArray();
                if (r.Length > 0) break;
            }
            _methods[(type, name)] = r;
            return r;
        }

        // Calls a message on a component; false if it has no such method.
        internal static bool Call(Component c, string name, object arg = null, bool hasArg = false)
        {
            MethodInfo[] ms = Methods(c.GetType(), name);
            if (ms.Length == 0) return false;
            MethodInfo m = ms.FirstOrDefault(x => x.GetParameters().Length == (hasArg ? 1 : 0)) ?? ms[0];
            ParameterInfo[] ps = m.GetParameters();
            object[] args = null;
            if (ps.Length == 1)
            {
                Type pt = ps[0].ParameterType;
                args = new object[] { hasArg && arg != null ? arg : pt.IsValueType ? Activator.CreateInstance(pt) : null };
            }
            try { m.Invoke(c, args); }
            catch (TargetInvocationException e) { LogException(e.InnerException ?? e); }
            catch (ArgumentException e) { LogException(e); }
            return true;
        }

        internal static void Send(GameObject go, string name, object arg, bool hasArg, SendMessageOptions options)
        {
            bool found = false;
            foreach (Component c in go._components.ToArray())
                if (c is MonoBehaviour && !c._destroyed) found |= Call(c, name, arg, hasArg);
            if (!found && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        internal static void Broadcast(GameObject go, string name, object arg, bool hasArg, SendMessageOptions options)
        {
            bool found = false;
            foreach (GameObject o in Subtree(go, true))
                foreach (Component c in o._components.ToArray())
                    if (c is MonoBehaviour && !c._destroyed) found |= Call(c, name, arg, hasArg);
            if (!found && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + name + " has no receiver!");
        }

        // The object and its descendants, depth first; activeOnly skips inactive children (and their subtrees).
        internal static List<GameObject> Subtree(GameObject go, bool activeOnly)
        {
            List<GameObject> list = new List<GameObject>();
            AddSubtree(go, activeOnly, list);
            return list;
        }
        static void AddSubtree(GameObject go, bool activeOnly, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform c in go.transform._children.ToArray())
                if (!activeOnly || c.gameObject._activeSelf) AddSubtree(c.gameObject, activeOnly, list);
        }

        // Brings Awake / OnEnable / OnDisable up to date after an activation, enabled or parent change.
        internal static void Refresh(GameObject go)
        {
            foreach (GameObject o in Subtree(go, false))
                foreach (Component c in o._components.ToArray()) RefreshComponent(c);
        }

        internal static void RefreshComponent(Component c)
        {
            if (c._destroyed || c._gameObject == null) return;
            bool active = c._gameObject.activeInHierarchy;
            MonoBehaviour b = c as MonoBehaviour;
            if (active && !c._awoken)
            {
                c._awoken = true;
                if (b != null) Call(b, "Awake");
            }
            if (b == null || b._destroyed) return;
            bool live = b._gameObject.activeInHierarchy && b._enabled;
            if (live == b._live) return;
            b._live = live;
            Call(b, live ? "OnEnable" : "OnDisable");
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (go.GetComponent(r.m_Type0) == null) AddComponent(go, r.m_Type0);
            Component c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = go;
            go._components.Add(c);
            _all.Add(c);
            RefreshComponent(c);
            return c;
        }

        internal static Array Collect(GameObject go, Type type, bool includeInactive, bool selfOnly)
        {
            List<object> found = new List<object>();
            IEnumerable<GameObject> objects = selfOnly ? new[] { go } : includeInactive ? Subtree(go, false) : go._activeSelf ? Subtree(go, true) : new List<GameObject>();
            foreach (GameObject o in objects)
                foreach (Component c in o._components)
                    if (!c._destroyed && type.IsInstanceOfType(c)) found.Add(c);
            Array a = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) a.SetValue(found[i], i);
            return a;
        }

        internal static Object[] FindAll(Type type, bool firstOnly)
        {
            List<Object> found = new List<Object>();
            // Any type a GameObject can be assigned to, Object included, yields only GameObjects
            // here, and firstOnly does not stop that search; Unity's
            // FindObjectsOfType(typeof(Object)) also returns components, and its FindObjectOfType
            // returns a single object.
            if (type.IsAssignableFrom(typeof(GameObject)))
                found.AddRange(_objects.Where(o => !o._destroyed && o.activeInHierarchy));
            else
                foreach (Component c in _all)
                {
                    if (c._destroyed || !type.IsInstanceOfType(c) || !c._gameObject.activeInHierarchy) continue;
                    found.Add(c);
                    if (firstOnly) break;
                }
            Object[] a = (Object[])Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) a[i] = found[i];
            return a;
        }

        // ---- string Invoke ----
        internal static void AddInvoke(MonoBehaviour b, string name, float delay)
        {
            _invokes.Add(new Invocation { target = b, name = name, time = Time.time + delay });
        }
        internal static bool IsInvoking(MonoBehaviour b, string name)
        {
            return _invokes.Any(i => ReferenceEquals(i.target, b) && i.name == name);
        }
        internal static void CancelInvoke(MonoBehaviour b, string name)
        {
            _invokes.RemoveAll(i => ReferenceEquals(i.target, b) && (name == null || i.name == name));
        }
        static void RunInvokes()
        {
            foreach (Invocation i in _invokes.Where(x => x.time <= Time.time).OrderBy(x => x.time).ToArray())
            {
                if (!_invokes.Remove(i)) continue;
                if (Object.Alive(i.target) && !Call(i.target, i.name))
                    Debug.LogError("Trying to Invoke method: " + i.target.GetType().Name + "." + i.name + " couldn't be called.");
            }
        }

        // ---- destroy ----
        internal static void Destroy(Object obj)
        {
            // Destroying a Transform is ignored silently, where Unity refuses it with a logged
            // error.
            if (!Object.Alive(obj) || obj is Transform) return;
            // Outside a frame or scene load the object goes at once, with its OnDisable and
            // OnDestroy run inside this call, whereas Unity always delays destruction until after
            // the current update loop.
            if (!_inFrame && !_loading) { DestroyNow(obj); ProcessDestroy(); return; }
            if (!_pendingDestroy.Contains(obj)) _pendingDestroy.Add(obj);
        }

        static void ProcessDestroy()
        {
            while (_pendingDestroy.Count > 0)
            {
                Object o = _pendingDestroy[0];
                _pendingDestroy.RemoveAt(0);
                DestroyNow(o);
            }
        }

        static void DestroyNow(Object obj)
        {
            if (!Object.Alive(obj)) return;
            GameObject go = obj as GameObject;
            Component single = obj as Component;
            if (go == null && single == null) { obj._destroyed = true; return; }
            List<GameObject> objects = go != null ? Subtree(go, false) : new List<GameObject>();
            List<Component> comps = go != null ? objects.SelectMany(o => o._components).ToList() : new List<Component> { single };
            foreach (MonoBehaviour b in comps.OfType<MonoBehaviour>())
                if (b._live && !b._destroyed) { b._live = false; Call(b, "OnDisable"); }
            foreach (MonoBehaviour b in comps.OfType<MonoBehaviour>())
                if (b._awoken && !b._destroyed) Call(b, "OnDestroy");
            foreach (Component c in comps)
            {
                c._destroyed = true;
                c._gameObject._components.Remove(c);
                _all.Remove(c);
                if (c is MonoBehaviour) CancelInvoke((MonoBehaviour)c, null);
            }
            foreach (GameObject o in objects) { o._destroyed = true; _objects.Remove(o); }
            // go compares equal to null by now.
            if ((object)go != null) go.transform.Detach();
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
            if (go != null) go.transform.root.gameObject._dontDestroy = true;
        }

        // ---- scenes ----
        internal static void LoadLevel(string name)
        {
            int i = _scenes.FindIndex(s => s.Key == name);
            if (i < 0) { Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings."); return; }
            LoadLevel(i);
        }

        internal static void LoadLevel(int index)
        {
            if (index < 0 || index >= _scenes.Count) { Debug.LogError("Level " + index + " couldn't be loaded because it has not been added to the build settings."); return; }
            if (_inFrame || _loading) _pendingLoad = index;
            else DoLoad(index);
        }

        internal static bool isLoading { get { return _pendingLoad.HasValue; } }

        // As in the engine, the first scene after start-up gets no OnLevelWasLoaded.
        static void DoLoad(int index)
        {
            bool wasLoading = _loading;
            _loading = true;
            try
            {
                foreach (GameObject root in Roots().Where(r => !r._dontDestroy)) DestroyNow(root);
                ProcessDestroy();
                bool first = _loadedLevel < 0;
                _loadedLevel = index;
                _loadedLevelName = _scenes[index].Key;
                Time.timeSinceLevelLoad = 0;
                _scenes[index].Value();
                if (!first)
                    foreach (Component c in _all.ToArray())
                        if (c is MonoBehaviour && !c._destroyed && c._gameObject.activeInHierarchy) Call(c, "OnLevelWasLoaded", index, true);
            }
            finally { _loading = wasLoading; }
            if (!_inFrame && !_loading) ProcessDestroy();
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Vector3? position, Quaternion rotation)
        {
            GameObject go = original as GameObject ?? (original as Component)?.gameObject;
            if (go == null)
            {
                Object copy = original.MemberwiseCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CopyTree(go, null, map);
            foreach (KeyValuePair<object, object> p in map.ToArray())
                if (p.Key is Component && !(p.Key is Transform)) CopyFields(p.Key, p.Value, map);
            root.name = go.name + "(Clone)";
            root.transform.position = position ?? go.transform.position;
            root.transform.rotation = position.HasValue ? rotation : go.transform.rotation;
            Refresh(root);
            return (Object)map[original];
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            GameObject dst = new GameObject(src.name);
            dst._activeSelf = src._activeSelf;
            dst.tag = src.tag;
            dst.layer = src.layer;
            map[src] = dst;
            map[src.transform] = dst.transform;
            dst.transform.localPosition = src.transform.localPosition;
            dst.transform.localRotation = src.transform.localRotation;
            dst.transform.localScale = src.transform.localScale;
            if (parent != null) dst.transform.Attach(parent);
            foreach (Component c in src._components)
            {
                if (c is Transform || c._destroyed) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                n._gameObject = dst;
                if (c is Behaviour) ((Behaviour)n)._enabled = ((Behaviour)c)._enabled;
                dst._components.Add(n);
                _all.Add(n);
                map[c] = n;
            }
            foreach (Transform child in src.transform._children) CopyTree(child.gameObject, dst.transform, map);
            return dst;
        }

        // Instance fields of the whole class chain, shallow; references into the copied tree are remapped,
        // arrays and collections are copied. Delegates (events) are not copied, as the engine serializes none.
        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            FieldInfo[] fields;
            if (!_fields.TryGetValue(src.GetType(), out fields))
            {
                List<FieldInfo> list = new List<FieldInfo>();
                // Every instance field is copied, private and NonSerialized ones included, and
                // Dictionary, HashSet and Queue fields get their own copies; Unity's Instantiate
                // copies only serialized fields and leaves the others, dictionaries among them, as
                // the new instance's constructor sets them.
                for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                    list.AddRange(t.GetFields(Declared).Where(f => !typeof(Delegate).IsAssignableFrom(f.FieldType)));
                _fields[src.GetType()] = fields = list.ToArray();
            }
            foreach (FieldInfo f in fields) f.SetValue(dst, Remap(f.GetValue(src), map));
        }

        static object Remap(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            object r;
            if (map.TryGetValue(v, out r)) return r;
            if (v is Object) return v;
            Array a = v as Array;
            if (a != null)
            {
                Array copy = (Array)a.Clone();
                if (a.Rank == 1 && !a.GetType().GetElementType().IsValueType)
                    for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
                return copy;
            }
            // Lists, dictionaries, sets and queues get their own copy.
            Type type = v.GetType();
            if (!type.IsGenericType || type.Namespace != "System.Collections.Generic" || !(v is IEnumerable)) return v;
            MethodInfo add = type.GetMethod("Add", type.GetGenericArguments()) ?? type.GetMethod("Enqueue");
            if (!(v is IDictionary) && add == null) return v;
            object result = Activator.CreateInstance(type);
            if (result is IDictionary)
                foreach (DictionaryEntry e in (IDictionary)v) ((IDictionary)result)[Remap(e.Key, map)] = Remap(e.Value, map);
            else
                foreach (object item in (IEnumerable)v) add.Invoke(result, new[] { Remap(item, map) });
            return result;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale = 1;
        // One fixed step per frame, so it equals the frame step.
        public static float fixedDeltaTime = 1f / 60f;
        internal static void _Reset()
        {
            deltaTime = 1f / 60f; unscaledDeltaTime = 1f / 60f; time = timeSinceLevelLoad = realtimeSinceStartup = 0;
            timeScale = 1; fixedDeltaTime = 1f / 60f; frameCount = 0;
        }
        static Time() { _Reset(); }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
    }

    public static class Input
    {
        public static Touch[] touches { get { return Engine.touches; } }
        public static int touchCount { get { return Engine.touches.Length; } }
        public static bool GetKeyDown(KeyCode key) { return Engine._keysDown.Contains(key); }
        public static Vector3 mousePosition { get { return Engine._mousePosition; } }
        /// <summary>
        /// Only button 0 is tracked, so the right and middle buttons always read as up, unlike
        /// Unity.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && Engine._mouseDown; }
        public static bool GetMouseButtonUp(int button) { return button == 0 && Engine._mouseUp; }
        public static bool GetMouseButton(int button) { return button == 0 && Engine._mouseHeld; }
        public static DeviceOrientation deviceOrientation { get { return Engine.deviceOrientation; } }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is always 1280 by 720, swapped for the two portrait orientations, where Unity
        /// reports the device's resolution; Unknown and AutoRotation count as landscape here.
        /// </summary>
        public static int width { get { return _isPortrait ? 720 : 1280; } }
        public static int height { get { return _isPortrait ? 1280 : 720; } }
        static bool _isPortrait { get { return orientation == ScreenOrientation.Portrait || orientation == ScreenOrientation.PortraitUpsideDown; } }
        public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
        /// <summary>
        /// sleepTimeout, showCursor and the autorotate flags are only stored, and this stub applies
        /// none of them, where Unity applies them to the device.
        /// </summary>
        public static int sleepTimeout;
        public static bool showCursor = true;
        public static bool autorotateToLandscapeLeft, autorotateToLandscapeRight, autorotateToPortrait, autorotateToPortraitUpsideDown;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Application
    {
        public static void LoadLevel(string name) { Engine.LoadLevel(name); }
        public static void LoadLevel(int index) { Engine.LoadLevel(index); }
        public static int loadedLevel { get { return Engine._loadedLevel; } }
        public static string loadedLevelName { get { return Engine._loadedLevelName; } }
        public static bool isLoadingLevel { get { return Engine.isLoading; } }
        /// <summary>
        /// Always English, whatever the host's language, where Unity reports the device language.
        /// </summary>
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        /// <summary>
        /// Only sets Engine.quit for the host: no OnApplicationQuit is sent and frames go on,
        /// whereas Unity quits the player.
        /// </summary>
        public static void Quit() { Engine.quit = true; }
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Menu = 319 }
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai,
        Turkish, Ukrainian, Vietnamese, Unknown
    }
}
