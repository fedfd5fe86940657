// Stands in for NGUI's ActiveAnimation: plays a clip for its length, then notifies and maybe disables.
using AnimationOrTween;
using UnityEngine;

public class ActiveAnimation : MonoBehaviour
{
    public GameObject eventReceiver;
    public string callWhenFinished;

    private float timeLeft;
    private bool playing;
    private Direction direction;
    private DisableCondition disableCondition;

    public static ActiveAnimation Play(Animation anim, string clipName, Direction playDirection, EnableCondition enableBeforePlay, DisableCondition disableCondition)
    {
        GameObject go = anim.gameObject;
        // Only an inactive object is enabled, so a shown one keeps what its owner hid.
        if (!go.active)
        {
            if (enableBeforePlay != EnableCondition.EnableThenPlay)
            {
                return null;
            }
            NGUITools.SetActive(go, true);
        }
        ActiveAnimation aa = go.GetComponent<ActiveAnimation>();
        if (aa == null)
        {
            aa = go.AddComponent<ActiveAnimation>();
        }
        // The clip is never started here, only timed by its length (0 when there is no such clip),
        // unlike NGUI, whose ActiveAnimation plays it on the Animation.
        AnimationState state = anim[clipName];
        aa.timeLeft = state != null ? state.length : 0f;
        aa.playing = true;
        aa.direction = playDirection;
        aa.disableCondition = disableCondition;
        aa.eventReceiver = null;
        aa.callWhenFinished = null;
        aa.enabled = true;
        return aa;
    }

    private void Update()
    {
        if (!this.playing)
        {
            return;
        }
        this.timeLeft -= Time.deltaTime;
        if (this.timeLeft > 0f)
        {
            return;
        }
        this.playing = false;
        if (!string.IsNullOrEmpty(this.callWhenFinished))
        {
            (this.eventReceiver != null ? this.eventReceiver : this.gameObject).SendMessage(this.callWhenFinished);
        }
        if (this.disableCondition != DisableCondition.DoNotDisable && (int)this.disableCondition == (int)this.direction)
        {
            NGUITools.SetActive(this.gameObject, false);
        }
    }
}
