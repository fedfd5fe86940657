using UnityEngine;

/// <summary>
/// A wearable item (staff, robe, familiar); ItemPrefab says which slot it fills.
/// </summary>
public class ItemIdEquip : ItemId
{
    [SerializeField]
    private EquipableItem _itemPrefab;

    public EquipableItem ItemPrefab
    {
        get
        {
            return this._itemPrefab;
        }
    }
}
