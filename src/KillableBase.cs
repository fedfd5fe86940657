using System;
using UnityEngine;

/// <summary>
/// Health of something that can die.
/// </summary>
public class KillableBase : MonoBehaviour
{
    [SerializeField]
    private float _maxHealth = 100.0f;

    // Below zero until the first damage: full health.
    private float health = -1;

    public event Action OnKilled;

    public bool Invincible { get; set; }
    public float Health { get { return health < 0 ? _maxHealth : health; } }
    public bool IsDead { get { return health == 0; } }

    public void Damage(float amount)
    {
        if (Invincible || IsDead)
        {
            return;
        }
        health = Mathf.Max(0, Health - amount);
        if (IsDead && OnKilled != null)
        {
            OnKilled();
        }
    }
}
