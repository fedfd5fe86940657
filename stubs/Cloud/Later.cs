// Stands in for the asynchronous answers of the plugins and services: runs callbacks on a later step.
using System;
using System.Collections.Generic;
using UnityEngine;

internal class Later : MonoBehaviour
{
    private static Later driver;
    private static readonly List<KeyValuePair<float, Action>> queue = new List<KeyValuePair<float, Action>>();

    internal static void Run(Action action)
    {
        if (driver == null)
        {
            // The world was reset (or this is the first call): older answers are dropped.
            queue.Clear();
            GameObject go = new GameObject("StubCallbacks");
            DontDestroyOnLoad(go);
            driver = go.AddComponent<Later>();
        }
        queue.Add(new KeyValuePair<float, Action>(Time.time, action));
    }

    internal static bool IsQueued(Action action)
    {
        return driver != null && queue.Exists(p => p.Value == action);
    }

    internal static void Cancel(Action action)
    {
        queue.RemoveAll(p => p.Value == action);
    }

    private void Update()
    {
        float now = Time.time;
        List<KeyValuePair<float, Action>> due = queue.FindAll(p => p.Key < now);
        queue.RemoveAll(p => p.Key < now);
        foreach (KeyValuePair<float, Action> p in due)
        {
            p.Value();
        }
    }
}
