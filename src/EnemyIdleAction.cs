using UnityEngine;

/// <summary>
/// Stands still playing the idle animation for a while.
/// </summary>
public class EnemyIdleAction : EnemyActionBase
{
    [SerializeField]
    private float _duration = 1f;
    [SerializeField]
    private int _variation;

    private float timeLeft;

    public override void StartAction()
    {
        timeLeft = _duration;
        Owner.PlayAnimation(BaseGraphics.AnimationType.Idle, _variation);
    }

    public override bool UpdateAction(float dt)
    {
        timeLeft -= dt;
        return timeLeft > 0;
    }
}
