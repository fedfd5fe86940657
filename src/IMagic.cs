/*
 * Base for spell assets, run as Invoke, then Update calls until one returns false, then Stop;
 * Cancel goes through Stop. The default Invoke and Stop set and clear Casting on the caster when
 * it is a Wizard, and the default Update counts time against _duration. Subclasses may override
 * any stage.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A spell asset. By default it runs for its duration and marks the casting wizard meanwhile.
/// </summary>
public abstract class IMagic : ScriptableObject
{
    /// <summary>
    /// Per-cast state kept between calls: dt is read as the step length and time accumulates it.
    /// </summary>
    public class InvokationData
    {
        public float dt;
        public MagicContinueMode mode;
        public float time;
    }

    [SerializeField]
    private IMagicInfo _info;
    [SerializeField]
    private InfoObject _nameInfo;
    [SerializeField]
    private bool _canSwitchElements;
    [SerializeField]
    private MagicContinueMode _mode = MagicContinueMode.Continue;
    [SerializeField]
    private float _duration = 1.0f;

    public bool CanSwitchElements { get { return _canSwitchElements; } }
    public IMagicInfo SpawnerObject { get { return _info; } }
    public InfoObject NameInfo { get { return _nameInfo; } }

    public virtual bool CanInvoke(IEntity caster, WorldPosition target, List<Element> elements)
    {
        return true;
    }

    public virtual IMagic.InvokationData Invoke(IEntity caster, WorldPosition target, List<Element> elements)
    {
        SetCasting(caster, this);
        // The cast takes the asset's configured mode, and its time starts at zero.
        return new InvokationData { mode = _mode };
    }

    /// <summary>Advances the spell; false once its duration is over.</summary>
    public virtual bool Update(IEntity caster, WorldPosition target, IMagic.InvokationData data)
    {
        data.time += data.dt;
        // With a duration of 1 and a dt of 0.25, the fourth Update reaches 1.0 and returns false.
        return data.time < _duration;
    }

    public virtual void Stop(IEntity caster, IMagic.InvokationData data)
    {
        SetCasting(caster, null);
    }

    public virtual void Cancel(IEntity caster, IMagic.InvokationData data)
    {
        Stop(caster, data);
    }

    public virtual void ShowInfo(IEntity caster, WorldPosition position, bool show)
    {
        // Spells here keep no info display of their own.
    }

    private static void SetCasting(IEntity caster, IMagic magic)
    {
        // Casters that are not a Wizard are left unchanged.
        Wizard wizard = caster as Wizard;
        if (wizard != null)
        {
            wizard.Casting = magic;
        }
    }
}
