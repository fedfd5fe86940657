// Stands in for the Unity engine (no rendering): GameObject with the Unity 3/4 `active` API.
using System;
using System.Collections.Generic;
using System.Linq;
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
    public NetworkView networkView => this.GetComponent<NetworkView>();
    public int layer { get; set; }

    // Unity 3: reads as activeInHierarchy, writes the object's own flag.
    public bool active { get => this.activeInHierarchy; set => this.SetActive(value); }
    public bool activeInHierarchy => this.selfActive && (this.transform.parent == null || this.transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        this.selfActive = value;
        Host.Refresh(this);
    }

    public void SetActiveRecursively(bool state)
    {
        this.Tree(true).ToList().ForEach(go => go.selfActive = state);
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
    public Component GetComponent(Type type) => this.components.Find(type.IsInstanceOfType);
    public T[] GetComponents<T>() where T : Component => this.components.OfType<T>().ToArray();

    // Unity 3/4: active objects only (self first) unless includeInactive.
    public T GetComponentInChildren<T>() where T : Component => this.GetComponentsInChildren<T>().FirstOrDefault();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component => this.Tree(includeInactive).SelectMany(go => go.GetComponents<T>()).ToArray();
    private IEnumerable<GameObject> Tree(bool all) => all || this.activeInHierarchy ? this.transform.children.SelectMany(c => c.gameObject.Tree(all)).Prepend(this) : Enumerable.Empty<GameObject>();

    public void SendMessage(string methodName) => this.Send(methodName);
    public void SendMessage(string methodName, object value) => this.Send(methodName, value);

    // On every MonoBehaviour: the method (any access) taking the value, else taking nothing.
    private void Send(string methodName, params object[] args)
    {
        foreach (Component c in this.components.ToArray())
        {
            if (c is MonoBehaviour)
            {
                Host.Invoke(c, methodName, Host.Find(c.GetType(), methodName, args) != null ? args : new object[0]);
            }
        }
    }

    /// <summary>
    /// Unlike Unity's Find, a name with slashes is not read as a path through the hierarchy; it
    /// must equal one object's whole name.
    /// </summary>
    public static GameObject Find(string name) => Host.objects.Find(go => go.live && go.activeInHierarchy && go.name == name);
}
