using UnityEngine;

/// <summary>
/// One thing an enemy can do. BehaviorableBase picks the enabled actions of its current group by
/// preference; a higher priority action that should override interrupts a stoppable one.
/// </summary>
public abstract class EnemyActionBase : MonoBehaviour
{
    [SerializeField]
    private float _preference = 1f;
    [SerializeField]
    private int _group;
    [SerializeField]
    private int _priority;
    [SerializeField]
    private bool _canBeStopped = true;
    [SerializeField]
    private bool _canBeNullified = true;
    [SerializeField]
    private bool _shouldOverride;
    [SerializeField]
    private EnemyActionBase _nextAction;

    protected BehaviorableBase Owner { get; private set; }

    public float Preference
    {
        get { return _preference; }
    }

    public int Group
    {
        get { return _group; }
    }

    public int Priority
    {
        get { return _priority; }
    }

    public bool CanBeStopped
    {
        get { return _canBeStopped; }
    }

    public bool CanBeNullified
    {
        get { return _canBeNullified; }
    }

    public bool ShouldOverride
    {
        get { return _shouldOverride; }
    }

    /// <summary>
    /// The action started when this one finishes; null lets the owner pick.
    /// </summary>
    public EnemyActionBase NextAction
    {
        get { return _nextAction; }
    }

    /// <summary>
    /// Whether the action may start now; a disabled action never starts.
    /// </summary>
    public virtual bool CanEnable
    {
        get { return enabled; }
    }

    public void Enable(BehaviorableBase owner)
    {
        Owner = owner;
    }

    public abstract void StartAction();

    /// <summary>
    /// Runs the action for dt seconds; false when it has finished.
    /// </summary>
    public abstract bool UpdateAction(float dt);

    public virtual void Stop(bool cancelled)
    {
    }
}
