// Stands in for the Unity engine (no rendering): GameObject with the Unity 3/4 `active` API.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    internal bool selfActive = true;
    internal bool live;
    internal bool keepOnLoad;
    internal bool prefab;

    public GameObject(string name = "New Game Object") : this(name, true, null)
    {
        Host.Refresh(this);
    }

    internal GameObject(string name, bool active, Transform parent)
    {
        this.name = name;
        this.selfActive = active;
        this.transform = new Transform();
        this.Attach(this.transform);
        Host.objects.Add(this);
        this.transform.AttachTo(parent);
    }

    public Transform transform { get; }
    public GameObject gameObject => this;
    public Rigidbody rigidbody => this.GetComponent<Rigidbody>();
    public Animation animation => this.GetComponent<Animation>();
    public Renderer renderer => this.GetComponent<Renderer>();
    public Collider collider => this.GetComponent<Collider>();
    public AudioSource audio => this.GetComponent<AudioSource>();
    public NetworkView networkView => this.GetComponent<NetworkView>();
    public int layer { get; set; }
    public string tag { get; set; } = "Untagged";
    public bool CompareTag(string tag) => this.tag == tag;

    // Unity 3: reads as activeInHierarchy, writes the object's own flag.
    public bool active { get => this.activeInHierarchy; set => this.SetActive(value); }
    public bool activeSelf => this.selfActive;
    public bool activeInHierarchy => this.selfActive && (this.transform.parent == null || this.transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        this.selfActive = value;
        Host.Refresh(this);
    }

    public void SetActiveRecursively(bool state)
    {
        foreach (Transform t in this.GetComponentsInChildren<Transform>(true))
        {
            t.gameObject.selfActive = state;
        }
        Host.Refresh(this);
    }

    internal void Attach(Component c)
    {
        c.owner = this;
        this.components.Add(c);
    }

    public T AddComponent<T>() where T : Component => (T)this.AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        foreach (RequireComponent rc in type.GetCustomAttributes<RequireComponent>(true))
        {
            if (this.GetComponent(rc.m_Type0) == null)
            {
                this.AddComponent(rc.m_Type0);
            }
        }
        Component c = (Component)Activator.CreateInstance(type, true);
        this.Attach(c);
        if (this.live)
        {
            Host.Wake(c);
        }
        return c;
    }

    public T GetComponent<T>() where T : Component => (T)this.GetComponent(typeof(T));
    public Component GetComponent(Type type) => this.components.Find(c => type.IsInstanceOfType(c) && !c.destroyed);
    public T[] GetComponents<T>() where T : Component => Array.ConvertAll(this.GetComponents(typeof(T)), c => (T)c);
    public Component[] GetComponents(Type type) => this.components.FindAll(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray();

    // Unity 3/4: active objects only (self included) unless includeInactive.
    public T GetComponentInChildren<T>() where T : Component
    {
        T[] all = this.GetComponentsInChildren<T>();
        return all.Length > 0 ? all[0] : null;
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
    {
        List<T> found = new List<T>();
        Collect(this.transform, includeInactive, found);
        return found.ToArray();
    }

    private static void Collect<T>(Transform t, bool includeInactive, List<T> found) where T : Component
    {
        if (includeInactive || t.gameObject.activeInHierarchy)
        {
            found.AddRange(t.gameObject.GetComponents<T>());
            for (int i = 0; i < t.childCount; i++)
            {
                Collect(t.GetChild(i), includeInactive, found);
            }
        }
    }

    public void SendMessage(string methodName) => this.Send(methodName, null, false);
    public void SendMessage(string methodName, object value) => this.Send(methodName, value, true);

    // Calls the method (any access) on every MonoBehaviour of this object.
    internal void Send(string methodName, object value, bool hasValue)
    {
        foreach (Component c in this.components.ToArray())
        {
            if (c is MonoBehaviour && !c.destroyed)
            {
                Host.Invoke(c, methodName, value, hasValue);
            }
        }
    }

    public static GameObject Find(string name) => Host.objects.Find(go => go.live && Matches(go.transform, name.TrimStart('/')));

    private static bool Matches(Transform t, string path)
    {
        int slash = path.LastIndexOf('/');
        return slash < 0 ? t.name == path : t.name == path.Substring(slash + 1) && t.parent != null && Matches(t.parent, path.Substring(0, slash));
    }
}
