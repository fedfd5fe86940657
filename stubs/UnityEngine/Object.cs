// Stands in for the Unity engine (no rendering): UnityEngine.Object, Instantiate, Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    private static int nextId;
    private readonly int _id = ++nextId;
    private string _name = "";
    internal bool destroyed;
    internal bool destroyPending;
    internal bool dying;

    public string name
    {
        get => this is Component c ? c.owner._name : this._name;
        set
        {
            if (this is Component c)
            {
                c.owner._name = value;
            }
            else
            {
                this._name = value;
            }
        }
    }

    public int GetInstanceID() => this._id;
    public override string ToString() => this.name + " (" + this.GetType().FullName + ")";
    public override bool Equals(object other) => other is Object o ? this == o : other == null && this.destroyed;
    public override int GetHashCode() => this._id;

    // A destroyed object compares equal to null, as in Unity.
    public static bool operator ==(Object x, Object y)
    {
        bool xn = (object)x == null || x.destroyed;
        bool yn = (object)y == null || y.destroyed;
        return xn || yn ? xn && yn : ReferenceEquals(x, y);
    }

    public static bool operator !=(Object x, Object y) => !(x == y);
    public static implicit operator bool(Object exists) => exists != null;

    // Deferred to the end of the step.
    public static void Destroy(Object obj)
    {
        if (obj != null && !obj.destroyPending)
        {
            obj.destroyPending = true;
            Host.pendingDestroys.Add(obj);
        }
    }

    public static void Destroy(Object obj, float t) => Host.delayedDestroys.Add(new KeyValuePair<float, Object>(Time.time + t, obj));
    public static void DestroyImmediate(Object obj) => Host.DestroyNow(obj);

    public static void DontDestroyOnLoad(Object target)
    {
        GameObject go = target as GameObject ?? (target as Component)?.gameObject;
        if (go != null)
        {
            go.transform.root.gameObject.keepOnLoad = true;
        }
    }

    public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

    public static Object FindObjectOfType(Type type)
    {
        Object[] all = FindObjectsOfType(type);
        return all.Length > 0 ? all[0] : null;
    }

    public static T[] FindObjectsOfType<T>() where T : Object => Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o);

    // Objects and components of active scene objects only.
    public static Object[] FindObjectsOfType(Type type)
    {
        List<Object> found = new List<Object>();
        foreach (GameObject go in Host.objects)
        {
            if (go.live)
            {
                found.Add(go);
                found.AddRange(go.components);
            }
        }
        return found.FindAll(o => type.IsInstanceOfType(o) && !o.destroyed).ToArray();
    }

    public static Object Instantiate(Object original) => Cloner.Clone(original, null, Quaternion.identity);
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, position, rotation);
    public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, Quaternion.identity);
}

// Deep copy as Unity's Instantiate: hierarchy, components, fields; references into the copy remapped.
internal static class Cloner
{
    private const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    internal static Object Clone(Object original, Vector3? position, Quaternion rotation)
    {
        if (original == null)
        {
            throw new ArgumentException("The Object you want to instantiate is null.");
        }
        GameObject src = original as GameObject ?? (original as Component)?.gameObject;
        Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        List<Component> from = new List<Component>();
        Object copy = src == null ? (Object)Activator.CreateInstance(original.GetType(), true) : CloneObject(src, null, map, from);
        if (src == null)
        {
            CopyFields(original, copy, map);
        }
        from.ForEach(c => CopyFields(c, (Component)map[c], map));
        copy.name = original.name + "(Clone)";
        if (copy is GameObject root)
        {
            if (position.HasValue)
            {
                root.transform.position = position.Value;
                root.transform.rotation = rotation;
            }
            Host.Refresh(root);
        }
        return (Object)map[original];
    }

    private static GameObject CloneObject(GameObject src, Transform parent, Dictionary<object, object> map, List<Component> from)
    {
        GameObject go = new GameObject(src.name, src.selfActive, parent) { layer = src.layer, tag = src.tag };
        map[src] = go;
        Transform st = src.transform;
        map[st] = go.transform;
        go.transform.localPosition = st.localPosition;
        go.transform.localRotation = st.localRotation;
        go.transform.localScale = st.localScale;
        foreach (Component c in src.components)
        {
            if (!(c is Transform) && !c.destroyed)
            {
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                (copy as Behaviour)?.enabled = ((Behaviour)c).enabledFlag;
                map[c] = copy;
                from.Add(c);
            }
        }
        foreach (Transform child in st)
        {
            CloneObject(child.gameObject, go.transform, map, from);
        }
        return go;
    }

    // Every field below the engine's own classes, private ones too; delegates and readonly fields keep the new object's value.
    private static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth = 0)
    {
        for (Type t = src.GetType(); t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform) && t != typeof(GameObject) && t != typeof(object); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(All))
            {
                if (!f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                {
                    f.SetValue(dst, Copy(f.GetValue(src), map, depth));
                }
            }
        }
    }

    private static object Copy(object v, Dictionary<object, object> map, int depth)
    {
        if (v == null || v is string || v is Object || v.GetType().IsValueType || map.ContainsKey(v))
        {
            return Remap(v, map);
        }
        Type type = v.GetType();
        if (v is Array arr && arr.Rank == 1)
        {
            Array a = (Array)arr.Clone();
            for (int i = 0; i < a.Length; i++)
            {
                a.SetValue(Remap(a.GetValue(i), map), i);
            }
            return a;
        }
        if (v is IList list && type.IsGenericType)
        {
            IList l = (IList)Activator.CreateInstance(type);
            foreach (object o in list)
            {
                l.Add(Remap(o, map));
            }
            return l;
        }
        if (type.IsDefined(typeof(SerializableAttribute), false) && depth < 7 && !(v is IEnumerable) && type.GetConstructor(All, Type.EmptyTypes) != null)
        {
            object copy = Activator.CreateInstance(type, true);
            map[v] = copy;
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }
        return v;
    }

    private static object Remap(object o, Dictionary<object, object> map) => o != null && map.TryGetValue(o, out object m) ? m : o;
}
