using AnimationOrTween;
using UnityEngine;

/// <summary>
/// Shows and hides its object with its animation played forward or back; without an animation
/// the change is at once. OnAnimationDone tells which way it played.
/// </summary>
public class AnimationActivator : MonoBehaviour
{
    public delegate void EventFunc(bool playedIn);

    private bool visible;

    public event AnimationActivator.EventFunc OnAnimationDone;

    public bool Visible
    {
        get
        {
            return this.visible;
        }
    }

    public void PlayIn()
    {
        this.visible = true;
        this.Play(Direction.Forward);
    }

    public void PlayOut()
    {
        this.visible = false;
        this.Play(Direction.Reverse);
    }

    private void Play(Direction direction)
    {
        Animation anim = base.animation;
        if (anim == null || anim.clip == null)
        {
            // A shown window is left as it is, so children its owner hid stay hidden.
            if (base.gameObject.active != this.visible)
            {
                NGUITools.SetActive(base.gameObject, this.visible);
            }
            this.Animation_Done();
            return;
        }
        ActiveAnimation activeAnimation = ActiveAnimation.Play(anim, anim.clip.name, direction, EnableCondition.EnableThenPlay, DisableCondition.DisableAfterReverse);
        activeAnimation.callWhenFinished = "Animation_Done";
    }

    private void Animation_Done()
    {
        if (this.OnAnimationDone != null)
        {
            this.OnAnimationDone(this.visible);
        }
    }
}
