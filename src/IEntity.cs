/// <summary>
/// A thing in the level that spells and items can act on (a wizard or an enemy).
/// </summary>
public interface IEntity
{
}
