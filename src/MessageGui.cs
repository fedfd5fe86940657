/*
 * Shows one message with an optional link, animating it in and out through NGUI's ActiveAnimation.
 * While the message is shown, the OK handler is the back action, so back and OK both close it.
 * showing flips as soon as OK is handled, while isActive, which Active returns, stays true until
 * the hide animation finishes and raises OnAnimationDone.
 */
using System;
using UnityEngine;

public class MessageGui : MonoBehaviour
{
    public MessageGui.OnDoneFunc OnAnimationDone { get; set; }

    public void ShowMessage(string msg, MessageGui.OnDoneFunc onDone = null)
    {
        this.isActive = true;
        this.showing = true;
        this._text.text = msg;
        this.onDone = onDone;
        // Plays the object's default clip forward and leaves the object enabled at the end.
        ActiveAnimation activeAnimation = ActiveAnimation.Play(base.animation, base.animation.clip.name, AnimationOrTween.Direction.Forward, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
        activeAnimation.callWhenFinished = "Animation_Done";
        // The plain overload always hides the link and clears its URL; the link overload
        // re-enables both after calling it.
        NGUITools.SetActive(this._linkRoot, false);
        this.linkUrl = null;
        Services.PushBackAction(new Action(this.GUI_OkClicked));
    }

    public void ShowMessage(string msg, string linkText, string linkUrl, MessageGui.OnDoneFunc onDone = null)
    {
        this.ShowMessage(msg, onDone);
        NGUITools.SetActive(this._linkRoot, true);
        this._linkText.text = linkText;
        this.linkUrl = linkUrl;
    }

    private void OnDestroy()
    {
        Services.PopBackAction(new Action(this.GUI_OkClicked));
    }

    public bool Active
    {
        get
        {
            return this.isActive;
        }
    }

    private void Animation_Done()
    {
        // Only the end of a hide counts as done; finishing the show animation changes nothing.
        if (!this.showing)
        {
            this.isActive = false;
            if (this.OnAnimationDone != null)
            {
                this.OnAnimationDone();
            }
        }
    }

    private void GUI_OkClicked()
    {
        Services.PopBackAction(new Action(this.GUI_OkClicked));
        this.showing = false;
        // Reverses the same clip and disables the object when the clip reaches its start.
        ActiveAnimation activeAnimation = ActiveAnimation.Play(base.animation, base.animation.clip.name, AnimationOrTween.Direction.Reverse, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DisableAfterReverse);
        activeAnimation.callWhenFinished = "Animation_Done";
        if (this.onDone != null)
        {
            // Cleared before the call so that a callback which shows a new message with its own
            // onDone keeps that new callback, and each callback runs only once.
            MessageGui.OnDoneFunc onDoneFunc = this.onDone;
            this.onDone = null;
            onDoneFunc();
        }
    }

    private void GUI_LinkClicked()
    {
        if (this.linkUrl != null)
        {
            Application.OpenURL(this.linkUrl);
        }
    }

    private void Start()
    {
        if (!this.isActive)
        {
            NGUITools.SetActive(base.gameObject, false);
        }
    }

    [SerializeField]
    private UILabel _text;

    [SerializeField]
    private GameObject _linkRoot;

    [SerializeField]
    private UILabel _linkText;

    private MessageGui.OnDoneFunc onDone;

    private string linkUrl;

    private bool isActive;

    private bool showing;

    public delegate void OnDoneFunc();
}
