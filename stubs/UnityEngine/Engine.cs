// A plain stand-in for the Unity engine, written from the callers in src/: the frame loop, scenes, time,
// input, the log and JSON. Engine is the host's side that Unity keeps to itself: the start and the tests
// register the scenes' builders, open a scene, set input, run frames and quit through it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly HashSet<GameObject> kept = new HashSet<GameObject>();
        static readonly HashSet<Type> scriptTypes = new HashSet<Type>();
        static readonly Dictionary<FieldInfo, object> initialStatics = new Dictionary<FieldInfo, object>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Builds each scene by name, as Unity loads a scene file.</summary>
        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();

        /// <summary>Every object of the scene and of those kept across scenes, children included.</summary>
        public static IEnumerable<GameObject> Objects() => roots.ToList().SelectMany(Tree);
        static IEnumerable<GameObject> Tree(GameObject g) => g.transform.children.Select(c => c.gameObject).SelectMany(Tree).Prepend(g);
        internal static IEnumerable<Component> Components() =>
            Objects().Where(g => g.activeInHierarchy).SelectMany(g => g.components).Where(c => !c.destroyed);
        internal static GameObject Root(Object o)
        {
            Transform t = (o as GameObject ?? ((Component)o).gameObject).transform;
            while (t.parent) t = t.parent;
            return t.gameObject;
        }

        /// <summary>Notes the static fields of a script's class as they are before the script first runs.</summary>
        internal static void AddScript(Type script)
        {
            if (scriptTypes.Add(script))
                foreach (FieldInfo f in script.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsLiteral && !f.IsInitOnly) initialStatics[f] = f.GetValue(null);
        }

        /// <summary>Takes an object out of the scene: a prefab, which is neither run nor found.</summary>
        public static void MakePrefab(GameObject prefab) => roots.Remove(prefab);

        /// <summary>
        /// A new play session: an empty world, time at zero, no input, and the scripts' static fields
        /// set anew, as Unity's domain reload does.
        /// </summary>
        public static void Reset()
        {
            roots.Clear();
            kept.Clear();
            SceneManager.activeScene = "";
            SceneManager.pending = null;
            Time.time = 0;
            Input.axes.Clear();
            Input.released.Clear();
            foreach (var (field, value) in initialStatics) field.SetValue(null, value);
        }

        /// <summary>Replaces the scene at once: objects not kept are destroyed, the new scene is built.</summary>
        public static void Open(string scene)
        {
            SceneManager.pending = null;
            if (!scenes.TryGetValue(scene, out Action build))
            {
                Debug.LogError("Scene '" + scene + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            foreach (GameObject root in roots.ToList())
                if (!kept.Contains(root)) Destroy(root);
            SceneManager.activeScene = scene;
            build();
        }

        /// <summary>
        /// Runs frames: Start before a behaviour's first update, then FixedUpdate, the bodies' motion,
        /// Update and the audio device; button and key releases last one frame, and a scene load takes
        /// effect at the end of the frame.
        /// </summary>
        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Time.time += Time.deltaTime;
                List<Component> all = Components().ToList();
                List<MonoBehaviour> scripts = all.OfType<MonoBehaviour>().ToList();
                foreach (MonoBehaviour s in scripts)
                    if (Live(s) && !s.started) { s.started = true; Send(s, "Start"); }
                foreach (MonoBehaviour s in scripts)
                    if (Live(s)) Send(s, "FixedUpdate");
                foreach (Rigidbody body in all.OfType<Rigidbody>())
                    body.transform.position += body.velocity * Time.fixedDeltaTime;
                foreach (MonoBehaviour s in scripts)
                    if (Live(s)) Send(s, "Update");
                foreach (AudioSource source in all.OfType<AudioSource>())
                    if (source.enabled && source.isPlaying && source.clip.reader != null)
                        source.clip.reader(new float[(int)(source.clip.frequency * Time.deltaTime) * source.clip.channels]);
                Input.released.Clear();
                if (SceneManager.pending != null) Open(SceneManager.pending);
            }
        }

        /// <summary>OnApplicationQuit for every script, then every object is destroyed.</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour s in Components().OfType<MonoBehaviour>().ToList()) Send(s, "OnApplicationQuit");
            foreach (GameObject root in roots.ToList()) Destroy(root);
        }

        static bool Live(MonoBehaviour s) => s && s.enabled && s.gameObject.activeInHierarchy;

        static void Destroy(GameObject g)
        {
            foreach (Transform child in g.transform.children.ToList()) Destroy(child.gameObject);
            foreach (Component c in g.components)
            {
                if (c is MonoBehaviour s) Send(s, "OnDestroy");
                c.destroyed = true;
            }
            g.destroyed = true;
            roots.Remove(g);
            kept.Remove(g);
        }

        /// <summary>Calls a script's message method; an exception is logged and the frame goes on, as in Unity.</summary>
        static void Send(MonoBehaviour s, string message)
        {
            if (!messages.TryGetValue((s.GetType(), message), out MethodInfo m))
                messages[(s.GetType(), message)] = m = s.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            try { m?.Invoke(s, null); }
            catch (TargetInvocationException e) { Console.WriteLine(e.InnerException); }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime => fixedDeltaTime;
        public static float fixedDeltaTime => 0.02f;
    }

    public enum KeyCode { Escape, R }

    public static class Input
    {
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static readonly HashSet<string> released = new HashSet<string>();

        /// <summary>Host side: holds an axis at a value until it is set again.</summary>
        public static void SetAxis(string name, float value) => axes[name] = value;

        /// <summary>Host side: a button or key is released in the next frame.</summary>
        public static void Release(string name) => released.Add(name);

        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0;
        public static bool GetButtonUp(string buttonName) => released.Contains(buttonName);
        public static bool GetKeyUp(KeyCode key) => released.Contains(key.ToString());
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0) { }
    }

    public static class Gizmos
    {
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class Application
    {
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
    }

    public static class JsonUtility
    {
        /// <summary>Fills the public fields whose names match the JSON's keys.</summary>
        public static T FromJson<T>(string json) => (T)Read(JsonDocument.Parse(json).RootElement, typeof(T));

        static object Read(JsonElement e, Type type)
        {
            if (type == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : null;
            if (type == typeof(bool)) return e.GetBoolean();
            if (type.IsPrimitive) return Convert.ChangeType(e.GetDouble(), type);
            if (type.IsArray)
            {
                JsonElement[] items = e.EnumerateArray().ToArray();
                Array array = Array.CreateInstance(type.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++) array.SetValue(Read(items[i], type.GetElementType()), i);
                return array;
            }
            object o = Activator.CreateInstance(type);
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
                if (e.TryGetProperty(f.Name, out JsonElement v)) f.SetValue(o, Read(v, f.FieldType));
            return o;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        internal static string activeScene = "", pending;

        /// <summary>The scene is replaced at the end of the frame.</summary>
        public static void LoadScene(string sceneName) => pending = sceneName;
        public static Scene GetActiveScene() => new Scene { name = activeScene };
    }
}
