// Stand-in for the Unity engine: Application. The host sets where the project's Assets folder is; without it
// the folder is found above the running program (src/Assets of this checkout).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static string s_dataPath;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        internal static void raiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback cb = logMessageReceived;
            if (cb != null) cb(condition, stackTrace, type);
        }

        public static string dataPath
        {
            get
            {
                if (s_dataPath == null)
                    for (DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null && s_dataPath == null; d = d.Parent)
                        if (Directory.Exists(Path.Combine(d.FullName, "src/Assets"))) s_dataPath = Path.Combine(d.FullName, "src/Assets").Replace('\\', '/');
                return s_dataPath;
            }
            internal set { s_dataPath = value; }
        }

        public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }

        static string s_persistentDataPath;

        // Where the game keeps its saves; the host sets it from its option.
        public static string persistentDataPath
        {
            get { return s_persistentDataPath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity3d", productName).Replace('\\', '/'); }
            internal set { s_persistentDataPath = value; }
        }

        public static string productName = "Game";
        public static bool isPlaying { get { return true; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static bool isMobilePlatform { get { return false; } }
        public static bool isEditor { get { return false; } }

        // The host ends the program after the frame in which this was called.
        public static void Quit()
        {
            Engine.quitRequested = true;
        }

        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL " + url);
        }
    }

    public enum RuntimePlatform { WindowsEditor, WindowsPlayer, LinuxPlayer, OSXPlayer, Android, IPhonePlayer }
}
