// Stands in for the Unity engine (no rendering): the player loop, driven by a host program or test.
using System;
using System.Collections;
using System.Collections.Generic;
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
    internal static readonly List<KeyValuePair<float, Object>> delayedDestroys = new List<KeyValuePair<float, Object>>();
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
        delayedDestroys.Clear();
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

    // A prefab asset: never active in the scene, kept over level loads; Instantiate makes live copies.
    public static GameObject CreatePrefab(string name) => new GameObject(name, true, null) { prefab = true };

    public static void Run(float seconds, float step = 0.02f)
    {
        for (float t = 0f; t < seconds - 1e-5f; t += step)
        {
            Step(step);
        }
    }

    public static void Step(float seconds = 0.02f)
    {
        Time.Advance(seconds);
        Input.BeginFrame();
        List<Component> all = new List<Component>();
        objects.FindAll(go => go.live).ForEach(go => all.AddRange(go.components));
        foreach (Component c in all)
        {
            if (c is MonoBehaviour mb && Ready(mb, false) && !mb.started)
            {
                mb.started = true;
                if (Invoke(mb, "Start", null, false) is IEnumerator e)
                {
                    mb.StartCoroutine(e);
                }
            }
            else if (!(c is MonoBehaviour) && !c.destroyed && c.owner.live)
            {
                c.EngineStep(seconds);
            }
        }
        Phase(all, "FixedUpdate");
        Phase(all, "Update");
        foreach (Component c in all)
        {
            if (c is MonoBehaviour mb && !mb.destroyed && mb.owner.live)
            {
                mb.RunInvokes();
                mb.RunCoroutines();
            }
        }
        Phase(all, "LateUpdate");
        foreach (KeyValuePair<float, Object> d in delayedDestroys.FindAll(d => d.Key <= Time.time + 1e-5f))
        {
            delayedDestroys.Remove(d);
            Object.Destroy(d.Value);
        }
        while (pendingDestroys.Count > 0)
        {
            Object[] list = pendingDestroys.ToArray();
            pendingDestroys.Clear();
            Array.ForEach(list, DestroyNow);
        }
        foreach (AsyncOperation op in loads.ToArray())
        {
            if (op.Tick())
            {
                loads.Remove(op);
                pendingLevel = op.level;
            }
        }
        if (pendingLevel != null)
        {
            string level = pendingLevel;
            pendingLevel = null;
            foreach (GameObject go in objects.FindAll(go => go.transform.parent == null && !go.keepOnLoad && !go.prefab))
            {
                DestroyNow(go);
            }
            Application.loadedLevelName = level;
            SceneBuilder?.Invoke(level);
        }
        Input.EndFrame();
    }

    private static bool Ready(MonoBehaviour mb, bool started) => !mb.destroyed && mb.owner.live && mb.enabledFlag && mb.awoken && (mb.started || !started);

    private static void Phase(List<Component> all, string message)
    {
        foreach (Component c in all)
        {
            if (c is MonoBehaviour mb && Ready(mb, true))
            {
                Invoke(mb, message, null, false);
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
                else if (c is Behaviour b && b.enabledFlag && b.awoken)
                {
                    Invoke(b, "OnDisable", null, false);
                    (b as MonoBehaviour)?.StopAllCoroutines();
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
            Invoke(c, "Awake", null, false);
        }
        if (c is Behaviour b && b.enabledFlag && c.owner.live && !c.destroyed)
        {
            Invoke(c, "OnEnable", null, false);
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
            Invoke(obj, "OnDisable", null, false);
            Invoke(obj, "OnDestroy", null, false);
        }
        obj.destroyed = !(obj is Transform);
        obj.dying = false;
    }

    private static void Kill(Component c, bool wasLive)
    {
        if (wasLive && c is Behaviour b && b.enabledFlag && b.awoken)
        {
            Invoke(b, "OnDisable", null, false);
        }
        if (c.awoken)
        {
            Invoke(c, "OnDestroy", null, false);
        }
        (c as MonoBehaviour)?.StopAllCoroutines();
        (c as MonoBehaviour)?.CancelInvoke();
        c.destroyed = true;
    }

    // Calls a method by name (any access); with an argument a one-parameter overload is preferred.
    // As in Unity, an exception is logged and the loop goes on.
    internal static object Invoke(object target, string name, object arg, bool hasArg)
    {
        Type type = target.GetType();
        if (!methods.TryGetValue((type, name), out MethodInfo[] found))
        {
            List<MethodInfo> list = new List<MethodInfo>();
            for (Type t = type; t != null; t = t.BaseType)
            {
                list.AddRange(Array.FindAll(t.GetMethods(Any | BindingFlags.DeclaredOnly), m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition));
            }
            methods[(type, name)] = found = list.ToArray();
        }
        MethodInfo zero = Array.Find(found, m => m.GetParameters().Length == 0);
        MethodInfo one = Array.Find(found, m => m.GetParameters().Length == 1 && (!hasArg || (arg == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(arg))));
        MethodInfo pick = hasArg ? one ?? zero : zero ?? one;
        if (pick == null)
        {
            return null;
        }
        Type pt = pick.GetParameters().Length == 1 ? pick.GetParameters()[0].ParameterType : null;
        return Call(target, pick, pt == null ? null : new[] { arg ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) });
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

    private static MemberInfo Member(object target, string name)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            MemberInfo m = (MemberInfo)t.GetField(name, Any | BindingFlags.DeclaredOnly) ?? t.GetProperty(name, Any | BindingFlags.DeclaredOnly);
            if (m != null)
            {
                return m;
            }
        }
        throw new ArgumentException("No field " + name + " on " + target.GetType().Name);
    }

    // A field (private/serialized too) by name, through base classes; numbers are converted to the field's type.
    public static void SetField(object target, string name, object value)
    {
        MemberInfo m = Member(target, name);
        Type ft = (m as FieldInfo)?.FieldType ?? ((PropertyInfo)m).PropertyType;
        if (value != null && !ft.IsInstanceOfType(value))
        {
            value = ft.IsEnum ? Enum.ToObject(ft, value) : Convert.ChangeType(value, ft);
        }
        if (m is FieldInfo f)
        {
            f.SetValue(target, value);
        }
        else
        {
            ((PropertyInfo)m).SetValue(target, value);
        }
    }

    public static object GetField(object target, string name)
    {
        MemberInfo m = Member(target, name);
        return m is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)m).GetValue(target);
    }

    public static void SetTouches(params Touch[] touches) => Input.touchList = touches ?? new Touch[0];
    public static void PressKey(KeyCode key) => Input.pressed.Add(key);
    public static void DeliverRpc(NetworkView view, string name, params object[] args) => NetworkView.Deliver(view, name, args);

    public static void DeliverSerialization(NetworkView view, BitStream stream)
    {
        foreach (MonoBehaviour mb in view.GetComponents<MonoBehaviour>())
        {
            for (Type t = mb.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod("OnSerializeNetworkView", Any | BindingFlags.DeclaredOnly, new[] { typeof(BitStream), typeof(NetworkMessageInfo) });
                if (m != null)
                {
                    Call(mb, m, new object[] { stream, new NetworkMessageInfo(Network.time, view) });
                    break;
                }
            }
        }
    }
}
