using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The HUD's menu of use items; a click on an item asks OnClick to use it.
/// OnClick answers false when the item was used, which closes the menu; an item the profile
/// no longer holds then leaves it.
/// </summary>
public class UseItemGui : MonoBehaviour
{
    private IList<ItemIdUse> items = new List<ItemIdUse>();

    public event Func<ItemIdUse, bool> OnClick;

    public bool IsOpen { get; private set; }

    public void ActivateItems(IList<ItemIdUse> items)
    {
        this.items = items;
    }

    public void Open()
    {
        IsOpen = items.Count > 0;
    }

    public void Close()
    {
        IsOpen = false;
    }

    public void Use(ItemIdUse item)
    {
        if (IsOpen && items.Contains(item) && OnClick != null && !OnClick(item))
        {
            if (!Services.LocalProfile.IsUnlocked(item))
            {
                items.Remove(item);
            }
            Close();
        }
    }
}
