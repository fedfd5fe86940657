// Stands in for the Unity engine (no rendering): Input as fed by the host, Time, Screen.
using System.Collections.Generic;

namespace UnityEngine;

public enum TouchPhase
{
    Began,
    Moved,
    Stationary,
    Ended,
    Canceled
}

public struct Touch
{
    public Touch(int fingerId, Vector2 position, TouchPhase phase) : this() => (this.fingerId, this.position, this.phase, this.tapCount) = (fingerId, position, phase, 1);

    public int fingerId { get; set; }
    public Vector2 position { get; set; }
    public Vector2 deltaPosition { get; set; }
    public TouchPhase phase { get; set; }
    public int tapCount { get; set; }
}

public enum KeyCode
{
    None = 0,
    Backspace = 8,
    Return = 13,
    Escape = 27,
    Space = 32,
    Menu = 319
}

public sealed class Input
{
    internal static Touch[] touchList = new Touch[0];
    internal static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
    private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

    public static Touch[] touches => (Touch[])touchList.Clone();
    public static int touchCount => touchList.Length;
    public static Touch GetTouch(int index) => touchList[index];

    // A pressed key is down (and held) for one step.
    public static bool GetKeyDown(KeyCode key) => down.Contains(key);

    // The mouse mirrors the first touch.

    internal static void BeginFrame()
    {
        down.UnionWith(pressed);
        pressed.Clear();
    }

    internal static void EndFrame() => down.Clear();

    internal static void Reset()
    {
        touchList = new Touch[0];
        pressed.Clear();
        down.Clear();
    }
}

public sealed class Time
{

    public static float time { get; private set; }
    public static float deltaTime { get; private set; }
    public static float fixedDeltaTime { get; set; } = 0.02f;
    public static float timeScale { get; set; } = 1f;
    public static int frameCount { get; private set; }

    internal static void Advance(float seconds)
    {
        deltaTime = seconds * timeScale;
        time += deltaTime;
        frameCount++;
    }

    internal static void Reset()
    {
        time = 0f;
        deltaTime = 0f;
        timeScale = 1f;
    }
}

public sealed class Screen
{
    /// <summary>
    /// Unity's Screen.width and height are read-only and give the real display; here both are
    /// settable, 800 by 480 unless a host changes them.
    /// </summary>
    public static int width { get; set; } = 800;
    public static int height { get; set; } = 480;
}
