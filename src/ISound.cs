/// <summary>
/// A playing sound that can be stopped through Stop.
/// </summary>
public interface ISound
{
    void Stop();
}
