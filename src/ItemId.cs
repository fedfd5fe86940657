using UnityEngine;

/// <summary>
/// An item asset: text ids for name and description, sprite, cost and, for consumables, the most
/// the profile may hold.
/// </summary>
public class ItemId : ScriptableObject
{
    [SerializeField]
    private string _itemName;
    [SerializeField]
    private string _itemDesc;
    [SerializeField]
    private string _image;
    [SerializeField]
    private int _cost;
    [SerializeField]
    private bool _consumable;
    [SerializeField]
    private int _maxCount;

    public string ItemName
    {
        get
        {
            return this._itemName;
        }
    }

    public string ItemDesc
    {
        get
        {
            return this._itemDesc;
        }
    }

    public string Image
    {
        get
        {
            return this._image;
        }
    }

    public int Cost
    {
        get
        {
            return this._cost;
        }
    }

    public bool IsConsumable
    {
        get
        {
            return this._consumable;
        }
    }

    /// <summary>
    /// How many of this consumable the local profile holds.
    /// </summary>
    public int ConsumeCount
    {
        get
        {
            return Services.LocalProfile.GetConsumeCount(this);
        }
    }

    /// <summary>
    /// False only for a consumable the local profile already holds at its limit.
    /// </summary>
    public bool CanAddToConsumeCount
    {
        get
        {
            return !this._consumable || this.ConsumeCount < this._maxCount;
        }
    }
}
