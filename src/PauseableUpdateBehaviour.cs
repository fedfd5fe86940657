/// <summary>
/// A pauseable behaviour whose fixed update runs only while the game is not paused.
/// </summary>
public abstract class PauseableUpdateBehaviour : PauseableBehaviour
{
    protected virtual void Awake()
    {
    }

    protected abstract void DoFixedUpdate();

    private void FixedUpdate()
    {
        if (!Paused)
        {
            DoFixedUpdate();
        }
    }
}
