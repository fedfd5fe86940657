/// <summary>
/// Hooks through which the wizard's gear and the level change the rules of play.
/// </summary>
public interface ILogicModifier
{
    bool OnMoveHook(WorldPosition position);
    void LoadElementHook(Element element, ElementLoadMode mode, Elements other);
    bool PreventElementDanger(Elements type);
}
