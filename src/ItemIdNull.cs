/// <summary>
/// A tab's unequip entry: choosing it clears the slot.
/// </summary>
public class ItemIdNull : ItemId
{
}
