/// <summary>
/// How an element reached or left the stack, as told to ILogicModifier.LoadElementHook.
/// </summary>
public enum ElementLoadMode
{
    Normal,
    Clear,
    Danger,
    Opposing
}
