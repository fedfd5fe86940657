// Stands in for the Unity engine (no rendering): Component, Behaviour and the built-in components.
using System;
using System.Collections.Generic;

namespace UnityEngine;

public class Component : Object
{
    internal GameObject owner;
    internal bool awoken;

    public GameObject gameObject => this.owner;
    public Transform transform => this.owner.transform;
    public Rigidbody rigidbody => this.owner.rigidbody;
    public Animation animation => this.owner.animation;
    public Renderer renderer => this.owner.renderer;
    public NetworkView networkView => this.owner.networkView;
    public T GetComponent<T>() where T : Component => this.owner.GetComponent<T>();
    public Component GetComponent(Type type) => this.owner.GetComponent(type);
    public T[] GetComponents<T>() where T : Component => this.owner.GetComponents<T>();
    public T GetComponentInChildren<T>() where T : Component => this.owner.GetComponentInChildren<T>();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component => this.owner.GetComponentsInChildren<T>(includeInactive);
    public void SendMessage(string methodName) => this.owner.SendMessage(methodName);
    public void SendMessage(string methodName, object value) => this.owner.SendMessage(methodName, value);
}

public class Behaviour : Component
{
    internal bool enabledFlag = true;

    public bool enabled
    {
        get => this.enabledFlag;
        set
        {
            if (this.enabledFlag != value)
            {
                this.enabledFlag = value;
                if (this.owner != null && this.owner.live && this.awoken)
                {
                    Host.Invoke(this, value ? "OnEnable" : "OnDisable");
                }
            }
        }
    }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class RequireComponent(Type requiredComponent) : Attribute
{
    public Type m_Type0 = requiredComponent;
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute
{
}

public class Collider : Component
{
    public bool enabled { get; set; } = true;
}

public class BoxCollider : Collider
{
    public Vector3 center { get; set; }
    public Vector3 size { get; set; } = Vector3.one;
}

public class Renderer : Component
{
    private Bounds? _bounds;

    public bool enabled { get; set; } = true;

    // World bounds: set by a host, else a unit mesh at the transform.
    public Bounds bounds { get => this._bounds ?? new Bounds(this.transform.position, this.transform.lossyScale); set => this._bounds = value; }
}

// No gravity or collisions: each step the body moves by its velocity.
public class Rigidbody : Component
{
    public Vector3 velocity { get; set; }
}

public sealed class AnimationClip : Object
{
    /// <summary>
    /// Unlike Unity, where length comes from the clip's keys and cannot be set, here it is a
    /// settable number, one second unless a caller sets it.
    /// </summary>
    public float length { get; set; } = 1f;
}

[Serializable]
public sealed class AnimationState
{
    public AnimationClip clip { get; internal set; }
    public string name { get; internal set; }
    public float time { get; set; }
    public bool enabled { get; set; }
    public float length => this.clip.length;
}

// Keeps clips and states; timing is the caller's (NGUI's ActiveAnimation uses the clip length).
public sealed class Animation : Behaviour
{
    private List<AnimationState> _states = new List<AnimationState>();

    public AnimationClip clip { get; set; }

    public AnimationState this[string name]
    {
        get
        {
            AnimationState s = this._states.Find(x => x.name == name);
            return s == null && this.clip != null && this.clip.name == name ? this.AddClip(this.clip, name) : s;
        }
    }

    public AnimationState AddClip(AnimationClip clip, string newName)
    {
        this._states.RemoveAll(s => s.name == newName);
        AnimationState state = new AnimationState { clip = clip, name = newName };
        this._states.Add(state);
        this.clip = this.clip ?? clip;
        return state;
    }

    public bool Play() => this.clip != null && this.Play(this.clip.name);

    public bool Play(string animation)
    {
        AnimationState state = this[animation];
        this._states.ForEach(s => s.enabled = s == state);
        return state != null;
    }

    /// <summary>
    /// Unity's Sample applies the enabled states to the object at their times; this stub does
    /// nothing, so no pose ever changes.
    /// </summary>
    public void Sample()
    {
    }
}

public class Material : Object
{
}

public class TextAsset : Object
{
    public TextAsset(string text = "", string name = "")
    {
        this.text = text;
        this.name = name;
    }

    public string text { get; }
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

    public static ScriptableObject CreateInstance(Type type)
    {
        ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
        Host.Invoke(so, "Awake");
        Host.Invoke(so, "OnEnable");
        return so;
    }
}

public sealed class AudioClip : Object
{
}

public class AudioSource : Behaviour
{
    public AudioClip clip { get; set; }
    public float volume { get; set; } = 1f;
    public bool loop { get; set; }
    public bool isPlaying { get; private set; }
    /// <summary>
    /// Unlike Unity, nothing is heard and isPlaying stays true until Stop, even with no clip or
    /// after a clip would have ended.
    /// </summary>
    public void Play() => this.isPlaying = true;
    public void Stop() => this.isPlaying = false;
}

public sealed class Camera : Behaviour
{
    public float orthographicSize { get; set; } = 1f;
}
