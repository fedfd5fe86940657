// Stands in for the Unity engine (no rendering): Application, level loading, Debug, SystemInfo, Gizmos.
using System;
using System.IO;

namespace UnityEngine
{
    public sealed class Application
    {
        public static bool isEditor { get; set; }
        public static string loadedLevelName { get; internal set; } = "";
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static bool isPlaying { get { return true; } }
        public static string version { get { return "1.0"; } }
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        public static bool isLoadingLevel
        {
            get { return Host.pendingLevel != null || Host.loads.Count > 0; }
        }

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Path.GetTempPath(), "unity-standin-data");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string dataPath
        {
            get { return AppContext.BaseDirectory; }
        }

        public static string temporaryCachePath
        {
            get { return persistentDataPath; }
        }

        // Takes effect at the end of the current step.
        public static void LoadLevel(string name)
        {
            Host.pendingLevel = name;
        }

        public static AsyncOperation LoadLevelAsync(string levelName)
        {
            AsyncOperation op = new AsyncOperation(levelName);
            Host.loads.Add(op);
            return op;
        }

        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
            Host.OpenedUrls.Add(url);
        }

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            Host.QuitRequested = true;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal readonly string level;
        private int _steps;

        internal AsyncOperation(string level)
        {
            this.level = level;
        }

        public bool isDone { get; private set; }
        public float progress { get; private set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }

        // True on the step the level loads (the third).
        internal bool Tick()
        {
            this._steps++;
            this.progress = this._steps >= 3 ? 1f : this._steps * 0.3f;
            this.isDone = this._steps >= 3;
            return this.isDone;
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public enum SystemLanguage
    {
        Chinese = 6, Danish = 8, Dutch = 9, English = 10, Finnish = 13, French = 14, German = 15, Italian = 21, Japanese = 22,
        Korean = 23, Norwegian = 26, Polish = 27, Portuguese = 28, Russian = 30, Spanish = 34, Swedish = 35, Unknown = 40
    }

    public sealed class SystemInfo
    {
        public static string operatingSystem
        {
            get { return "Android OS (stand-in) / " + Environment.OSVersion; }
        }

        public static string deviceUniqueIdentifier
        {
            get { return "standin-device"; }
        }

        public static string deviceModel
        {
            get { return "Stand-in"; }
        }
    }

    public sealed class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void Log(object message, Object context)
        {
            Log(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogWarning(object message, Object context)
        {
            LogWarning(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }

        public static void LogError(object message, Object context)
        {
            LogError(message);
        }

        public static void LogException(Exception exception)
        {
            LogError(exception);
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f)
        {
        }

        public static void Break()
        {
        }

        public static bool isDebugBuild
        {
            get { return true; }
        }
    }

    public sealed class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }
}
