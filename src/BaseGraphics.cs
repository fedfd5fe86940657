using UnityEngine;

/// <summary>
/// A character's look: faces left or right and plays its animation clips, named type plus
/// variation (e.g. "Cast2").
/// </summary>
public class BaseGraphics : MonoBehaviour
{
    public enum AnimationType
    {
        Idle,
        Move,
        Cast,
        Die
    }

    private string currentClip;

    /// <summary>
    /// Faces right for a direction of 0 or more, left below 0.
    /// </summary>
    public void TurnTo(float direction)
    {
        Vector3 scale = transform.localScale;
        scale.x = Mathf.Abs(scale.x) * (direction < 0 ? -1 : 1);
        transform.localScale = scale;
    }

    /// <summary>
    /// Plays the type's clip, or overrideClip when one is given.
    /// </summary>
    public void PlayAnimation(BaseGraphics.AnimationType type, int variation, AnimationClip overrideClip)
    {
        currentClip = overrideClip != null ? overrideClip.name : type.ToString() + variation;
        if (animation != null)
        {
            animation.Play(currentClip);
        }
    }
}
