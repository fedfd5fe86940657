using System;

/// <summary>
/// A wizard in the level as the input and the level see it.
/// </summary>
public interface IWizard
{
    WorldPosition Position { get; }
    bool IsDead { get; }
    bool CanCast { get; }
    bool CollisionEnabled { set; }
    IEntity ActualEntity { get; }
    ILogicModifier LogicModifier { get; }
    KillableBase KillableBase { get; }
    EffectData EffectData { get; }

    event Action<IWizard> OnDie;
    event Action<IWizard, bool> OnCancelMagic;

    bool CanMoveTo(WorldPosition position);
    void MoveTo(WorldPosition position);
    void Stop();
    void StopCast();
    void PrepareToCast(int loadMode);
    bool TestElementForDanger(Element element);
    void DoHit(IWizard attacker, HitData hit);
    void StartScriptedMovement(bool disableStatuses);
    void StopScriptedMovement();
}
