/*
 * Moves the wizard toward a target at a fixed speed in FixedUpdate, and turns hits into status
 * elements and damage on a KillableBase that it finds on the object or adds to it. MoveTo only
 * records the target, and each physics tick then takes one step unless the wizard is stopped, dead
 * or paused. Died, subscribed to the killable's OnKilled, stops movement and resets the cast pose
 * before raising OnDie. Scripted movement can clear statuses and keep hits from adding new ones.
 * As its own ILogicModifier, OnMoveHook always answers false, LoadElementHook does nothing, and
 * element danger is blocked only for the serialized immunity elements.
 */
using System;
using UnityEngine;

/// <summary>
/// The player's wizard: walks to a target, takes hits, dies, and holds its casting state.
/// It is its own entity and logic modifier.
/// </summary>
public class Wizard : MonoBehaviour, IWizard, IEntity, ILogicModifier
{
    [SerializeField]
    private float _speed = 3.0f;
    [SerializeField]
    private Elements _dangerImmunity = Elements.None;

    private KillableBase killable;
    private WorldPosition target;
    private bool moving;
    private bool statusesDisabled;

    public event Action<IWizard> OnDie;
    public event Action<IWizard, bool> OnCancelMagic;

    /// <summary>
    /// The implicit conversion from Vector3 drops the transform's z, so only x and y are reported.
    /// </summary>
    public WorldPosition Position { get { return transform.position; } }
    public bool IsDead { get { return killable.IsDead; } }
    public bool CanCast { get { return !IsDead; } }
    public bool CollisionEnabled { get; set; }
    public IEntity ActualEntity { get { return this; } }
    public ILogicModifier LogicModifier { get { return this; } }
    public KillableBase KillableBase { get { return killable; } }
    public EffectData EffectData { get; private set; }
    /// <summary>Element statuses on the wizard, such as being wet.</summary>
    public Elements Status { get; set; }
    /// <summary>The spell the wizard is casting, set by the spell.</summary>
    public IMagic Casting { get; set; }
    /// <summary>The load pose while elements are loaded, -1 when none.</summary>
    public int CastPose { get; private set; }

    private void Awake()
    {
        // An existing KillableBase is reused; otherwise one is added, so IsDead, KillableBase and
        // DoHit always have one to read.
        killable = GetComponent<KillableBase>();
        if (killable == null)
        {
            killable = gameObject.AddComponent<KillableBase>();
        }
        killable.OnKilled += Died;
        EffectData = new EffectData(transform);
        CollisionEnabled = true;
        CastPose = -1;
    }

    private void Died()
    {
        Stop();
        StopCast();
        if (OnDie != null)
        {
            OnDie(this);
        }
    }

    public bool CanMoveTo(WorldPosition position)
    {
        return !IsDead;
    }

    public void MoveTo(WorldPosition position)
    {
        target = position;
        moving = true;
    }

    public void Stop()
    {
        moving = false;
    }

    public void StopCast()
    {
        CastPose = -1;
    }

    public void PrepareToCast(int loadMode)
    {
        CastPose = loadMode;
    }

    public bool TestElementForDanger(Element element)
    {
        // True when the element's DangerWhen bits share any bit with the current Status; while
        // Status has no bits set, this is always false.
        return (element.DangerWhen & Status) != 0;
    }

    public void DoHit(IWizard attacker, HitData hit)
    {
        // A dead or invincible wizard ignores the hit entirely: it gains no status, takes no
        // damage and raises no OnCancelMagic.
        if (IsDead || killable.Invincible)
        {
            return;
        }
        if (!statusesDisabled)
        {
            // Hit elements are OR-ed into Status and stay there until something clears them. While
            // scripted movement has disabled statuses, they are not added, but the damage still
            // applies.
            Status |= hit.Damage.Elements;
        }
        killable.Damage(hit.Damage.Amount);
        // Only a hit the wizard survives cancels magic, with false; a killing hit raises no
        // OnCancelMagic here.
        if (!IsDead && OnCancelMagic != null)
        {
            OnCancelMagic(this, false);
        }
    }

    public void StartScriptedMovement(bool disableStatuses)
    {
        statusesDisabled = disableStatuses;
        if (disableStatuses)
        {
            // Disabling statuses also wipes the current ones, so none carry into the scripted
            // movement.
            Status = Elements.None;
        }
    }

    public void StopScriptedMovement()
    {
        statusesDisabled = false;
    }

    public bool OnMoveHook(WorldPosition position)
    {
        return false;
    }

    public void LoadElementHook(Element element, ElementLoadMode mode, Elements other)
    {
        // The wizard's own gear changes nothing when elements load.
    }

    public bool PreventElementDanger(Elements type)
    {
        // True when type shares any bit with the serialized immunity elements.
        return (_dangerImmunity & type) != 0;
    }

    private void FixedUpdate()
    {
        if (!moving || IsDead || PauseableBehaviour.Paused)
        {
            return;
        }
        Vector3 position = transform.position;
        // The target keeps the wizard's current z, so movement changes only x and y and leaves the
        // depth as it is.
        Vector3 to = new Vector3(target.X, target.Y, position.z);
        float step = _speed * Time.deltaTime;
        // When the rest of the way fits in one step, the wizard snaps onto the target and stops
        // instead of overshooting. For example, speed 3 and deltaTime 0.02 give a step of 0.06, so
        // a target 0.05 away is snapped to, while one 0.1 away is approached by 0.06.
        if ((to - position).magnitude <= step)
        {
            moving = false;
            transform.position = to;
        }
        else
        {
            transform.position = position + (to - position).normalized * step;
        }
    }
}
