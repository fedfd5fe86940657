/*
 * Copies a touch's phase, finger id and position, converting pixels to ScreenPosition units once,
 * at construction.
 */
using UnityEngine;

/// <summary>
/// One finger's touch as input handlers see it.
/// </summary>
public struct TouchData
{
    private TouchPhase phase;
    private int fingerId;
    private ScreenPosition position;

    public TouchData(Touch touch)
    {
        this.phase = touch.phase;
        this.fingerId = touch.fingerId;
        // Example: on a 1000-pixel-tall screen, a touch 500 pixels above centre gets Y = 5.
        this.position = ScreenPosition.FromPixelPosition(touch.position);
    }

    public TouchPhase Phase { get { return phase; } }
    public int FingerId { get { return fingerId; } }
    public ScreenPosition Position { get { return position; } }
}
