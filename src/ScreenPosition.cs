using UnityEngine;

/// <summary>
/// A point on the screen in world units from its centre; the screen is Height units tall.
/// </summary>
public struct ScreenPosition
{
    public const float Height = 10.0f;

    private float x;
    private float y;

    public ScreenPosition(float x, float y)
    {
        this.x = x;
        this.y = y;
    }

    public float X { get { return x; } }
    public float Y { get { return y; } }

    public static ScreenPosition FromPixelPosition(Vector2 pixel)
    {
        float unit = Height / Screen.height;
        return new ScreenPosition((pixel.x - Screen.width * 0.5f) * unit, (pixel.y - Screen.height * 0.5f) * unit);
    }

    public static Vector2 ToPixelPosition(ScreenPosition position)
    {
        float pixels = Screen.height / Height;
        return new Vector2(position.x * pixels + Screen.width * 0.5f, position.y * pixels + Screen.height * 0.5f);
    }
}
