/*
 * Invoke scans every Rigidbody in the scene for the one nearest the target within _radius,
 * skipping the caster's own, and keeps it in grabbed. With none in range it returns Stop mode.
 * Each Update then moves the held body's x and y to the target, keeping its z, and Stop releases
 * it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Grabs the loose object nearest the touch and drags it along while the touch is held.
/// </summary>
public class GrabSpell : IMagic
{
    [SerializeField]
    private float _radius = 0.75f;

    private Transform grabbed;

    public Vector3 TargetObjectPosition { get { return grabbed != null ? grabbed.position : Vector3.zero; } }

    public override IMagic.InvokationData Invoke(IEntity caster, WorldPosition target, List<Element> elements)
    {
        grabbed = null;
        // Squared distances avoid a square root. A radius of 0.75 admits bodies whose squared
        // distance is below 0.5625.
        float best = _radius * _radius;
        foreach (var body in Object.FindObjectsOfType<Rigidbody>())
        {
            float distance = WorldPosition.DistanceSquared(body.transform.position, target);
            // A strictly smaller distance is needed to replace the best, so on a tie the body
            // found first is kept.
            if (distance < best && !ReferenceEquals(body.GetComponent<Wizard>(), caster))
            {
                best = distance;
                grabbed = body.transform;
            }
        }
        return new InvokationData { mode = grabbed != null ? MagicContinueMode.Continue : MagicContinueMode.Stop };
    }

    public override bool Update(IEntity caster, WorldPosition target, IMagic.InvokationData data)
    {
        if (grabbed == null)
        {
            return false;
        }
        // Only x and y follow the touch, so the body stays on its own depth layer.
        grabbed.position = new Vector3(target.X, target.Y, grabbed.position.z);
        return true;
    }

    public override void Stop(IEntity caster, IMagic.InvokationData data)
    {
        grabbed = null;
    }
}
