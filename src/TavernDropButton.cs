using System;
using UnityEngine;

/// <summary>
/// A drop target for dragged player items (the blocked button, the trash).
/// </summary>
public class TavernDropButton : MonoBehaviour
{
    public event Action<TavernUserListItem> OnItemDropped;

    /// <summary>
    /// NGUI sends OnDrop with the dragged object to the object it was dropped on.
    /// </summary>
    private void OnDrop(GameObject dropped)
    {
        TavernUserListItem item = dropped.GetComponent<TavernUserListItem>();
        if (item != null && OnItemDropped != null)
        {
            OnItemDropped(item);
        }
    }
}
