using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A wizard shown in menus wearing a set of equips, one sprite per slot.
/// </summary>
public class WizardPreview : MonoBehaviour
{
    // Indexed by EquipableItem.ItemType.
    [SerializeField]
    private UISprite[] _slots = new UISprite[0];

    private readonly Dictionary<EquipableItem.ItemType, EquipableItem> items = new Dictionary<EquipableItem.ItemType, EquipableItem>();

    public void Show()
    {
        NGUITools.SetActive(base.gameObject, true);
    }

    public void Hide()
    {
        NGUITools.SetActive(base.gameObject, false);
    }

    public bool HasEquip(EquipableItem item)
    {
        return this.items.ContainsValue(item);
    }

    public void ReplaceItem(EquipableItem.ItemType type, EquipableItem item)
    {
        this.items[type] = item;
        this.UpdateSlot(type);
    }

    public void RemoveItem(EquipableItem.ItemType type)
    {
        this.items.Remove(type);
        this.UpdateSlot(type);
    }

    /// <summary>
    /// Wears exactly equips (wizardIndex: the player's network slot, -1 outside network play).
    /// </summary>
    public void ApplyEquips(IList<ItemIdEquip> equips, int wizardIndex, bool animate)
    {
        this.items.Clear();
        foreach (ItemIdEquip equip in equips)
        {
            this.items[equip.ItemPrefab.Type] = equip.ItemPrefab;
        }
        for (int i = 0; i < this._slots.Length; i++)
        {
            this.UpdateSlot((EquipableItem.ItemType)i);
        }
        if (animate)
        {
            this.PlayAnimation(BaseGraphics.AnimationType.Idle, 0);
        }
    }

    /// <summary>
    /// Plays the clip named after the type, with the variation number when it is above 0.
    /// </summary>
    public void PlayAnimation(BaseGraphics.AnimationType type, int variation)
    {
        if (base.animation != null)
        {
            base.animation.Play(variation > 0 ? type.ToString() + variation : type.ToString());
        }
    }

    private void UpdateSlot(EquipableItem.ItemType type)
    {
        int index = (int)type;
        if (index >= this._slots.Length || this._slots[index] == null)
        {
            return;
        }
        EquipableItem item;
        bool worn = this.items.TryGetValue(type, out item);
        if (worn)
        {
            this._slots[index].spriteName = item.Sprite;
        }
        NGUITools.SetActive(this._slots[index].gameObject, worn);
    }
}
