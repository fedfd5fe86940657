/*
 * Holds an x,y point in the level plane and builds Vector3 values from it at a chosen depth: 1 for
 * the background, and 0 for the foreground and for the implicit conversion. Converting from a
 * Vector3 drops z, so a round trip through Vector3 flattens any depth to 0.
 */
using UnityEngine;

/// <summary>
/// A point in the level's plane; the background and foreground differ only in depth.
/// </summary>
public struct WorldPosition
{
    private const float BackgroundZ = 1.0f;
    private const float ForegroundZ = 0.0f;

    private float x;
    private float y;

    public WorldPosition(Vector2 position)
    {
        this.x = position.x;
        this.y = position.y;
    }

    public float X { get { return x; } set { x = value; } }
    public float Y { get { return y; } set { y = value; } }

    public Vector3 ToBackground()
    {
        return new Vector3(x, y, BackgroundZ);
    }

    public Vector3 ToForeground()
    {
        return new Vector3(x, y, ForegroundZ);
    }

    public static float Distance(WorldPosition a, WorldPosition b)
    {
        // Takes the square root of DistanceSquared; for example, (0,0) to (3,4) gives 9 + 16 = 25,
        // then 5.
        return Mathf.Sqrt(DistanceSquared(a, b));
    }

    public static float DistanceSquared(WorldPosition a, WorldPosition b)
    {
        float dx = a.x - b.x, dy = a.y - b.y;
        return dx * dx + dy * dy;
    }

    public static WorldPosition operator -(WorldPosition a, WorldPosition b)
    {
        return new WorldPosition(new Vector2(a.x - b.x, a.y - b.y));
    }

    public static implicit operator WorldPosition(Vector2 v)
    {
        return new WorldPosition(v);
    }

    public static implicit operator WorldPosition(Vector3 v)
    {
        return new WorldPosition(new Vector2(v.x, v.y));
    }

    public static implicit operator Vector3(WorldPosition p)
    {
        return new Vector3(p.x, p.y, 0);
    }
}
