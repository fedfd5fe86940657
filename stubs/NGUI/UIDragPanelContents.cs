// Stands in for the game's NGUI UIDragPanelContents: keeps the scroll offset of a dragged list.
using UnityEngine;

public class UIDragPanelContents : MonoBehaviour
{
    public enum DragEffect
    {
        None,
        Momentum,
        MomentumAndSpring,
    }

    public DragEffect dragEffect = DragEffect.MomentumAndSpring;

    // Scroll offset from the start position, and how far the content may scroll.
    public Vector3 offset;
    public Vector3 maxOffset;

    public bool pressed;

    public void OnPress(bool pressed)
    {
        this.pressed = pressed;
        if (!pressed)
        {
            this.RestrictWithinBounds();
        }
    }

    public void RestrictWithinBounds()
    {
        this.offset = new Vector3(Mathf.Clamp(this.offset.x, 0f, this.maxOffset.x), Mathf.Clamp(this.offset.y, 0f, this.maxOffset.y), 0f);
    }

    public void SetRelativePosition(Vector3 relative)
    {
        this.offset = relative;
    }

    public void ResetPosition()
    {
        this.offset = Vector3.zero;
    }
}
