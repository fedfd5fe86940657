using UnityEngine;

/// <summary>
/// A money pack sold for real money in the alchemy store; its asset name is the product id.
/// </summary>
public class ItemIdMoney : ItemId
{
    [SerializeField]
    private int _money;

    public int Money
    {
        get
        {
            return this._money;
        }
    }
}
