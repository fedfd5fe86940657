/// <summary>
/// A spell the profile can unlock; LogicData's combos map it to its magic.
/// </summary>
public class ItemIdMagic : ItemId
{
}
