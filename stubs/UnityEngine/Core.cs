// Stand-in for the Unity engine (it is not rebuilt): scene objects, components, the engine's loop
// with Start and coroutines, and the small services the scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Only a null reference is false here, whereas in Unity a destroyed object also tests
        /// false.
        /// </summary>
        public static implicit operator bool(Object exists)
        {
            return !ReferenceEquals(exists, null);
        }
    }

    public class GameObject : Object
    {
        internal static List<GameObject> scene = new List<GameObject>();
        private readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            scene.Add(this);
        }

        public static GameObject Find(string name)
        {
            return scene.FirstOrDefault(gameObject => gameObject.name == name && gameObject.activeInHierarchy);
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            // The routines of an object stop when it is deactivated.
            EngineLoop.coroutines.RemoveAll(routine => !routine.owner.gameObject.activeInHierarchy);
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public Component GetComponent(string type)
        {
            return components.FirstOrDefault(component => component.GetType().Name == type);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this, name = name };
            components.Add(component);
            // No Awake or OnEnable is sent when a component is added, unlike Unity, which calls
            // them at once on an active object; here a MonoBehaviour only waits for Start.
            if (component is MonoBehaviour behaviour)
            {
                EngineLoop.unstarted.Add(behaviour);
            }
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component
    {
        private readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetParent(Transform parent)
        {
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogWarning("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            if (coroutine.Step())
            {
                EngineLoop.coroutines.Add(coroutine);
            }
            return coroutine;
        }
    }

    public class YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        private volatile bool done;
        public bool isDone
        {
            get { return done; }
            internal set { done = value; }
        }
    }

    public class WaitForSecondsRealtime
    {
        public float waitTime;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        private object waiting;
        private double resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            routines.Push(routine);
        }

        internal bool Ready
        {
            get
            {
                if (waiting is AsyncOperation operation)
                {
                    return operation.isDone;
                }
                // Any other yielded value, a Coroutine included, is ready once Now passes the last
                // resumeAt. A yielded Coroutine is therefore not waited for, unlike in Unity,
                // which resumes only after it ends.
                return waiting == null || EngineLoop.Now >= resumeAt;
            }
        }

        /// <summary>Runs the routine up to its next yield; false once it has ended.</summary>
        internal bool Step()
        {
            while (routines.Count > 0)
            {
                var routine = routines.Peek();
                try
                {
                    if (!routine.MoveNext())
                    {
                        routines.Pop();
                        continue;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    return false;
                }
                waiting = routine.Current;
                if (waiting is IEnumerator nested)
                {
                    routines.Push(nested);
                    continue;
                }
                if (waiting is WaitForSecondsRealtime wait)
                {
                    resumeAt = EngineLoop.Now + wait.waitTime;
                }
                return true;
            }
            return false;
        }
    }

    /// <summary>The host's side of the engine: it runs frames, as the player does.</summary>
    public static class EngineLoop
    {
        internal static List<MonoBehaviour> unstarted = new List<MonoBehaviour>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        internal static double Now
        {
            get { return clock.Elapsed.TotalSeconds; }
        }

        /// <summary>Empties the scene, as loading a new one does.</summary>
        public static void Reset()
        {
            GameObject.scene.Clear();
            unstarted.Clear();
            coroutines.Clear();
        }

        /// <summary>Runs one frame and more for some seconds, or until the condition holds; true if it held.</summary>
        public static bool Run(float seconds, Func<bool> until = null)
        {
            double end = Now + seconds;
            do
            {
                Frame();
                if (until != null && until())
                {
                    return true;
                }
                Thread.Sleep(5);
            }
            while (Now < end);
            return false;
        }

        /// <summary>
        /// Only pending Start methods and ready coroutines run; Update, LateUpdate and Unity's
        /// other per-frame messages are never sent.
        /// </summary>
        private static void Frame()
        {
            // Routines started during this frame wait for the next one.
            var running = coroutines.ToList();
            foreach (var behaviour in unstarted.Where(behaviour => behaviour.gameObject.activeInHierarchy).ToList())
            {
                unstarted.Remove(behaviour);
                try
                {
                    // A Start that returns IEnumerator is only invoked and its enumerator dropped,
                    // so its body never runs, whereas Unity runs such a Start as a coroutine.
                    behaviour.GetType().GetMethod("Start", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(behaviour, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
            foreach (var coroutine in running)
            {
                if (coroutines.Contains(coroutine) && coroutine.Ready && !coroutine.Step())
                {
                    coroutines.Remove(coroutine);
                }
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.WriteLine("Exception: " + exception);
        }
    }

    public static class Physics
    {
        public static bool autoSimulation = true;
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed values, whereas Unity reports the size of the actual window or display.
        /// </summary>
        public static int width = 1024;
        public static int height = 768;
    }

    public static class Resources
    {
        public static AsyncOperation UnloadUnusedAssets()
        {
            // Unloads nothing and returns a finished operation, unlike Unity, which frees
            // unreferenced assets over later frames.
            return new AsyncOperation { isDone = true };
        }
    }

    public static class Application
    {
        /// <summary>The folder named by PERSISTENT_DATA_PATH, else one under the user's home.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".weather-app");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    /// <summary>Keeps its values in a file in the persistent data folder, written on each change.</summary>
    public static class PlayerPrefs
    {
        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        private static Dictionary<string, string> Load()
        {
            return File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
        }

        public static void SetString(string key, string value)
        {
            // Each Set reads the whole file and rewrites it at once, whereas Unity keeps values in
            // memory and writes them on Save or on quitting.
            var values = Load();
            values[key] = value;
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Load().TryGetValue(key, out string value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            SetString(key, value.ToString());
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return int.TryParse(GetString(key), out int value) ? value : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return Load().ContainsKey(key);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute
    {
        public readonly string menuItem;

        public ContextMenu(string itemName)
        {
            menuItem = itemName;
        }
    }
}
