// Stand-in for the Unity player's frame loop and its statics (Time, Input, Application, Debug,
// WaitForSeconds).
// Player is this stand-in's own class for the host: it holds the scenes, runs a frame at a fixed
// step of 1/30 s (Start, Update, coroutines, timed destroys, OnGUI, then a pending level load) and
// takes the host's input for one frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Player
    {
        public const float step = 1f / 30f;
        public static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        public static string scene;
        public static List<string> gui = new List<string>();
        internal static List<GameObject> objects = new List<GameObject>();
        internal static HashSet<GameObject> kept = new HashSet<GameObject>();
        internal static List<(float time, Object target)> timed_destroys = new List<(float, Object)>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static string next_scene, gui_click;
        static int frame;
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal class Coroutine
        {
            public MonoBehaviour owner;
            public IEnumerator routine;
            public int frame = Player.frame;
            public float wake;
        }

        // Destroys the scene's objects but those kept by DontDestroyOnLoad, then builds the named scene.
        public static void Load(string name)
        {
            foreach (var go in objects.Where(o => o.transform.parent == null && !kept.Contains(o)).ToList()) Object.Destroy(go);
            scene = name;
            scenes[name]();
        }

        // Keeps a prefab out of the running scene: only its copies run.
        public static void Prefab(GameObject prefab)
        {
            objects.Remove(prefab);
            foreach (var child in prefab.transform.children) Prefab(child.gameObject);
        }

        // A fresh start of the app: nothing is kept and the clock starts again.
        public static void Reset()
        {
            kept.Clear();
            foreach (var go in objects.ToList()) Object.Destroy(go);
            coroutines.Clear();
            timed_destroys.Clear();
            Time.time = 0;
            Time.timeScale = 1;
            next_scene = null;
        }

        public static void Frame()
        {
            frame++;
            Time.deltaTime = step * Time.timeScale;
            Time.time += Time.deltaTime;
            var scripts = objects.ToList().SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            foreach (var script in scripts.Where(s => !s.started))
            {
                script.started = true;
                Call(script, "Start");
            }
            foreach (var script in scripts.Where(s => !s.destroyed)) Call(script, "Update");
            foreach (var running in coroutines.ToList())
                if (running.owner.destroyed || (running.frame < frame && running.wake <= Time.time && !Step(running))) coroutines.Remove(running);
            foreach (var due in timed_destroys.Where(d => d.time <= Time.time).ToList())
            {
                timed_destroys.Remove(due);
                Object.Destroy(due.target);
            }
            gui.Clear();
            // OnGUI runs once a frame here, while Unity calls it at least twice a frame, once for
            // layout and once for repaint.
            foreach (var script in scripts.Where(s => !s.destroyed)) Call(script, "OnGUI");
            gui_click = null;
            if (next_scene != null)
            {
                var name = next_scene;
                next_scene = null;
                Load(name);
            }
        }

        public static void Wait(float seconds)
        {
            for (float t = 0; t < seconds; t += step) Frame();
        }

        public static void Press(float x, float y) => Mouse(x, y, true);

        public static void Release(float x, float y) => Mouse(x, y, false);

        static void Mouse(float x, float y, bool down)
        {
            Input.mousePosition = new Vector3(x, y, 0);
            Input.button_down = down;
            Input.button_up = !down;
            Frame();
            Input.button_down = Input.button_up = false;
        }

        public static void Key(KeyCode key)
        {
            Input.key_down = key;
            Frame();
            Input.key_down = null;
        }

        public static void ClickGui(string text)
        {
            gui_click = text;
            Frame();
        }

        public static void Pause(bool paused)
        {
            foreach (var go in objects.ToList()) go.SendMessage("OnApplicationPause", paused);
        }

        internal static bool Step(Coroutine running)
        {
            try
            {
                if (!running.routine.MoveNext()) return false;
                if (running.routine.Current is WaitForSeconds wait) running.wake = Time.time + wait.seconds;
                return true;
            }
            catch (Exception e) { Debug.Log(e); return false; }
        }

        // Calls a script's method by name, public or private, as the engine does; exceptions are logged.
        internal static void Call(MonoBehaviour script, string name, object[] args = null)
        {
            var key = (script.GetType(), name, args?.Length ?? 0);
            if (!methods.TryGetValue(key, out var method))
                methods[key] = method = key.Item1.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == key.Item3);
            try { method?.Invoke(script, args); }
            catch (TargetInvocationException e) { Debug.Log(e.InnerException); }
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float timeScale = 1;
    }

    public enum KeyCode { Escape }

    public static class Input
    {
        public static Vector3 mousePosition;
        internal static KeyCode? key_down;
        internal static bool button_down, button_up;
        public static bool GetKeyDown(KeyCode key) => key_down == key;
        /// <summary>
        /// Any button name reads the one simulated mouse button, where Unity looks the name up in
        /// its input settings.
        /// </summary>
        public static bool GetButtonDown(string buttonName) => button_down;
        public static bool GetButtonUp(string buttonName) => button_up;
    }

    public enum RuntimePlatform { LinuxPlayer, Android }

    public static class Application
    {
        // The UNITY_PLATFORM setting (e.g. Android) picks the platform; a desktop player otherwise.
        public static RuntimePlatform platform =>
            Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_PLATFORM"), out RuntimePlatform p) ? p : RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// This is fixed at false, while Unity gives true when running in the editor.
        /// </summary>
        public static bool isEditor => false;
        /// <summary>
        /// Only logs the address; Unity opens it in the browser.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
        public static void LoadLevel(string name) => Player.next_scene = name;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }
}
