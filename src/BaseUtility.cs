/// <summary>
/// Base of the game's static helper classes.
/// </summary>
public class BaseUtility
{
}
