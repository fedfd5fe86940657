/// <summary>
/// The tavern's screens. Login, Lobby, JoinCreate and PlayWithFriends have no screen in this build.
/// </summary>
public enum TavernState
{
    Login,
    Multiplayer,
    MultiplayerWaiting,
    Lobby,
    JoinCreate,
    PlayWithFriends,
    ManageFriends
}
