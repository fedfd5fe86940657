using UnityEngine;

/// <summary>
/// What the wizard wears for an equip item: its slot and its sprite.
/// </summary>
public class EquipableItem : ScriptableObject
{
    public enum ItemType
    {
        Staff,
        Robe,
        Familiar,
        Item
    }

    [SerializeField]
    private ItemType _type;
    [SerializeField]
    private string _sprite;

    public ItemType Type
    {
        get
        {
            return this._type;
        }
    }

    public string Sprite
    {
        get
        {
            return this._sprite;
        }
    }
}
