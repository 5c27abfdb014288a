// Stand-in for the Unity engine: time, logging, the application, JSON, the screen and the legacy
// mouse input. The host sets what Unity would read from the device and the platform.
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    /// <summary>Log lines go to standard error.</summary>
    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    public static class Application
    {
        /// <summary>The folder the host gives; Unity picks a per-user folder.</summary>
        public static string persistentDataPath { get; set; } = ".";

        /// <summary>Raised by Quit; the host ends when it sees it. Nothing here ends the process.</summary>
        public static event Action quitting;

        public static void Quit() => quitting?.Invoke();

        internal static void Reset() => quitting = null;
    }

    /// <summary>Hands on to Newtonsoft.Json, writing public fields as JsonUtility does.</summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static string ToJson(object obj, bool prettyPrint = false) =>
            JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    /// <summary>Legacy input: the host feeds the mouse.</summary>
    public static class Input
    {
        private static readonly bool[] Buttons = new bool[3];

        public static Vector3 mousePosition { get; set; }
        public static bool GetMouseButton(int button) => Buttons[button];
        public static void SetMouseButton(int button, bool held) => Buttons[button] = held;
    }
}
