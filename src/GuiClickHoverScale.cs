/*
 * Awake records the starting scale. Each click, or a direct DoScale call, jumps to _scale times
 * that scale, and Update eases it back linearly over _duration seconds.
 */
using UnityEngine;

/// <summary>
/// Click feedback: pops the object's scale up and lets it ease back.
/// </summary>
public class GuiClickHoverScale : MonoBehaviour
{
    [SerializeField]
    private float _scale = 1.2f;

    [SerializeField]
    private float _duration = 0.2f;

    private Vector3 baseScale;

    private float timer;

    private void Awake()
    {
        baseScale = transform.localScale;
    }

    public void DoScale()
    {
        timer = _duration;
        transform.localScale = baseScale * _scale;
    }

    private void OnClick()
    {
        DoScale();
    }

    private void Update()
    {
        if (timer > 0f)
        {
            timer -= Time.deltaTime;
            // With scale 1.2 and duration 0.2, a timer of 0.1 gives base times 1.1. Max clamps the
            // last frame to exactly the base scale.
            transform.localScale = baseScale * (1f + (_scale - 1f) * Mathf.Max(timer, 0f) / _duration);
        }
    }
}
