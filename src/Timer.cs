/*
 * Counts down from a fixed duration as Update subtracts frame time, and exposes elapsed time,
 * completion and progress clamped to 0..1.
 */
using UnityEngine;

public class Timer
{
    private float timeTarget;
    private float timer;
    private float timeScale = 1f;

    public Timer(float time)
    {
        this.timer = this.timeTarget = time;
        // The reciprocal saves a division on each Percent read; the lower limit on time keeps a
        // zero duration from dividing by zero.
        this.timeScale = 1f / Mathf.Max(time, 1e-6f);
    }

    public void SetTime(float time)
    {
        timer = timeTarget - time;
    }

    public void Restart()
    {
        timer = timeTarget;
    }

    public void Update(float deltaTime)
    {
        timer -= deltaTime;
    }

    public void Stop()
    {
        timer = 0;
    }

    public bool Done
    {
        get { return timer <= 0f; }
    }

    public float Time
    {
        get { return Mathf.Max(0f, timeTarget - timer); }
    }

    public float Percent
    {
        // Example: Timer(2) after Update(0.5) holds 1.5 seconds, so Percent is 1 - 1.5 * 0.5 =
        // 0.25.
        get { return Mathf.Clamp(1 - timer * timeScale, 0f, 1f); }
    }
}
