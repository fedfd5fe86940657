// Stands in for the Unity engine (no rendering): the player loop, driven by a host program or test.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public sealed class SentRpc
{
    public NetworkView View;
    public string Name;
    public RPCMode Mode;
    public object[] Args;
}

public static class Host
{
    private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    internal static readonly List<GameObject> objects = new List<GameObject>();
    internal static readonly List<Object> pendingDestroys = new List<Object>();
    internal static readonly List<AsyncOperation> loads = new List<AsyncOperation>();
    internal static string pendingLevel;
    private static readonly Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();

    public static Action<string> SceneBuilder;
    public static readonly List<string> OpenedUrls = new List<string>();
    public static bool QuitRequested;
    public static readonly List<SentRpc> SentRpcs = new List<SentRpc>();
    public static ConnectionTesterStatus ConnectionTestResult = ConnectionTesterStatus.NATpunchthroughFullCone;

    public static void Reset()
    {
        foreach (GameObject go in objects.ToArray())
        {
            DestroyNow(go);
        }
        objects.Clear();
        pendingDestroys.Clear();
        loads.Clear();
        pendingLevel = null;
        Time.Reset();
        Input.Reset();
        OpenedUrls.Clear();
        QuitRequested = false;
        SentRpcs.Clear();
        ConnectionTestResult = ConnectionTesterStatus.NATpunchthroughFullCone;
        SceneBuilder = null;
        Application.loadedLevelName = "";
        Application.isEditor = false;
        Network.Reset();
        Resources.cache.Clear();
        PlayerPrefs.Load();
    }

    // The game closes: every live behaviour gets OnApplicationQuit.
    public static void Quit()
    {
        // Only OnApplicationQuit is sent here, and every object stays live afterwards; when Unity
        // quits, it goes on to send OnDisable and OnDestroy as the scene is torn down.
        objects.FindAll(go => go.live).SelectMany(go => go.components).OfType<MonoBehaviour>().ToList().ForEach(mb => Invoke(mb, "OnApplicationQuit"));
    }

    // A prefab: never live, kept over level loads; Instantiate makes live copies.
    public static GameObject CreatePrefab(string name) => new GameObject(name, true, null) { prefab = true };

    public static void Run(float seconds, float step = 0.02f)
    {
        for (float t = 0f; t < seconds - 1e-5f; t += step)
        {
            Step(step);
        }
    }

    // Start, FixedUpdate, Update, Invoke and coroutines, LateUpdate, destroys, a level load.
    public static void Step(float seconds = 0.02f)
    {
        Time.Advance(seconds);
        Input.BeginFrame();
        List<Component> components = objects.FindAll(go => go.live).SelectMany(go => go.components).ToList();
        // Rigidbodies move only by velocity times the step, and they move before any script runs;
        // Unity's physics also applies gravity, drag and collisions, and none of that happens
        // here.
        components.OfType<Rigidbody>().ToList().ForEach(r => r.transform.position += r.velocity * seconds);
        List<MonoBehaviour> all = components.OfType<MonoBehaviour>().ToList();
        Each(all, mb => !mb.started && mb.enabledFlag, mb =>
        {
            mb.started = true;
            if (Invoke(mb, "Start") is IEnumerator e)
            {
                mb.StartCoroutine(e);
            }
        });
        // FixedUpdate runs exactly once per Step, with the step's length; Unity instead runs it on
        // its own fixed timestep, zero or more times per frame.
        Each(all, Enabled, mb => Invoke(mb, "FixedUpdate"));
        Each(all, Enabled, mb => Invoke(mb, "Update"));
        Each(all, mb => true, mb => mb.RunInvokesAndCoroutines());
        Each(all, Enabled, mb => Invoke(mb, "LateUpdate"));
        while (pendingDestroys.Count > 0)
        {
            Object[] list = pendingDestroys.ToArray();
            pendingDestroys.Clear();
            Array.ForEach(list, DestroyNow);
        }
        loads.FindAll(op => op.Tick()).ForEach(op => pendingLevel = op.level);
        loads.RemoveAll(op => op.isDone);
        if (pendingLevel != null)
        {
            string level = pendingLevel;
            pendingLevel = null;
            objects.FindAll(go => go.transform.parent == null && !go.keepOnLoad && !go.prefab).ForEach(DestroyNow);
            Application.loadedLevelName = level;
            SceneBuilder?.Invoke(level);
        }
        Input.EndFrame();
    }

    private static bool Enabled(MonoBehaviour mb) => mb.enabledFlag && mb.started;

    private static void Each(List<MonoBehaviour> all, Predicate<MonoBehaviour> when, Action<MonoBehaviour> action)
    {
        foreach (MonoBehaviour mb in all)
        {
            if (!mb.destroyed && mb.owner.live && mb.awoken && when(mb))
            {
                action(mb);
            }
        }
    }

