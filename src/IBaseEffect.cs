/// <summary>
/// A running effect that can be stopped.
/// </summary>
public interface IBaseEffect
{
    void StopEffect();
}
