// Stand-in for UnityEngine's services: Debug, Application, PlayerPrefs (kept in a file beside the
// program), Resources, SceneManager, the attributes that the scripts carry, and UnityAction.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log, "");
        public static void LogWarning(object message) => Write(message, LogType.Warning, "");
        public static void LogError(object message) => Write(message, LogType.Error, "");

        public static void LogException(Exception exception)
        {
            Write(exception.GetType().Name + ": " + exception.Message, LogType.Exception, exception.StackTrace);
        }

        static void Write(object message, LogType type, string stackTrace)
        {
            string text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            Application.RaiseLog(text, stackTrace, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>
        /// Settable: the host's part, as the player takes it from the build settings.
        /// </summary>
        public static string identifier { get; set; }

        /// <summary>
        /// Settable: the host's part. By default the StreamingAssets folder beside the program.
        /// </summary>
        public static string streamingAssetsPath { get; set; }

        internal static void RaiseLog(string text, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(text, stackTrace, type);
        }

        internal static void Reset()
        {
            logMessageReceived = null;
            identifier = "com.blocks.program";
            streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        }

        static Application()
        {
            Reset();
        }
    }

    /// <summary>
    /// Values last across runs in PlayerPrefs.json beside the program.
    /// </summary>
    public static class PlayerPrefs
    {
        static readonly string file = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json");
        static readonly Dictionary<string, string> values = File.Exists(file)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
            : new Dictionary<string, string>();

        public static float GetFloat(string key, float defaultValue = 0)
        {
            // Both setters share one string dictionary, so a key set by SetString with non-numeric
            // text makes float.Parse throw here. Unity keeps PlayerPrefs typed and returns the
            // default instead.
            return values.TryGetValue(key, out var v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, value.ToString("R", CultureInfo.InvariantCulture));
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return values.TryGetValue(key, out var v) ? v : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Set(key, value);
        }

        public static void DeleteAll()
        {
            values.Clear();
            Save();
        }

        public static void Save()
        {
            File.WriteAllText(file, JsonSerializer.Serialize(values));
        }

        static void Set(string key, string value)
        {
            // Each set rewrites the whole file at once, so values last without Save. Unity keeps
            // changes in memory until Save or quit.
            values[key] = value;
            Save();
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            return assets.TryGetValue(path.Replace('\\', '/'), out var asset) && asset ? asset as T : null;
        }

        /// <summary>
        /// The host's part: puts an asset under a Resources path, as the build would. A GameObject put
        /// here leaves the scene; build it inactive, since the player never wakes an asset.
        /// </summary>
        public static void Add(string path, Object asset)
        {
            assets[path] = asset;
            Engine.MakeAsset(asset);
        }

        internal static void Clear()
        {
            foreach (var asset in assets.Values)
            {
                Engine.DestroyNow(asset);
            }
            assets.Clear();
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// Only the one-type constructor exists here; Unity's RequireComponent also takes two or
        /// three types.
        /// </summary>
        public Type m_Type0, m_Type1, m_Type2;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order)
        {
            this.order = order;
        }

        public int order { get; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static string current = "Main";

        public static event Events.UnityAction<Scene> sceneUnloaded;

        /// <summary>
        /// Loads at once: what DontDestroyOnLoad did not keep is destroyed, then sceneUnloaded is raised.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            // Unloading happens inside this call, while Unity's LoadScene takes effect in the next
            // frame.
            Engine.UnloadScene();
            RaiseUnloaded();
            current = sceneName;
        }

        internal static void RaiseUnloaded()
        {
            sceneUnloaded?.Invoke(new Scene { name = current });
        }
    }
}
