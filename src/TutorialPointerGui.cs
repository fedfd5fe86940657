using UnityEngine;

/// <summary>
/// The tutorial's pointing hand: points at a spot in the world or at element buttons.
/// </summary>
public class TutorialPointerGui : MonoBehaviour
{
    public enum PointMode
    {
        Tap,
        Hold,
        Drag
    }

    [SerializeField]
    private UISprite _hand;
    [SerializeField]
    private float _sequenceStepTime = 1f;

    private Vector3 worldTarget;
    private bool followWorld;
    private Elements[] sequence;
    private int sequenceIndex;
    private float stepTimer;

    /// <summary>
    /// Points at a world position; stayInWorld keeps following it as the camera moves.
    /// </summary>
    public void Activate(Vector3 position, TutorialPointerGui.PointMode mode, bool stayInWorld)
    {
        Show(mode, null);
        worldTarget = position;
        followWorld = stayInWorld;
        PointAtWorld();
    }

    public void Activate(Elements onElement, TutorialPointerGui.PointMode mode)
    {
        Activate(new Elements[] { onElement }, mode);
    }

    /// <summary>
    /// Points at each element button in turn, looping.
    /// </summary>
    public void Activate(Elements[] elementSequence, TutorialPointerGui.PointMode mode)
    {
        Show(mode, elementSequence);
        PointAtButton(sequence[0]);
    }

    public void Deactivate()
    {
        sequence = null;
        followWorld = false;
        NGUITools.SetActive(gameObject, false);
    }

    private void Show(TutorialPointerGui.PointMode mode, Elements[] elements)
    {
        NGUITools.SetActive(gameObject, true);
        _hand.spriteName = "Pointer" + mode;
        followWorld = false;
        sequence = elements;
        sequenceIndex = 0;
        stepTimer = _sequenceStepTime;
    }

    private void Update()
    {
        if (followWorld)
        {
            PointAtWorld();
        }
        else if (sequence != null && sequence.Length > 1)
        {
            stepTimer -= Time.deltaTime;
            if (stepTimer <= 0)
            {
                stepTimer = _sequenceStepTime;
                sequenceIndex = (sequenceIndex + 1) % sequence.Length;
                PointAtButton(sequence[sequenceIndex]);
            }
        }
    }

    private void PointAtWorld()
    {
        // The pointer hangs on the centre anchor, whose local units are pixels from the centre.
        Vector2 pixel = ScreenPosition.ToPixelPosition(Services.Camera.ToScreenPosition(worldTarget));
        transform.localPosition = new Vector3(pixel.x - Screen.width * 0.5f, pixel.y - Screen.height * 0.5f, 0);
    }

    private void PointAtButton(Elements element)
    {
        foreach (var data in Services.MagicButtons.Buttons)
        {
            if (data.ElementType == element)
            {
                transform.position = data.Button.transform.position;
            }
        }
    }
}
