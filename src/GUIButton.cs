/*
 * A touch button. It registers GotClick with the input manager at GUI priority, takes the nearest
 * newly began touch as a click when it lies inside a hit radius, and then follows that finger to
 * raise OnRelease when it lifts or is cancelled. Changing Visible fades an optional UIWidget's
 * alpha. ScaleIn, ScaleOut, DropOut and BeamOut tween the transform and can destroy the object at
 * the end. FixedUpdate runs these animations and disables the component when none is running; each
 * method that starts one enables it again.
 */
using UnityEngine;

public class GUIButton : MonoBehaviour
{
    public delegate void OnClickFunc(GUIButton button);

    [SerializeField]
    private KeyCode _debugKey = KeyCode.None;

    /// <summary>
    /// Hit radius used when the object has no renderer.
    /// </summary>
    [SerializeField]
    private float _defaultRadius = 0.2f;

    [SerializeField]
    private float _size = 1.0f;

    [SerializeField]
    private GameObject _disabled;

    [SerializeField]
    private float _fadeTime = 0.25f;

    [SerializeField]
    private UIWidget _fadeObject;

    /// <summary>
    /// killAfterScale makes the object destroy itself when the scale tween finishes.
    /// </summary>
    private bool isScaling = false, killAfterScale = false;
    private Vector3 scaleStart, scaleTarget;
    private Vector3 dropStart, dropEnd;
    /// <summary>
    /// scaleTimer is shared: fades count it down from _fadeTime, scale tweens count it up to
    /// maxScaleTimer.
    /// </summary>
    private float scaleTimer, maxScaleTimer;
    private bool isDisabled = false;
    private bool isVisible = true;
    private bool wasClicked = false;
    private bool isDropping = false;
    private bool isFading = false, fadeOut = false;
    /// <summary>
    /// Finger id of the touch that clicked; set to -1 on release.
    /// </summary>
    private int clickDataId;

    /// <summary>
    /// Half the rendered width when a renderer exists, otherwise the configured size.
    /// </summary>
    public float Size
    {
        get
        {
            if (renderer != null)
            {
                return renderer.bounds.extents.x;
            }
            else
            {
                return _size;
            }
        }
    }

    public GUIButton.OnClickFunc OnClick
    {
        private get;
        set;
    }

    public GUIButton.OnClickFunc OnRelease
    {
        private get;
        set;
    }

    /// <summary>
    /// With a _disabled variant, this swaps which of the two objects is active, but only while
    /// visible; in every case the flag blocks clicks in GotClick and DoClick.
    /// </summary>
    public bool Disable
    {
        get
        {
            return isDisabled;
        }
        set
        {
            isDisabled = value;
            if (_disabled != null && isVisible)
            {
                NGUITools.SetActive(gameObject, !value);
                NGUITools.SetActive(_disabled.gameObject, value);
            }
        }
    }

    /// <summary>
    /// Showing activates whichever of the normal or disabled object matches the flag. Hiding
    /// deactivates the button at once unless a fade object exists, in which case FixedUpdate
    /// deactivates it when the fade out ends.
    /// </summary>
    public bool Visible
    {
        get
        {
            return isVisible;
        }
        set
        {
            bool wasVisible = isVisible;
            isVisible = value;

            if (_disabled != null)
            {
                if (value)
                {
                    NGUITools.SetActive(gameObject, !isDisabled);
                    NGUITools.SetActive(_disabled.gameObject, isDisabled);
                }
                else
                {
                    if (_fadeObject == null)
                    {
                        NGUITools.SetActive(gameObject, false);
                    }
                    NGUITools.SetActive(_disabled.gameObject, false);
                }
            }
            else if (_fadeObject == null || value)
            {
                NGUITools.SetActive(gameObject, value);
            }

            // A new fade starts at alpha 1 when fading out and 0 when fading in. A fade reversed
            // midway mirrors the remaining time to keep alpha continuous: with _fadeTime 0.25 and
            // 0.1 left while fading out (alpha 0.4), the fade in resumes at 0.15, which also gives
            // alpha 1 - 0.6 = 0.4.
            if (_fadeObject != null && wasVisible != value)
            {
                fadeOut = !value;
                if (!isFading)
                {
                    isFading = true;
                    scaleTimer = _fadeTime;
                    Color col = _fadeObject.color;
                    col.a = fadeOut ? 1.0f : 0.0f;
                    _fadeObject.color = col;
                }
                else
                {
                    scaleTimer = _fadeTime - scaleTimer;
                }
                this.enabled = true;
            }
        }
    }

    private Camera2D Camera2d
    {
        get
        {
            return Services.IsAvailable ? Services.Camera : null;
        }
    }

    /// <summary>
    /// Tweens the scale uniformly from its current value to targetScale over scaleTime and sets the
    /// fade object to full alpha, so _fadeObject must be assigned.
    /// </summary>
    public void ScaleIn(float targetScale, float scaleTime)
    {
        isScaling = true;
        scaleStart = transform.localScale;
        scaleTarget = new Vector3(targetScale, targetScale, targetScale);

        scaleTimer = 0;
        maxScaleTimer = scaleTime;

        Color col = _fadeObject.color;
        col.a = 1.0f;
        _fadeObject.color = col;

        this.enabled = true;
    }

    public void ScaleOut(float scaleTime)
    {
        ScaleIn(0, scaleTime);

        killAfterScale = true;
    }

