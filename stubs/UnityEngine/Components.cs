// Stands in for the Unity engine (no rendering): Component, Behaviour and the built-in components.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Component : Object
{
    internal GameObject owner;
    internal bool awoken;

    public GameObject gameObject => this.owner;
    public Transform transform => this.owner.transform;
    public string tag { get => this.owner.tag; set => this.owner.tag = value; }
    public Rigidbody rigidbody => this.owner.rigidbody;
    public Animation animation => this.owner.animation;
    public Renderer renderer => this.owner.renderer;
    public Collider collider => this.owner.collider;
    public AudioSource audio => this.owner.audio;
    public NetworkView networkView => this.owner.networkView;
    public bool CompareTag(string tag) => this.owner.tag == tag;
    public T GetComponent<T>() where T : Component => this.owner.GetComponent<T>();
    public Component GetComponent(Type type) => this.owner.GetComponent(type);
    public T[] GetComponents<T>() where T : Component => this.owner.GetComponents<T>();
    public T GetComponentInChildren<T>() where T : Component => this.owner.GetComponentInChildren<T>();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component => this.owner.GetComponentsInChildren<T>(includeInactive);
    public void SendMessage(string methodName) => this.owner.SendMessage(methodName);
    public void SendMessage(string methodName, object value) => this.owner.SendMessage(methodName, value);

    // Per-step work of built-in components (animation time, rigidbody motion).
    internal virtual void EngineStep(float dt)
    {
    }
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
                    Host.Invoke(this, value ? "OnEnable" : "OnDisable", null, false);
                }
            }
        }
    }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class RequireComponent : Attribute
{
    public Type m_Type0;

    public RequireComponent(Type requiredComponent)
    {
        this.m_Type0 = requiredComponent;
    }
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute
{
}

public class Collider : Component
{
    public bool enabled { get; set; } = true;
    public bool isTrigger { get; set; }
    public virtual Bounds bounds => new Bounds(this.transform.position, this.transform.lossyScale);
}

public class BoxCollider : Collider
{
    public Vector3 center { get; set; }
    public Vector3 size { get; set; } = Vector3.one;

    public override Bounds bounds
    {
        get
        {
            Vector3 s = Vector3.Scale(this.size, this.transform.lossyScale);
            return new Bounds(this.transform.TransformPoint(this.center), new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
        }
    }
}

public class Renderer : Component
{
    private Bounds? _bounds;

    public bool enabled { get; set; } = true;
    public Material material { get; set; }
    public Material sharedMaterial { get => this.material; set => this.material = value; }

    // World bounds: set by a host, else a unit mesh at the transform.
    public Bounds bounds { get => this._bounds ?? new Bounds(this.transform.position, this.transform.lossyScale); set => this._bounds = value; }
}

public class Rigidbody : Component
{
    public Vector3 velocity { get; set; }
    public bool isKinematic { get; set; }
    public bool useGravity { get; set; }
    public float mass { get; set; } = 1f;
    public Vector3 position { get => this.transform.position; set => this.transform.position = value; }
    public void AddForce(Vector3 force) => this.velocity += force * (Time.fixedDeltaTime / this.mass);

    // No gravity or collisions: the body moves by its velocity.
    internal override void EngineStep(float dt)
    {
        if (!this.isKinematic)
        {
            this.transform.position += this.velocity * dt;
        }
    }
}

public sealed class AnimationClip : Object
{
    public float length { get; set; } = 1f;
    public bool loop { get; set; }
}

public sealed class AnimationState
{
    public AnimationClip clip { get; internal set; }
    public string name { get; internal set; }
    public float time { get; set; }
    public float speed { get; set; } = 1f;
    public bool enabled { get; set; }
    public float length => this.clip.length;
    public float normalizedTime { get => this.time / this.length; set => this.time = value * this.length; }
}

// Plays clips in time only: a clip plays for its length, a looping one until stopped.
public sealed class Animation : Behaviour, IEnumerable
{
    private readonly List<AnimationState> _states = new List<AnimationState>();

    public AnimationClip clip { get; set; }
    public bool isPlaying => this._states.Exists(s => s.enabled);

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

    public AnimationClip GetClip(string name) => this[name]?.clip;
    public int GetClipCount() => this._states.Count;
    public bool IsPlaying(string name) => this[name]?.enabled == true;
    public bool Play() => this.clip != null && this.Play(this.clip.name);

    public bool Play(string animation)
    {
        AnimationState s = this[animation];
        this.Stop();
        if (s != null)
        {
            s.enabled = true;
        }
        return s != null;
    }

    public void Stop() => this._states.ForEach(s => { s.enabled = false; s.time = 0f; });

    public void Sample()
    {
    }

    public IEnumerator GetEnumerator() => this._states.GetEnumerator();

    internal override void EngineStep(float dt)
    {
        foreach (AnimationState s in this.enabled ? this._states : new List<AnimationState>())
        {
            if (s.enabled && !s.clip.loop && (s.time += dt * s.speed) >= s.length)
            {
                s.enabled = false;
                s.time = 0f;
            }
        }
    }
}

public class Material : Object
{
    public Color color { get; set; } = Color.white;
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
        Host.Invoke(so, "Awake", null, false);
        Host.Invoke(so, "OnEnable", null, false);
        return so;
    }
}

public sealed class AudioClip : Object
{
    public float length { get; set; }
}

public class AudioSource : Behaviour
{
    public AudioClip clip { get; set; }
    public float volume { get; set; } = 1f;
    public bool loop { get; set; }
    public bool isPlaying { get; private set; }
    public void Play() => this.isPlaying = true;
    public void Stop() => this.isPlaying = false;
}

public sealed class Camera : Behaviour
{
    public static Camera main => Array.Find(FindObjectsOfType<Camera>(), c => c.enabled);
    public bool orthographic { get; set; } = true;
    public float orthographicSize { get; set; } = 1f;
}
