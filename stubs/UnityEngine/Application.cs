// Stands in for the Unity engine (no rendering): Application, level loading, Debug, SystemInfo, Gizmos.
using System;
using System.IO;

namespace UnityEngine;

public sealed class Application
{
    public static bool isEditor { get; set; }
    public static string loadedLevelName { get; internal set; } = "";
    public static SystemLanguage systemLanguage => SystemLanguage.English;

    // UNITY_DATA_PATH, else a folder in the temp directory.
    public static string persistentDataPath => Directory.CreateDirectory(Environment.GetEnvironmentVariable("UNITY_DATA_PATH") is string p && p != "" ? p : Path.Combine(Path.GetTempPath(), "unity-standin-data")).FullName;

    // Takes effect at the end of the current step.
    public static void LoadLevel(string name) => Host.pendingLevel = name;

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

// Done (and the level loaded) at the end of the third step.
public class AsyncOperation(string level) : YieldInstruction
{
    internal readonly string level = level;
    private int _steps;

    public bool isDone => this._steps >= 3;
    public float progress => this.isDone ? 1f : this._steps * 0.3f;
    internal bool Tick() => ++this._steps >= 3;
}

public enum SystemLanguage
{
    English,
    French,
    German,
    Unknown
}

public sealed class SystemInfo
{
    public static string operatingSystem => "Android OS (stand-in)";
}

public sealed class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    public static void LogError(object message) => Console.WriteLine("Error: " + message);
    public static void LogException(Exception exception) => LogError(exception);
}

public sealed class Gizmos
{
    public static Color color { get; set; }

    public static void DrawWireSphere(Vector3 center, float radius)
    {
    }
}
