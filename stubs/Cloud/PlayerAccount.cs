// Stands in for the game's sign-in service: logged in only after a host or test calls LogIn.
public class PlayerAccount
{
    // The latest account made; the server client stand-in checks its login.
    internal static PlayerAccount Current;

    public PlayerAccount()
    {
        Current = this;
    }

    public string User { get; private set; }

    public bool LoggedIn
    {
        get { return this.User != null; }
    }

    public void LogIn(string user)
    {
        this.User = user;
    }

    public void Logout()
    {
        this.User = null;
    }
}
