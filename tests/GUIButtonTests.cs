/*
 * Drives a GUIButton through the simulated host and checks what it does. The constructor resets
 * Host and puts an input manager and a camera into Services. It then places a button with a fade
 * sprite at world (1, 1), records each click and release callback in a shared list, and steps one
 * frame. Tests feed touches frame by frame through Touches. They then check the recorded sequence,
 * active flags, sprite alpha, scale, position, or whether Host.Run has destroyed the object.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class GUIButtonTests
{
    /// <summary>
    /// Click and release callbacks append here in the order they fire, so assertions compare whole
    /// sequences rather than counts.
    /// </summary>
    private readonly List<string> events = new List<string>();
    private readonly GUIButton button;
    private readonly UISprite sprite;

    // A button at (1, 1) in the world, with the input manager and camera it uses.
    public GUIButtonTests()
    {
        Host.Reset();
        Services.IsAvailable = true;
        Services.InputManager = new GameObject("input").AddComponent<InputManager>();
        Services.Camera = new GameObject("camera").AddComponent<Camera2D>();
        GameObject go = new GameObject("button");
        go.transform.position = new Vector3(1, 1, 0);
        button = go.AddComponent<GUIButton>();
        sprite = go.AddComponent<UISprite>();
        // The button fades this sprite when it is hidden, and the hiding test reads its alpha.
        Host.SetField(button, "_fadeObject", sprite);
        button.OnClick = b => events.Add("click");
        button.OnRelease = b => events.Add("release");
        // One frame runs before any test feeds touches.
        Host.Step();
    }

    /// <summary>
    /// Only x varies. The y coordinate stays at 1, the button's height, so x alone sets a touch's
    /// distance from the button.
    /// </summary>
    private static Touch At(int finger, float x, TouchPhase phase)
    {
        return new Touch(finger, ScreenPosition.ToPixelPosition(new ScreenPosition(x, 1)), phase);
    }

    /// <summary>
    /// Each call is exactly one frame: the touches are installed and then the host steps once.
    /// </summary>
    private static void Touches(params Touch[] touches)
    {
        Host.SetTouches(touches);
        Host.Step();
    }

    [Fact]
    public void NearestNewFingerInRadiusClicksAndReleasesPairWithIt()
    {
        // At x 1.3 the finger is outside the button's radius, so nothing fires.
        Touches(At(0, 1.3f, TouchPhase.Began));
        Assert.Empty(events);
        // Both fingers begin inside the radius, and finger 1 at 1.05 is the nearer. When finger 0
        // ends, only a click has fired, so the release stays paired with finger 1 and waits for it
        // to end.
        Touches(At(0, 1.15f, TouchPhase.Began), At(1, 1.05f, TouchPhase.Began));
        Touches(At(0, 1.15f, TouchPhase.Ended), At(1, 1.05f, TouchPhase.Stationary));
        Assert.Equal(new[] { "click" }, events);
        Touches(At(1, 1.05f, TouchPhase.Ended));
        Assert.Equal(new[] { "click", "release" }, events);
        // A new finger beginning while finger 0 is still held adds a release and then a new click,
        // giving five events in all.
        Touches(At(0, 1, TouchPhase.Began));
        Touches(At(0, 1, TouchPhase.Stationary), At(1, 1, TouchPhase.Began));
        Assert.Equal(new[] { "click", "release", "click", "release", "click" }, events);

        // A widget with a 100-unit collider now sits at the same screen point. A touch there adds
        // nothing, so the count stays at 5.
        GameObject widget = new GameObject("widget");
        widget.AddComponent<UISprite>();
        widget.AddComponent<BoxCollider>().size = new Vector3(100, 100, 1);
        widget.transform.position = ScreenPosition.ToPixelPosition(new ScreenPosition(1, 1));
        Touches(At(2, 1, TouchPhase.Began));
        Assert.Equal(5, events.Count);
    }

    [Fact]
    public void RendererSizesTheRadiusWhereverTheCameraIs()
    {
        // With the camera at x 30 and the button at x 31, the renderer's 0.8-wide bounds set the
        // radius. A touch at 2.6 misses and a touch at 1.3 clicks, the same as when the camera
        // sits at the origin.
        Services.Camera.transform.position = new Vector3(30, 0, 0);
        button.transform.position = new Vector3(31, 1, 0);
        button.gameObject.AddComponent<Renderer>().bounds = new Bounds(button.transform.position, new Vector3(0.8f, 0.8f, 0));
        Touches(At(0, 2.6f, TouchPhase.Began));
        Assert.Empty(events);
        Touches(At(1, 1.3f, TouchPhase.Began));
        Assert.Equal(new[] { "click" }, events);
    }

    [Fact]
    public void DisableSwapsObjectsAndHidingFadesOut()
    {
        GameObject off = new GameObject("off");
        Host.SetField(button, "_disabled", off);
        // Disabling deactivates the button's own object and activates the _disabled object, and
        // touches then fire nothing.
        button.Disable = true;
        Assert.False(button.gameObject.active);
        Assert.True(off.active);
        Touches(At(0, 1, TouchPhase.Began));
        Assert.Empty(events);
        button.Disable = false;
        Assert.True(button.gameObject.active);

        // Hiding also turns the disabled object off. The sprite's alpha is near half at 0.06 s,
        // and the object is inactive by 0.14 s.
        button.Visible = false;
        Assert.False(off.active);
        Host.Run(0.06f);
        Assert.InRange(sprite.color.a, 0.4f, 0.6f);
        Host.Run(0.08f);
        Assert.False(button.gameObject.active);
        button.Visible = true;
        Assert.True(button.gameObject.active);
        // After showing again, the alpha is back at exactly 1 within 0.26 s.
        Host.Run(0.26f);
        Assert.Equal(1f, sprite.color.a);
        // Without a disabled object the faded-out button shows again too.
        Host.SetField(button, "_disabled", null);
        button.Visible = false;
        Host.Run(0.14f);
        button.Visible = true;
        Assert.True(button.gameObject.active);
        // A fade set off before Start still runs to its end.
        GUIButton fresh = new GameObject("fresh").AddComponent<GUIButton>();
        // This button has never been stepped, so Visible = false is set before its Start has run.
        Host.SetField(fresh, "_fadeObject", fresh.gameObject.AddComponent<UISprite>());
        fresh.Visible = false;
        Host.Run(0.14f);
        Assert.False(fresh.gameObject.active);
    }

    [Fact]
    public void ScalesInAndBeamsOrDropsOutThenDies()
    {
        // ScaleIn reaches the full scale of 2 on all axes within 0.12 s of a 0.1 s run.
        button.ScaleIn(2, 0.1f);
        Host.Run(0.12f);
        Assert.Equal(new Vector3(2, 2, 2), button.transform.localScale);
        // BeamOut squeezes x while stretching y. At 0.08 s of 0.1 s, x has fallen from 2 to 0.4
        // and y has grown to 2.8. By 0.12 s the object is destroyed, which Unity's overloaded ==
        // reports as null.
        button.BeamOut(0.1f);
        Host.Run(0.08f);
        Assert.Equal(0.4f, button.transform.localScale.x, 2);
        Assert.Equal(2.8f, button.transform.localScale.y, 2);
        Host.Run(0.04f);
        Assert.True(button == null);

        GUIButton other = new GameObject("other").AddComponent<GUIButton>();
        Host.SetField(other, "_fadeObject", other.gameObject.AddComponent<UISprite>());
        // DropOut over 0.05 s moves the button down to y -0.27 and scales x to 0.4 by 0.06 s. By
        // 0.12 s the object is destroyed.
        other.DropOut(0.05f);
        Host.Run(0.06f);
        Assert.Equal(-0.27f, other.transform.localPosition.y, 2);
        Assert.Equal(0.4f, other.transform.localScale.x, 2);
        Host.Run(0.06f);
        Assert.True(other == null);
    }
}
