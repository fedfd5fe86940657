/// <summary>
/// Store callback for one item with the request's result.
/// </summary>
public delegate void StoreEventFunc(ItemId item, StoreError error);
