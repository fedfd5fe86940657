/// <summary>
/// A player in the network game: slot index and the profile the peer sent.
/// </summary>
public class NetworkUserId
{
    public NetworkUserId(int index, IPeerProfile profile)
    {
        this.Index = index;
        this.Profile = profile;
    }

    public int Index { get; private set; }

    public IPeerProfile Profile { get; private set; }
}
