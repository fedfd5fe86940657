/// <summary>
/// The project's Unity layers.
/// </summary>
public enum UnityLayer
{
    Default = 0,
    Wizard = 8,
    Enemy = 9,
    Gui = 10
}
