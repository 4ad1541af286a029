// Stand-in for the Unity engine (UnityEngine): time, application, settings, resources, input,
// log, device facts and the device's Java bridge. Values are held and returned; the host sets them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = realtimeSinceStartup = 0;
            frameCount = 0;
        }

        internal static void Advance(float fDelta)
        {
            frameCount++;
            deltaTime = fDelta;
            time += deltaTime;
            unscaledTime += fDelta;
            realtimeSinceStartup += fDelta;
        }
    }

    public enum SystemLanguage
    {
        Chinese = 6,
        English = 10,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Unknown = 42,
    }

    public static class Application
    {
        internal static bool m_Quit;
        public static string dataPath = string.Empty;
        public static string streamingAssetsPath = string.Empty;
        public static string persistentDataPath = string.Empty;
        public static int targetFrameRate = -1;
        public static bool runInBackground;
        public static SystemLanguage systemLanguage = SystemLanguage.English;

        public static void Quit()
        {
            // This only raises a flag, unlike Unity, which ends the player.
            m_Quit = true;
        }
    }

    /// <summary>Kept in a file under persistentDataPath, so a second start sees it.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values = new Dictionary<string, string>();

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        internal static void Load()
        {
            values = new Dictionary<string, string>();
            if (Application.persistentDataPath != string.Empty && File.Exists(FilePath))
                values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath));
        }

        public static void Save()
        {
            if (Application.persistentDataPath == string.Empty)
                return;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }

        static void Set(string key, string value)
        {
            values[key] = value;
            // Every change is written to the file at once, whereas Unity writes only on Save or
            // when the player quits.
            Save();
        }

        public static void SetInt(string key, int value) { Set(key, value.ToString()); }
        public static void SetString(string key, string value) { Set(key, value ?? string.Empty); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            string s;
            int n;
            // Values are kept as text, so a number stored with SetString can be read back with
            // GetInt, whereas Unity gives the default for a key of another type.
            return values.TryGetValue(key, out s) && int.TryParse(s, out n) ? n : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string s;
            return values.TryGetValue(key, out s) ? s : defaultValue;
        }

        public static bool HasKey(string key) { return values.ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            values.Remove(key);
            Save();
        }
    }

    /// <summary>Load returns what the host registered under that path, else null.</summary>
    public static class Resources
    {
        internal static Dictionary<string, Object> Entries = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            Object obj;
            return Entries.TryGetValue(path, out obj) ? obj : null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path) as T;
        }

        public static Object Load(string path, Type type)
        {
            Object obj = Load(path);
            return obj != null && type.IsInstanceOfType(obj) ? obj : null;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // This frees nothing, unlike Unity, which unloads assets that nothing references.
            AsyncOperation op = new AsyncOperation();
            op.m_DoneFrame = Time.frameCount + 1;
            return op;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Return = 13,
        Escape = 27,
        Space = 32,
    }

    public static class Input
    {
        internal static HashSet<KeyCode> m_KeysDown = new HashSet<KeyCode>();
        internal static bool[] m_MouseDown = new bool[3];
        public static Vector3 mousePosition;

        internal static void Reset()
        {
            EndFrame();
            mousePosition = Vector3.zero;
        }

        internal static void EndFrame()
        {
            m_KeysDown.Clear();
            m_MouseDown = new bool[3];
        }

        public static bool GetKeyDown(KeyCode key) { return m_KeysDown.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return m_MouseDown[button]; }
    }

    public static class Debug
    {
        static void Write(string strLevel, object message)
        {
            string line = strLevel + Convert.ToString(message);
            Host.LogLines.Add(line);
            if (Host.bEcho)
                Console.WriteLine(line);
        }

        public static void Log(object message) { Write(string.Empty, message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogException(Exception e) { Write("Exception: ", e); }
    }

    public static class Screen
    {
        public static int width = 720;
        public static int height = 1280;
        public static int sleepTimeout;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public enum DeviceType
    {
        Unknown,
        Handheld,
        Console,
        Desktop,
    }

    public static class SystemInfo
    {
        /// <summary>
        /// This is fixed at 3072, whereas Unity reports the device's memory in megabytes.
        /// </summary>
        public static int systemMemorySize = 3072;
        public static string deviceUniqueIdentifier = Environment.MachineName;
        public static string operatingSystem = Environment.OSVersion.ToString();
        public static DeviceType deviceType = DeviceType.Handheld;
    }

    public static class QualitySettings
    {
        public static int vSyncCount = 1;
    }

    public static class Profiler
    {
        /// <summary>
        /// These figures come from the .NET managed heap, whereas Unity's Profiler counts the
        /// engine's own allocations.
        /// </summary>
        public static uint GetTotalAllocatedMemory() { return (uint)GC.GetTotalMemory(false); }
        public static uint GetTotalReservedMemory() { return (uint)GC.GetGCMemoryInfo().HeapSizeBytes; }
        public static uint GetTotalUnusedReservedMemory() { return GetTotalReservedMemory() - Math.Min(GetTotalReservedMemory(), GetTotalAllocatedMemory()); }
        public static uint GetMonoHeapSize() { return GetTotalReservedMemory(); }
        public static uint GetMonoUsedSize() { return GetTotalAllocatedMemory(); }
    }

    /// <summary>The device's Java bridge: calls reach no Java and return the type's default.</summary>
    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className) { }

        public void CallStatic(string methodName, params object[] args) { }
        public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
        public T GetStatic<T>(string fieldName) { return default(T); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