    // Awake on first activation; OnEnable/OnDisable as the object's activeInHierarchy changes.
    internal static void Refresh(GameObject go)
    {
        bool live = !go.destroyed && !go.dying && go.activeInHierarchy && !go.transform.root.gameObject.prefab;
        if (live != go.live)
        {
            go.live = live;
            foreach (Component c in go.components.ToArray())
            {
                if (go.live != live)
                {
                    return;
                }
                if (live)
                {
                    Wake(c);
                }
                else
                {
                    Disable(c);
                }
            }
        }
        foreach (Transform child in go.transform)
        {
            Refresh(child.gameObject);
        }
    }

    internal static void Wake(Component c)
    {
        if (!c.awoken)
        {
            c.awoken = true;
            Invoke(c, "Awake");
        }
        if (c is Behaviour b && b.enabledFlag && c.owner.live && !c.destroyed)
        {
            Invoke(c, "OnEnable");
        }
    }

    internal static void DestroyNow(Object obj)
    {
        if ((object)obj == null || obj.destroyed || obj.dying)
        {
            return;
        }
        obj.dying = true;
        if (obj is GameObject go)
        {
            foreach (Transform child in go.transform)
            {
                DestroyNow(child.gameObject);
            }
            bool wasLive = go.live;
            go.live = false;
            Array.ForEach(go.components.ToArray(), c => Kill(c, wasLive));
            go.transform.AttachTo(null);
            objects.Remove(go);
        }
        else if (obj is Component c && !(c is Transform))
        {
            Kill(c, c.owner.live);
            c.owner.components.Remove(c);
        }
        else if (obj is ScriptableObject)
        {
            Invoke(obj, "OnDisable");
            Invoke(obj, "OnDestroy");
        }
        obj.destroyed = !(obj is Transform);
        obj.dying = false;
    }

    private static void Disable(Component c)
    {
        if (c is Behaviour b && b.enabledFlag && b.awoken)
        {
            Invoke(b, "OnDisable");
        }
        (c as MonoBehaviour)?.StopAllCoroutines();
    }

    private static void Kill(Component c, bool wasLive)
    {
        if (wasLive)
        {
            Disable(c);
        }
        if (c.awoken)
        {
            Invoke(c, "OnDestroy");
        }
        (c as MonoBehaviour)?.CancelInvoke();
        c.destroyed = true;
    }

    // Calls the method of that name (any access) taking these arguments, if there is one.
    internal static object Invoke(object target, string name, params object[] args)
    {
        MethodInfo m = Find(target.GetType(), name, args);
        return m == null ? null : Call(target, m, args);
    }

    internal static MethodInfo Find(Type type, string name, object[] args)
    {
        if (!methods.TryGetValue((type, name), out MethodInfo[] found))
        {
            List<MethodInfo> list = new List<MethodInfo>();
            for (Type t = type; t != null; t = t.BaseType)
            {
                list.AddRange(Array.FindAll(t.GetMethods(Any | BindingFlags.DeclaredOnly), m => m.Name == name && !m.IsGenericMethodDefinition));
            }
            methods[(type, name)] = found = list.ToArray();
        }
        return Array.Find(found, m => m.GetParameters().Length == args.Length && Array.TrueForAll(m.GetParameters(), p => args[p.Position] == null ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(args[p.Position])));
    }

    internal static object Call(object target, MethodInfo m, object[] args)
    {
        try
        {
            return m.Invoke(target, args);
        }
        catch (TargetInvocationException e)
        {
            Debug.LogException(e.InnerException);
            return null;
        }
    }

    private static FieldInfo Field(object target, string name)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            if (t.GetField(name, Any | BindingFlags.DeclaredOnly) is FieldInfo f)
            {
                return f;
            }
        }
        throw new ArgumentException("No field " + name + " on " + target.GetType().Name);
    }

    // A field by name (any access, through base classes); numbers converted.
    public static void SetField(object target, string name, object value)
    {
        FieldInfo f = Field(target, name);
        Type ft = f.FieldType;
        f.SetValue(target, value == null || ft.IsInstanceOfType(value) ? value : ft.IsEnum ? Enum.ToObject(ft, value) : Convert.ChangeType(value, ft));
    }

    public static object GetField(object target, string name) => Field(target, name).GetValue(target);

    public static void SetTouches(params Touch[] touches) => Input.touchList = touches ?? new Touch[0];
    public static void PressKey(KeyCode key) => Input.pressed.Add(key);
    public static void DeliverRpc(NetworkView view, string name, params object[] args) => NetworkView.Deliver(view, name, args);

    public static void DeliverSerialization(NetworkView view, BitStream stream)
    {
        foreach (MonoBehaviour mb in view.GetComponents<MonoBehaviour>())
        {
            Invoke(mb, "OnSerializeNetworkView", stream, new NetworkMessageInfo(Network.time, view));
        }
    }
}
