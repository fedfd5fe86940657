/// <summary>
/// A store selling real-money items; results arrive through PurchaseEvent or the callbacks.
/// </summary>
public interface IStore
{
    event StoreEventFunc PurchaseEvent;

    bool GetLocalisedItemPrice(ItemId item, out string price);

    void GetSavedItems(StoreEventListFunc callback);

    void BuyItem(ItemId item);

    string GetLatestReceipt();
}
