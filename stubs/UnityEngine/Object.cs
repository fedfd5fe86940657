// Stands in for the Unity engine (no rendering): UnityEngine.Object, Instantiate, Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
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

    private Object Holder => this is Component c ? c.owner : this;
    public string name { get => this.Holder._name; set => this.Holder._name = value; }

    public int GetInstanceID() => this._id;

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

    /// <summary>
    /// The object's root is marked even when target sits under a parent; Unity only honours
    /// DontDestroyOnLoad on root objects and their components, and logs a warning otherwise.
    /// </summary>
    public static void DontDestroyOnLoad(Object target) => ((target as Component)?.gameObject ?? (GameObject)target).transform.root.gameObject.keepOnLoad = true;

    // Objects and components of active scene objects only.
    public static Object[] FindObjectsOfType(Type type) => Host.objects.FindAll(go => go.live && go.activeInHierarchy).SelectMany(go => go.components.Prepend<Object>(go)).Where(type.IsInstanceOfType).ToArray();
    public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
    public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
    public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
    public static Object Instantiate(Object original) => Cloner.Clone(original, null, Quaternion.identity);
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, position, rotation);
}

// Deep copy as Unity's Instantiate: hierarchy, components, fields; references into the copy remapped.
internal static class Cloner
{
    private const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    private static readonly Type[] Engine = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(object) };

    internal static Object Clone(Object original, Vector3? position, Quaternion rotation)
    {
        GameObject src = original as GameObject ?? (original as Component)?.gameObject;
        Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        List<Component> from = new List<Component>();
        Object copy = src == null ? (Object)Activator.CreateInstance(original.GetType(), true) : CloneObject(src, null, map, from);
        if (src == null)
        {
            map[original] = copy;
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
        GameObject go = new GameObject(src.name, src.selfActive, parent) { layer = src.layer };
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

    // Fields below the engine classes, private too; delegates and readonly fields are left.
    private static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth = 0)
    {
        // Private and NonSerialized fields are copied too; Unity's Instantiate copies only
        // serialized fields, so other field values are not carried over to a Unity copy.
        for (Type t = src.GetType(); Array.IndexOf(Engine, t) < 0; t = t.BaseType)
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
        if (v is IList list && (type.IsSZArray || type.IsGenericType))
        {
            IList l = type.IsSZArray ? (IList)((Array)v).Clone() : (IList)Activator.CreateInstance(type);
            for (int i = 0; i < list.Count; i++)
            {
                _ = type.IsSZArray ? l[i] = Copy(list[i], map, depth) : l.Add(Copy(list[i], map, depth));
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
