/// <summary>
/// Store callback for several items sharing one result.
/// </summary>
public delegate void StoreEventListFunc(ItemId[] items, StoreError error);
