/// <summary>
/// The player's answer to the Facebook friend sync: None is not asked yet.
/// </summary>
public enum FacebookOption
{
    None,
    OptIn,
    OptOut
}
