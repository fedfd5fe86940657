/*
 * Enabled holes register in a shared static list and leave it on disable, so IsInHole tests only
 * active holes.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A hole in the level's floor: a rectangle of _size around the object.
/// </summary>
public class LevelHole : MonoBehaviour
{
    private static readonly List<LevelHole> holes = new List<LevelHole>();

    [SerializeField]
    private Vector2 _size = Vector2.one;

    public static bool IsInHole(WorldPosition position)
    {
        foreach (var hole in holes)
        {
            Vector3 centre = hole.transform.position;
            // Doubling the offset compares it with the full size. A 2 by 1 hole at (5, 0) covers x
            // in (4, 6) and y in (-0.5, 0.5); the edges count as outside, and z is ignored.
            if (Mathf.Abs(position.X - centre.x) * 2 < hole._size.x && Mathf.Abs(position.Y - centre.y) * 2 < hole._size.y)
            {
                return true;
            }
        }
        return false;
    }

    private void OnEnable()
    {
        holes.Add(this);
    }

    private void OnDisable()
    {
        holes.Remove(this);
    }
}
