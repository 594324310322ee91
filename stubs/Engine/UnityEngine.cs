// Stand-in for the Unity engine (UnityEngine): a plain object list, components, a frame loop and
// the few math, input, time and asset calls that the mods make. Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> Live = new();
        internal bool destroyed;

        public Object() { Live.Add(this); }

        public virtual string name { get; set; } = "";

        public static implicit operator bool(Object? exists) => exists is not null && !exists.destroyed;

        public static bool operator ==(Object? x, Object? y)
        {
            bool xAlive = x, yAlive = y;
            if (!xAlive || !yAlive) return xAlive == yAlive;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object? x, Object? y) => !(x == y);
        public override bool Equals(object? other) => other is Object o ? this == o : other is null && !this;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        /// <summary>
        /// Objects on inactive GameObjects are returned too, unlike Unity, which skips them by
        /// default.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object => Live.OfType<T>().Where(o => o).ToArray();
        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        /// <summary>
        /// Destruction is immediate here; Unity defers it to the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj) return;
            obj.destroyed = true;
            Live.Remove(obj);
            if (obj is GameObject go) foreach (var c in go.components.ToList()) Destroy(c);
            if (obj is MonoBehaviour mb) mb.SendMessage("OnDestroy");
        }

        public static void DontDestroyOnLoad(Object target) { }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject?.transform;
        public override string name { get => gameObject?.name ?? base.name; set { if (gameObject != null) gameObject.name = value; else base.name = value; } }
        public T GetComponent<T>() => gameObject != null ? gameObject.GetComponent<T>() : this is T t ? t : default;
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Vector3 forward { get; set; } = Vector3.forward;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => components.Where(c => c).OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.Where(c => c).OfType<T>().ToArray();
        /// <summary>
        /// Searches only this GameObject here, unlike Unity, which also searches its children.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponents<T>();
        /// <summary>
        /// Only sets the flag: behaviours of an inactive GameObject still get Update here, unlike
        /// Unity.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public static GameObject Find(string name) => FindObjectsOfType<GameObject>().FirstOrDefault(g => g.name == name);
    }

    public class MonoBehaviour : Component
    {
        private bool started;
        private readonly List<(float at, string method)> invokes = new();

        public void Invoke(string methodName, float time) => invokes.Add((Time.time + time, methodName));

        internal void SendMessage(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);

        /// <summary>One engine frame for every live behaviour: Start once, then Update and due Invokes.</summary>
        internal static void RunFrame()
        {
            foreach (var mb in FindObjectsOfType<MonoBehaviour>())
            {
                if (!mb) continue;
                if (!mb.started) { mb.started = true; mb.SendMessage("Start"); }
                mb.SendMessage("Update");
                foreach (var due in mb.invokes.Where(i => i.at <= Time.time).ToList())
                {
                    mb.invokes.Remove(due);
                    mb.SendMessage(due.method);
                }
            }
        }

        internal static void Quit()
        {
            foreach (var mb in FindObjectsOfType<MonoBehaviour>()) mb.SendMessage("OnApplicationQuit");
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new(0, 0, 0);
        public static Vector3 up => new(0, 1, 0);
        public static Vector3 forward => new(0, 0, 1);

        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static bool operator ==(Vector3 lhs, Vector3 rhs) => lhs.x == rhs.x && lhs.y == rhs.y && lhs.z == rhs.z;
        public static bool operator !=(Vector3 lhs, Vector3 rhs) => !(lhs == rhs);
        public override bool Equals(object? other) => other is Vector3 v && this == v;
        public override int GetHashCode() => (x, y, z).GetHashCode();
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color red => new(1, 0, 0);
        public static Color blue => new(0, 0, 1);
        public static Color white => new(1, 1, 1);
    }

    public static class Random
    {
        private static readonly System.Random rng = new();
        public static float value => (float)rng.NextDouble();
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)rng.NextDouble() * (maxInclusive - minInclusive);
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Application
    {
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Game_Data");
    }

    public static class Time
    {
        public static float time { get; private set; }
        internal static void Advance(float dt) => time += dt;
    }

    public enum KeyCode { None, F2 }

    public static class Input
    {
        private static readonly HashSet<KeyCode> pressed = new(), down = new();

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        /// <summary>Host side: the key reads as pressed during the next frame.</summary>
        public static void PressKey(KeyCode key) => pressed.Add(key);

        internal static void BeginFrame() { down.Clear(); down.UnionWith(pressed); pressed.Clear(); }
    }

    public sealed class WaitForSeconds
    {
        public readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindObjectsOfType<T>();
    }

    /// <summary>The stand-in's bundle format: a text file that lists one asset name a line.</summary>
    public class AssetBundle : Object
    {
        private static readonly HashSet<string> loaded = new();
        private readonly string[] assetNames;
        private readonly Dictionary<string, Object> assets = new();

        private AssetBundle(string[] names) { assetNames = names; }

        public static AssetBundle LoadFromFile(string path)
        {
            var full = Path.GetFullPath(path);
            if (!File.Exists(full) || !loaded.Add(full)) return null;
            return new AssetBundle(File.ReadAllLines(full).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray()) { name = Path.GetFileName(full) };
        }

        public T LoadAsset<T>(string name) where T : Object, new()
        {
            if (!assetNames.Contains(name)) return null;
            if (!assets.TryGetValue(name, out var asset)) assets[name] = asset = new T { name = name };
            return asset as T;
        }
    }

    internal static class Coroutines
    {
        private static readonly List<(IEnumerator routine, float resumeAt)> running = new();

        internal static void Start(IEnumerator routine) => Step(routine);

        private static void Step(IEnumerator routine)
        {
            try
            {
                if (!routine.MoveNext()) return;
            }
            catch (Exception e)
            {
                MelonLoader.MelonLogger.Error(e.ToString());
                return;
            }
            // Any other yielded value, a nested IEnumerator too, resumes next frame here; Unity
            // waits for a yielded coroutine to finish.
            running.Add((routine, routine.Current is WaitForSeconds w ? Time.time + w.seconds : Time.time));
        }

        internal static void RunFrame()
        {
            foreach (var entry in running.Where(r => r.resumeAt <= Time.time).ToList())
            {
                running.Remove(entry);
                Step(entry.routine);
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        private static Scene active = new() { name = "", buildIndex = -1 };
        private static int loadedCount;

        public static Scene GetActiveScene() => active;

        /// <summary>Makes the named scene the active one and tells the loader, which tells the mods.</summary>
        public static void LoadScene(string sceneName)
        {
            // Each load gets a new buildIndex and completes at once; Unity uses the build-settings
            // index and completes the load next frame.
            active = new Scene { name = sceneName, buildIndex = loadedCount++ };
            MelonLoader.MelonHandler.SceneWasLoaded(active.buildIndex, sceneName);
        }
    }
}
