using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every item asset under Resources/Items, found by asset name (store product ids are lower-case).
/// </summary>
public class StaticDatabase
{
    private readonly Dictionary<string, ItemId> items = new Dictionary<string, ItemId>(StringComparer.OrdinalIgnoreCase);

    public StaticDatabase()
    {
        foreach (ItemId item in Resources.LoadAll<ItemId>("Items"))
        {
            this.items[item.name] = item;
        }
    }

    /// <summary>
    /// Null when no item has that name.
    /// </summary>
    public ItemId GetItem(string name)
    {
        ItemId item;
        this.items.TryGetValue(name, out item);
        return item;
    }
}
