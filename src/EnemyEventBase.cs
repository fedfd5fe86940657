using UnityEngine;

/// <summary>
/// Something an enemy reacts to (hit, timer...); set up with its owner on the controlling side.
/// </summary>
public abstract class EnemyEventBase : MonoBehaviour
{
    protected BehaviorableBase Owner { get; private set; }

    public virtual void Init(BehaviorableBase owner)
    {
        Owner = owner;
    }
}