    /// <summary>
    /// Sinks 0.75 local units while shrinking to zero over twice scaleTime, then the object is
    /// destroyed.
    /// </summary>
    public void DropOut(float scaleTime)
    {
        isDropping = true;
        dropStart = transform.localPosition;
        dropEnd = dropStart;
        dropEnd.y -= 0.75f;

        ScaleOut(scaleTime * 2);
    }

    /// <summary>
    /// Grows y and z to 1.5 times the current x scale while x collapses to 0, then destroys the
    /// object.
    /// </summary>
    public void BeamOut(float scaleTime)
    {
        ScaleIn(transform.localScale.x * 1.5f, scaleTime);

        scaleTarget.x = 0;
        killAfterScale = true;
    }

    /// <summary>
    /// Returns true only when this button takes the touch. A lifted or cancelled clicking finger
    /// releases the button and returns false. Began touches over NGUI objects are skipped, and the
    /// nearest remaining one is the only candidate.
    /// </summary>
    private bool GotClick(System.Collections.Generic.IList<TouchData> data)
    {
        if (OnClick == null || isDisabled)
        {
            return false;
        }

        WorldPosition myPos = transform.position;
        bool foundOne = false;
        int id = 0;
        // Large start value so the first eligible touch always becomes the nearest.
        float smallestDist = 1000000;
        for (int t = 0; t < data.Count; ++t)
        {
            if (wasClicked && (data[t].Phase == TouchPhase.Ended || data[t].Phase == TouchPhase.Canceled) && data[t].FingerId == clickDataId)
            {
                DoRelease();
                return false;
            }

            if (data[t].Phase == TouchPhase.Began)
            {

                if (UICamera.IsObjectAtPosition(ScreenPosition.ToPixelPosition(data[t].Position)))
                {
                    continue;
                }

                Vector3 offset = myPos - Camera2d.ToWorldPosition(data[t].Position);
                float dist = offset.x * offset.x + offset.y * offset.y;
                if (dist < smallestDist)
                {
                    smallestDist = dist;
                    foundOne = true;
                    id = data[t].FingerId;
                }
            }
        }

        if (!foundOne)
        {
            return false;
        }

        // With a renderer, the radius becomes the horizontal screen distance from the centre to a
        // point at 1.25 times the renderer's half-width, and the nearest touch's squared distance
        // is compared against its square.
        float radius = _defaultRadius;
        if (renderer != null)
        {
            Vector3 offset = renderer.bounds.extents;
            offset.x *= 1.25f;
            offset.y = offset.z = 0;
            ScreenPosition rightmost = Camera2d.ToScreenPosition(transform.position + offset);
            radius = Mathf.Abs(rightmost.X - Camera2d.ToScreenPosition(myPos).X);
        }

        if (smallestDist < radius * radius)
        {
            // A new click while already held releases the earlier one first, so OnRelease and
            // OnClick stay paired.
            if (wasClicked)
            {
                DoRelease();
            }
            clickDataId = id;
            DoClick();
            return true;
        }
        else
        {
            return false;
        }
    }

    private void DoClick()
    {
        if (!isDisabled)
        {
            wasClicked = true;
            OnClick(this);
        }
    }

    private void DoRelease()
    {
        wasClicked = false;
        if (OnRelease != null)
        {
            OnRelease(this);
        }
        clickDataId = -1;
    }

    private void Awake()
    {
        // Re-applies the serialized flag so the normal and disabled objects start in matching
        // active states.
        Disable = isDisabled;
    }

    private void Start()
    {
        Services.InputManager.Bind(GotClick, InputProirity.Gui, InputLayers.Player);
        // Stays enabled only if an animation was started before Start ran.
        if (!isScaling && !isFading)
        {
            this.enabled = false;
        }
    }

    private void OnDestroy()
    {
        // Unbinds so the input manager stops calling into a destroyed button.
        Services.InputManager.Unbind(GotClick);
    }

    private void FixedUpdate()
    {
        if (isFading)
        {
            // Fading out subtracts the step twice, so it lasts half of _fadeTime, e.g. 0.125 s for
            // 0.25.
            scaleTimer -= Time.deltaTime;
            if (fadeOut)
            {
                scaleTimer -= Time.deltaTime;
            }
            float fade = Mathf.Max(0, scaleTimer / _fadeTime);
            if (!fadeOut)
            {
                fade = 1.0f - fade;
            }
            Color col = _fadeObject.color;
            col.a = fade;
            _fadeObject.color = col;

            if (scaleTimer <= 0)
            {
                isFading = false;
                if (fadeOut)
                {
                    NGUITools.SetActive(this.gameObject, false);
                }
            }
        }
        else if (isScaling)
        {
            scaleTimer += Time.deltaTime;
            float final = Mathf.Clamp(scaleTimer / maxScaleTimer, 0, 1.0f);
            transform.localScale = scaleStart + (scaleTarget - scaleStart) * final;

            if (isDropping)
            {
                // Squared progress eases the drop: halfway through the time, a quarter of the
                // distance is covered.
                Vector3 pos = dropStart + (dropEnd - dropStart) * (final * final);
                transform.localPosition = pos;
            }

            if (scaleTimer >= maxScaleTimer)
            {
                isScaling = false;
                isDropping = false;
                this.enabled = false;

                if (killAfterScale)
                {
                    Destroy(gameObject);
                }
            }
        }
        else
        {
            this.enabled = false;
        }
    }

    private void OnDrawGizmos()
    {
        if (Camera2d)
        {
            Gizmos.color = Color.blue;
            Gizmos.DrawWireSphere(transform.position, _defaultRadius);
        }
    }
}
