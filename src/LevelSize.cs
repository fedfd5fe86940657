/// <summary>
/// The size classes a level can have, survival included.
/// </summary>
public enum LevelSize
{
    Small,
    Medium,
    Large,
    Survival
}
