using UnityEngine;

/// <summary>
/// The enemy itself: its graphics and whether it is dead. Dying goes through BehaviorableBase.Die,
/// whose callback marks it dead; RPC_Enemy_Died then applies the death once on each peer.
/// </summary>
public class EnemyBase : MonoBehaviour
{
    [SerializeField]
    private BaseGraphics _graphics;

    private bool isDead;
    private bool deathApplied;

    public BaseGraphics Graphics
    {
        get { return _graphics; }
    }

    public bool IsDead
    {
        get { return isDead; }
    }

    private void Awake()
    {
        BehaviorableBase behavior = GetComponent<BehaviorableBase>();
        if (behavior != null)
        {
            behavior.AddOnDieCallback(OnDie);
        }
    }

    private void OnDie()
    {
        isDead = true;
    }

    [RPC]
    public void RPC_Enemy_Died()
    {
        isDead = true;
        if (!deathApplied)
        {
            deathApplied = true;
            _graphics.PlayAnimation(BaseGraphics.AnimationType.Die, 0, null);
        }
    }
}
