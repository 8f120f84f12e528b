// Stand-in for UnityEngine (Unity engine): the player loop and scene loading (EngineHost), Time, Debug, Application,
// PlayerPrefs, Screen, Cursor, SceneManager and attributes. Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // Host side (not Unity API): example/ and the tests drive the engine through it.
    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static string pendingScene;
        internal static bool building;
        internal static int frameCount;
        internal static double clock;
        public static bool quit { get; internal set; }

        public static void RegisterScene(string name, Action build) => scenes[name] = build;
        public static void LoadFirstScene(string name) => LoadNow(name);
        public static void SetInput(IEnumerable<string> held, IDictionary<string, float> axes) => Input.Set(held, axes);

        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.deltaTime = deltaTime * Time.timeScale;
            clock += Time.deltaTime;
            Time.time = (float)clock;
            frameCount++;
            Input.NextFrame();
            for (var todo = Starting(); todo.Count > 0; todo = Starting())
                foreach (var mb in todo)
                    if (!mb.started && mb.isActiveAndEnabled && !mb.destroyed) { mb.started = true; Call(mb, "Start"); }
            // Physics advances once per frame by the scaled deltaTime and FixedUpdate is never
            // sent, unlike Unity, which steps physics in fixedDeltaTime slices, zero or more times
            // per frame.
            Physics.Simulate(Time.deltaTime);
            foreach (var mb in Behaviours()) if (Runs(mb)) Call(mb, "Update");
            foreach (var c in coroutines.ToArray())
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) c.done = true;
                else if (!c.done && c.Ready()) c.Step();
            coroutines.RemoveAll(c => c.done);
            foreach (var mb in Behaviours()) if (Runs(mb)) Call(mb, "LateUpdate");
            Cinemachine.CinemachineVirtualCamera.BrainStep();
            while (pendingDestroy.Count > 0) { var o = pendingDestroy[0]; pendingDestroy.RemoveAt(0); DestroyNow(o); }
            if (pendingScene is string name) { pendingScene = null; LoadNow(name); }
        }

        public static void Reset()
        {
            foreach (var g in objects.ToArray()) if (g.transform.parent == null) DestroyNow(g);
            objects.Clear(); coroutines.Clear(); pendingDestroy.Clear(); scenes.Clear();
            pendingScene = null; building = false; frameCount = 0; clock = 0; quit = false;
            SceneManager.Reset(); PlayerPrefs.prefs.Clear(); LayerMask.layers.Clear();
            (Time.deltaTime, Time.time, Time.timeScale, Time.fixedDeltaTime) = (0f, 0f, 1f, 0.02f);
            Input.Set(null, null); Input.NextFrame(); Input.NextFrame();
            (Cursor.visible, Cursor.lockState) = (true, CursorLockMode.None);
        }

        static List<MonoBehaviour> Starting() => Behaviours().Where(mb => mb.awoken && !mb.started && mb.isActiveAndEnabled).ToList();
        static bool Runs(MonoBehaviour mb) => mb.started && !mb.destroyed && mb.isActiveAndEnabled;
        internal static GameObject[] Live() => objects.ToArray();
        internal static MonoBehaviour[] Behaviours() => objects.SelectMany(g => g.components).OfType<MonoBehaviour>().ToArray();

        static void LoadNow(string name)
        {
            if (!scenes.TryGetValue(name, out var build)) { Console.WriteLine($"Scene '{name}' couldn't be loaded: not registered."); return; }
            foreach (var g in objects.ToArray()) if (!g.destroyed && g.transform.parent == null && !g.keep) DestroyNow(g);
            SceneManager.active = new Scene { name = name };
            building = true;
            try { build(); }
            catch (Exception e) { LogException(e); }
            finally { building = false; }
            AwakeAll(Behaviours());
            SceneManager.RaiseLoaded();
        }

        static void AwakeAll(MonoBehaviour[] list)
        {
            foreach (var mb in list)
                if (!mb.awoken && !mb.destroyed && mb.gameObject.activeInHierarchy) { mb.awoken = true; Call(mb, "Awake"); }
        }

        // Called when an object's activeInHierarchy may have changed (SetActive, SetParent, Instantiate).
        internal static void HierarchyChanged(GameObject g)
        {
            if (g.activeInHierarchy) { if (!building) AwakeAll(g.GetComponentsInChildren<MonoBehaviour>()); }
            else foreach (var c in coroutines) if (!c.owner.gameObject.activeInHierarchy) c.done = true;
        }

        static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray()) if (mb.awoken) Call(mb, "OnDestroy");
                foreach (var child in g.transform.children.ToArray()) DestroyNow(child.gameObject);
                g.transform.parent?.children.Remove(g.transform);
                objects.Remove(g);
                g.destroyed = true;
                foreach (var c in g.components) c.destroyed = true;
            }
            else if (o is Component c)
            {
                if (c is Transform) return;
                if (c is MonoBehaviour mb && mb.awoken) Call(mb, "OnDestroy");
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else o.destroyed = true;
        }

        // Calls a lifecycle or message method found by name (private ones too); exceptions are printed.
        internal static void Call(MonoBehaviour mb, string name, object[] args = null)
        {
            int n = args?.Length ?? 0;
            var m = Find(mb.GetType(), name, n);
            if (m == null && n > 0) m = Find(mb.GetType(), name, 0);
            if (m == null) return;
            try
            {
                var result = m.Invoke(mb, m.GetParameters().Length == 0 ? null : args);
                if (result is IEnumerator routine) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { LogException(e.InnerException); }
            catch (ArgumentException e) { LogException(e); }
        }

        static MethodInfo Find(Type type, string name, int paramCount)
        {
            if (methods.TryGetValue((type, name, paramCount), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == paramCount);
            return methods[(type, name, paramCount)] = m;
        }

        internal static void LogException(Exception e) => Console.WriteLine($"{e.GetType().FullName}: {e.Message}\n" + string.Join("\n",
            new System.Diagnostics.StackTrace(e, false).ToString().Split('\n').Where(l => l.Contains(" at ") && !l.Contains("System.Reflection") && !l.Contains("InvokeStub_")).Select(l => l.TrimEnd())));
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }

    public static class Debug
    {
        /// <summary>
        /// Log, LogWarning and LogError all print the same plain line with no severity, unlike
        /// Unity, which tags and counts each level.
        /// </summary>
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine(message);
        /// <summary>
        /// This does nothing, unlike Unity, which draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        /// <summary>
        /// This draws nothing, unlike Unity's gizmo drawing.
        /// </summary>
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class Application
    {
        public static void Quit()
        {
            // Only the quit flag is set and OnApplicationQuit is sent to active objects, so frames
            // still run until the host checks quit, unlike a Unity player, which shuts down.
            if (EngineHost.quit) return;
            EngineHost.quit = true;
            foreach (var mb in EngineHost.Behaviours()) if (mb.gameObject.activeInHierarchy) EngineHost.Call(mb, "OnApplicationQuit");
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in memory, hold floats only and are cleared by Reset, unlike Unity,
        /// which saves them between runs.
        /// </summary>
        internal static readonly Dictionary<string, float> prefs = new Dictionary<string, float>();
        public static float GetFloat(string key, float defaultValue = 0f) => prefs.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetFloat(string key, float value) => prefs[key] = value;
        public static bool HasKey(string key) => prefs.ContainsKey(key);
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 1920 by 1080, unlike Unity, which reports the real window or
        /// display.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        /// <summary>
        /// Visibility and lock state are only stored and affect nothing, unlike Unity, which
        /// changes the real cursor.
        /// </summary>
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public class SerializeField : Attribute { }
    public class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }

    public class ScriptableObject : Object { }
    public class Gradient { }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name { get; internal set; } }
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        internal static Scene active;
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static Scene GetActiveScene() => active;
        // Deferred to the end of the current (or next) frame.
        public static void LoadScene(string sceneName) => EngineHost.pendingScene = sceneName;

        internal static void RaiseLoaded()
        {
            if (sceneLoaded == null) return;
            foreach (UnityAction<Scene, LoadSceneMode> handler in sceneLoaded.GetInvocationList())
            {
                // Handlers always receive LoadSceneMode.Single, because this stub loads no scene
                // additively.
                try { handler(active, LoadSceneMode.Single); }
                catch (Exception e) { EngineHost.LogException(e); }
            }
        }
        internal static void Reset() { sceneLoaded = null; active = default; }
    }
}
