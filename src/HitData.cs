/*
 * Bundles one hit for passing from attacker to target. The constructor sets every property once,
 * and all the setters are private, so the hit cannot change afterwards.
 */
using UnityEngine;

/// <summary>
/// One hit: who modified it, where it landed and the damage it deals.
/// </summary>
public class HitData
{
    /// <summary>
    /// Normal is the only mode.
    /// </summary>
    public enum HitMode
    {
        Normal
    }

    public HitData(ILogicModifier modifier, WorldPosition position, ElementDamage damage, HitData.HitMode mode, int force, Transform source)
    {
        this.Modifier = modifier;
        this.Position = position;
        this.Damage = damage;
        this.Mode = mode;
        this.Force = force;
        this.Source = source;
    }

    public ILogicModifier Modifier { get; private set; }
    public WorldPosition Position { get; private set; }
    public ElementDamage Damage { get; private set; }
    public HitData.HitMode Mode { get; private set; }
    public int Force { get; private set; }
    public Transform Source { get; private set; }
}
