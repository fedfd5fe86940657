/*
 * Shows and hides the screen either instantly or through NGUI's ActiveAnimation, and reports each
 * finished transition through OnAnimationDone with true for shown and false for hidden. Two flags
 * split the state: showing flips as soon as a show or hide is requested, while isActive, which
 * Active exposes, stays true until a hide has completed. The no-argument Deactivate reuses whether
 * the last Activate skipped the animation.
 */
using UnityEngine;

public class LoadScreenGui : MonoBehaviour
{
    public LoadScreenGui.OnDoneFunc OnAnimationDone { get; set; }

    public bool Active
    {
        get
        {
            return this.isActive;
        }
    }

    public void Activate(bool forceNoAnim = false)
    {
        this.showing = true;
        this.isActive = true;
        // Remembered so that Deactivate() hides the screen the same way it was shown.
        this.wasForced = forceNoAnim;
        if (this._animate && !forceNoAnim)
        {
            ActiveAnimation activeAnimation = ActiveAnimation.Play(base.animation, this._inClip.name, AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
            activeAnimation.callWhenFinished = "Animation_Done";
        }
        else
        {
            NGUITools.SetActive(base.gameObject, true);
            // Without animation the callback fires right away instead of from Animation_Done.
            if (this.OnAnimationDone != null)
            {
                this.OnAnimationDone(true);
            }
        }
    }

    public void Deactivate()
    {
        this.Deactivate(this.wasForced);
    }

    public void Deactivate(bool forceNoAnim)
    {
        this.showing = false;
        if (this._animate && !forceNoAnim)
        {
            // By default the in clip plays in reverse; a separate out clip, when it is set and
            // different, plays forward instead. Either way the object is disabled once the clip
            // ends.
            string clipName = this._inClip.name;
            AnimationOrTween.Direction direction = AnimationOrTween.Direction.Reverse;
            AnimationOrTween.DisableCondition disableCondition = AnimationOrTween.DisableCondition.DisableAfterReverse;
            if (this._outClip != null && this._outClip != this._inClip)
            {
                clipName = this._outClip.name;
                direction = AnimationOrTween.Direction.Forward;
                disableCondition = AnimationOrTween.DisableCondition.DisableAfterForward;
            }
            ActiveAnimation activeAnimation = ActiveAnimation.Play(base.animation, clipName, direction, AnimationOrTween.EnableCondition.EnableThenPlay, disableCondition);
            activeAnimation.callWhenFinished = "Animation_Done";
        }
        else
        {
            this.isActive = false;
            NGUITools.SetActive(base.gameObject, false);
            if (this.OnAnimationDone != null)
            {
                this.OnAnimationDone(false);
            }
        }
    }

    /// <summary>
    /// Called by NGUI's ActiveAnimation by name, so renaming breaks the callback. After an
    /// animated hide, isActive clears only once the play-out finishes.
    /// </summary>
    private void Animation_Done()
    {
        if (!this.showing)
        {
            this.isActive = false;
        }
        if (this.OnAnimationDone != null)
        {
            this.OnAnimationDone(this.showing);
        }
    }

    private void Start()
    {
        // Hides the object at startup unless Activate already ran before Start.
        if (!this.showing)
        {
            NGUITools.SetActive(base.gameObject, false);
            this.isActive = false;
        }
    }

    [SerializeField]
    private bool _animate;

    [SerializeField]
    private AnimationClip _inClip;

    [SerializeField]
    private AnimationClip _outClip;

    private bool isActive;

    private bool showing;

    private bool wasForced;

    public delegate void OnDoneFunc(bool playedIn);
}
