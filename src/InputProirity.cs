/// <summary>
/// Order in which input handlers see touches: GUI first, then the wizard.
/// </summary>
public enum InputProirity
{
    Gui,
    Wizard
}
