// Stand-in for UnityEngine (core): Debug writes to the console; Application records what the host is asked to do.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception e) => Console.WriteLine("Exception: " + e);
    }

    public static class Application
    {
        // Host functions: the stand-in only records what was asked.
        public static readonly List<string> openedURLs = new List<string>();
        public static bool quitRequested;
        /// <summary>
        /// Always true here, while Unity gives false when code runs outside play mode in the
        /// editor.
        /// </summary>
        public static bool isPlaying => true;
        public static string dataPath => AppContext.BaseDirectory;
        public static string persistentDataPath
        {
            get
            {
                var p = Environment.GetEnvironmentVariable("LORMEZA_DATA") ?? Path.Combine(Path.GetTempPath(), "LORMEZA");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        public static void OpenURL(string url) => openedURLs.Add(url);
        public static void Quit() => quitRequested = true;
        static Application() => Engine.onReset += () => { openedURLs.Clear(); quitRequested = false; };
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed 1920 by 1080 in this stub, while Unity reports the size of the actual window.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }
}
