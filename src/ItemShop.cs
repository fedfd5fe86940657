/*
 * Runs a tabbed shop window where the player previews, equips and buys staves, robes, familiars
 * and use items with profile money. Activate resets session state and switches to a tab, which
 * builds the list through GetListForTab and SetupShopList. Row clicks go to ActivateItem, which
 * either equips owned items through the local profile and preview or arms the buy panel. A buy
 * passes through the confirm box to DoBuy, which updates the profile, starts the money count that
 * FixedUpdate animates, and rebuilds the tab. Deactivate closes the window and, after a purchase,
 * sends item data to the cloud, while GetShop keeps one instance per prefab.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemShop : MonoBehaviour
{
    /// <summary>
    /// Shop tab categories; ItemTypeToItemType maps each to an equip slot type, with UseItem
    /// mapping to the Item slot.
    /// </summary>
    public enum ItemType
    {
        Staff,
        Robe,
        Familiar,
        UseItem
    }

    public delegate void OnDeactivateFunc();

    /// <summary>
    /// Inspector data for one tab: its label, the category it lists, an optional entry that clears
    /// the slot, and whether networked play blocks it.
    /// </summary>
    [Serializable]
    public class TabData
    {
        [SerializeField]
        private UILabel _tabText;
        [SerializeField]
        private ItemType _itemType;
        [SerializeField]
        private ItemIdNull _unequipItem;
        [SerializeField]
        private bool _disableInMulti;
        [SerializeField]
        private string _disableMessage;
        /// <summary>
        /// SwitchToTab greys every tab with this before enabling the chosen one.
        /// </summary>
        public void Disable()
        {
            this._tabText.color = Color.gray;
        }

        /// <summary>
        /// Whites the label, then returns false and writes the tab's message into disableText when
        /// multi is true and the tab is flagged; SwitchToTab shows the cancel overlay on false.
        /// </summary>
        public bool Enable(bool multi, ConfigText disableText)
        {
            this._tabText.color = Color.white;
            if (multi && this._disableInMulti)
            {
                disableText.String = this._disableMessage;
                return false;
            }
            return true;
        }

        public ItemShop.ItemType TabType
        {
            get
            {
                return this._itemType;
            }
        }

        public ItemIdNull UnequipItem
        {
            get
            {
                return this._unequipItem;
            }
        }

    }

    [SerializeField]
    private float _countTime = 0.25f;
    [SerializeField]
    private AnimationActivator _shopViewWindow;
    [SerializeField]
    private UIGrid _shopListTable;
    [SerializeField]
    private GameObject _shopItemPrototype;
    [SerializeField]
    private ConfigText _shopItemDescription;
    [SerializeField]
    private ConfigText _shopItemTitle;
    [SerializeField]
    private UILabel _moneyText;
    [SerializeField]
    private ItemConfirmBox _confirmBox;
    [SerializeField]
    private GameObject _moneyBuyRoot;
    [SerializeField]
    private WizardPreview _preview;
    [SerializeField]
    private AlchemyStore _alchemyPrefab;
    [SerializeField]
    private GameObject _notEnoughObject;
    [SerializeField]
    private Transform _selectionObject;
    [SerializeField]
    private GameObject _itemCancelObject;
    [SerializeField]
    private TabData[] _tabs;
    [SerializeField]
    private SoundClip _buySound;
    /// <summary>
    /// Raw level event id fired with the bought item in DoBuy.
    /// </summary>
    [SerializeField]
    private int _buyEventId = -1;
    private TownId.ShopInfo shopData;
    /// <summary>
    /// Item armed for buying, or null when the selection cannot be bought; ActivateItem compares
    /// against it to detect a second click, and GUI_BuyClicked and DoBuy act on it.
    /// </summary>
    private ItemId currentItem;
    /// <summary>
    /// Last clicked item, buyable or not, kept so AlchemyClosed can reselect it after the tab is
    /// rebuilt.
    /// </summary>
    private ItemId selectedItem;
    private UIDragPanelContents panelDrag;
    private AlchemyStore alchemyStore;
    /// <summary>
    /// Maps each item in the current tab to its row; rebuilt by SetupShopList and used to find rows
    /// for the selection marker, checkbox and scrolling.
    /// </summary>
    private Dictionary<ItemId, GameObject> allListItems = new Dictionary<ItemId, GameObject>();
    private ConfigText itemCancelText;
    /// <summary>
    /// This field and the three after it hold the money count animation that DoBuy starts and
    /// FixedUpdate advances.
    /// </summary>
    private bool countingMoney;
    private int countStart;
    private int countTarget;
    private int currentMoney;
    private float countTimer;
    private int currentTab;
    /// <summary>
    /// Set whenever an equip or use item is applied to the profile this session; reset in Activate.
    /// </summary>
    private bool hasChanged;
    /// <summary>
    /// True when the preview shows a locked item the profile lacks, so UpdateProfile must re-apply
    /// the profile's real equips on a tab switch or when the window finishes opening.
    /// </summary>
    private bool shouldUpdate;
    /// <summary>
    /// Tells FixedUpdate to show the selection marker on the next fixed step after it was
    /// reparented.
    /// </summary>
    private bool updateSelection;
    /// <summary>
    /// Set by DoBuy so Deactivate knows to send the profile to the cloud.
    /// </summary>
    private bool didBuy;
    public bool Active
    {
        get
        {
            return this._shopViewWindow.Visible;
        }
    }

    public bool HasChanged
    {
        get
        {
            return this.hasChanged;
        }
    }

    public event ItemShop.OnDeactivateFunc OnDeactivate;
    /// <summary>
    /// Reparents the marker onto the row with zero local offset and unit scale, then hides it and
    /// flags FixedUpdate, so it appears one fixed step later at its new place.
    /// </summary>
    private void SetSelection(GameObject obj)
    {
        NGUITools.SetActive(this._selectionObject.gameObject, true);
        this._selectionObject.parent = obj.transform;
        this._selectionObject.localPosition = Vector3.zero;
        this._selectionObject.localScale = Vector3.one;
        this.updateSelection = true;
        this._selectionObject.gameObject.active = false;
    }

    /// <summary>
    /// Applies an item to the preview and, when owned, to the profile. The clear-slot entry empties
    /// the current tab's slot in both. An equip goes onto the preview if not already there, but
    /// onto the profile only when unlocked; otherwise shouldUpdate marks the preview as ahead of
    /// the profile. An unlocked use item is activated, while a locked one only sets shouldUpdate.
    /// </summary>
    private void ActivateProfilePreview(ItemId item)
    {
        if (item is ItemIdNull)
        {
            EquipableItem.ItemType itemType = ItemShop.ItemTypeToItemType(this._tabs[this.currentTab].TabType);
            Services.LocalProfile.ReplaceEquip(itemType, null);
            this._preview.RemoveItem(itemType);
            this.hasChanged = true;
            this.shouldUpdate = false;
            GameObject listItem;
            if (this._selectionObject != null && this.allListItems.TryGetValue(item, out listItem))
            {
                this.SetSelection(listItem);
            }
            return;
        }
        if (item is ItemIdEquip)
        {
            ItemIdEquip itemIdEquip = (ItemIdEquip)item;
            if (!this._preview.HasEquip(itemIdEquip.ItemPrefab))
            {
                this._preview.ReplaceItem(itemIdEquip.ItemPrefab.Type, itemIdEquip.ItemPrefab);
            }
            if (!Services.LocalProfile.IsEquipActive(itemIdEquip.ItemPrefab.Type, itemIdEquip))
            {
                if (Services.LocalProfile.IsUnlocked(item))
                {
                    Services.LocalProfile.ReplaceEquip(itemIdEquip.ItemPrefab.Type, itemIdEquip);
                    this.hasChanged = true;
                    this.shouldUpdate = false;
                }
                else
                {
                    this.shouldUpdate = true;
                }
            }
            // The marker follows only owned equips; if the row is not in the current list, the
            // marker is hidden.
            if (Services.LocalProfile.IsUnlocked(item) && this._selectionObject != null)
            {
                GameObject listItem;
                if (this.allListItems.TryGetValue(item, out listItem))
                {
                    this.SetSelection(listItem);
                    return;
                }
                NGUITools.SetActive(this._selectionObject.gameObject, false);
                return;
            }
        }
        else
        {
            if (item is ItemIdUse)
            {
                if (Services.LocalProfile.IsUnlocked(item))
                {
                    Services.LocalProfile.ActivateUseItem((ItemIdUse)item);
                    this.hasChanged = true;
                    this.shouldUpdate = false;
                    return;
                }
                this.shouldUpdate = true;
            }
        }
    }

    /// <summary>
    /// Shows the item's text and arms the buy panel when the item is locked or consumable, can take
    /// more count, and is not the clear-slot entry. Clicking an armed item again, when it equals
    /// the previous currentItem, opens the buy flow instead of re-previewing. Otherwise it previews
    /// the item, ticks its row and, with withScroll, scrolls the panel to the row.
    /// </summary>
    private void ActivateItem(ItemId item, bool withScroll = false)
    {
        this._shopItemDescription.String = item.ItemDesc;
        if (this._shopItemTitle != null)
        {
            this._shopItemTitle.String = item.ItemName;
        }
        ItemId previousItem = this.currentItem;
        this.currentItem = item;
        this.selectedItem = item;
        if ((!Services.LocalProfile.IsUnlocked(item) || item.IsConsumable) && item.CanAddToConsumeCount && !(item is ItemIdNull))
        {
            NGUITools.SetActive(this._moneyBuyRoot, true);
            if (previousItem == item)
            {
                this.GUI_BuyClicked();
                return;
            }
        }
        else
        {
            // With currentItem null, a later click on this item counts as a first click and
            // GUI_BuyClicked does nothing.
            this.currentItem = null;
            NGUITools.SetActive(this._moneyBuyRoot, false);
        }
        this.ActivateProfilePreview(item);
        GameObject listItem;
        if (this.allListItems.TryGetValue(item, out listItem))
        {
            UICheckbox checkbox = listItem.GetComponentInChildren<UICheckbox>();
            if (checkbox != null)
            {
                checkbox.isChecked = true;
            }
            if (withScroll)
            {
                // Only y is used: the row's negated local y times the grid's y scale squared, so a
                // row at y -200 with scale 0.5 gives 200 * 0.25 = 50.
                float scaleY = this._shopListTable.transform.localScale.y;
                Vector3 offset = listItem.transform.localPosition;
                offset.x = (offset.z = 0f);
                offset.y = -listItem.transform.localPosition.y * (scaleY * scaleY);
                this.panelDrag.SetRelativePosition(offset);
            }
        }
    }

    /// <summary>
    /// Resets the preview to the profile's active equips only when shouldUpdate is set; in
    /// networked play it passes the local wizard index, otherwise -1.
    /// </summary>
    private void UpdateProfile()
    {
        if (this.shouldUpdate)
        {
            int wizardIndex = -1;
            if (Services.NetworkManager.NetworkInUse)
            {
                wizardIndex = Services.LocalWizardIndex;
            }
            this._preview.ApplyEquips(Services.LocalProfile.GetActiveEquips(), wizardIndex, false);
            this.shouldUpdate = false;
        }
    }

    /// <summary>
    /// Rebuilds the list for a tab and picks the first selection. UpdateProfile runs first so a
    /// locked item previewed on the previous tab is undone. Selection prefers an active equip found
    /// in the list, then the clear-slot entry; if neither exists, the marker is hidden and nothing
    /// is activated.
    /// </summary>
    private void SwitchToTab(int tab)
    {
        this.UpdateProfile();
        // Cleared here because ActivateItem, which sets the title, may not run when no default
        // item is found.
        this._shopItemTitle.RealString = string.Empty;
        this.currentTab = tab;
        foreach (TabData tabData in this._tabs)
        {
            tabData.Disable();
        }
        if (this._tabs[tab].Enable(Services.NetworkManager.NetworkInUse, this.itemCancelText))
        {
            NGUITools.SetActive(this._itemCancelObject, false);
        }
        else
        {
            NGUITools.SetActive(this._itemCancelObject, true);
        }
        ItemId[] listForTab = ItemShop.GetListForTab(this.shopData, this._tabs[tab]);
        if (listForTab != null)
        {
            this.SetupShopList(listForTab);
        }
        // The outer loop runs over the profile's equips, so the first equip in profile order that
        // appears in the list wins.
        foreach (ItemIdEquip activeEquip in Services.LocalProfile.GetActiveEquips())
        {
            foreach (ItemId itemId in listForTab)
            {
                if (itemId == activeEquip)
                {
                    this.ActivateItem(itemId, false);
                    return;
                }
            }
        }
        foreach (ItemId itemId in listForTab)
        {
            if (itemId is ItemIdNull)
            {
                this.ActivateItem(itemId, false);
                return;
            }
        }
        NGUITools.SetActive(this._selectionObject.gameObject, false);
    }

    /// <summary>
    /// Each tab button handler passes a fixed index into _tabs.
    /// </summary>
    private void GUI_SwitchToTab1()
    {
        this.SwitchToTab(0);
    }

    private void GUI_SwitchToTab2()
    {
        this.SwitchToTab(1);
    }

    private void GUI_SwitchToTab3()
    {
        this.SwitchToTab(2);
    }

    private void GUI_SwitchToTab4()
    {
        this.SwitchToTab(3);
    }

    /// <summary>
    /// Returns the first tab whose category matches, or -1 when none does.
    /// </summary>
    private int GetTabIndexForType(ItemType type)
    {
        for (int i = 0; i < this._tabs.Length; i++)
        {
            if (this._tabs[i].TabType == type)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Any value not matched below falls back to Staff.
    /// </summary>
    private static EquipableItem.ItemType ItemTypeToItemType(ItemType type)
    {
        if (type == ItemType.Familiar)
        {
            return EquipableItem.ItemType.Familiar;
        }
        if (type == ItemType.Robe)
        {
            return EquipableItem.ItemType.Robe;
        }
        if (type == ItemType.Staff)
        {
            return EquipableItem.ItemType.Staff;
        }
        if (type == ItemType.UseItem)
        {
            return EquipableItem.ItemType.Item;
        }
        return EquipableItem.ItemType.Staff;
    }

    /// <summary>
    /// Appends to result, or a new list when null, every unlocked non-consumable of the slot:
    /// equips whose prefab type matches, and use items only for the Item slot.
    /// </summary>
    private static List<ItemId> GetFilteredItemList(EquipableItem.ItemType type, List<ItemId> result = null)
    {
        if (result == null)
        {
            result = new List<ItemId>();
        }
        foreach (ItemId unlockedItem in Services.LocalProfile.GetAllUnlockedItems())
        {
            if (!unlockedItem.IsConsumable)
            {
                if (unlockedItem is ItemIdEquip)
                {
                    ItemIdEquip itemIdEquip = (ItemIdEquip)unlockedItem;
                    if (itemIdEquip.ItemPrefab.Type == type)
                    {
                        result.Add(unlockedItem);
                    }
                }
                else
                {
                    if (type == EquipableItem.ItemType.Item && unlockedItem is ItemIdUse)
                    {
                        result.Add(unlockedItem);
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Builds a tab's order: the clear-slot entry, owned non-consumables of the slot, the shop's
    /// stock for the tab type skipping items already listed, then owned consumables of the slot not
    /// yet listed. The Contains checks mean an owned item appears once, in its owned position ahead
    /// of the stock.
    /// </summary>
    private static ItemId[] GetListForTab(TownId.ShopInfo info, TabData tab)
    {
        ItemType tabType = tab.TabType;
        List<ItemId> list = new List<ItemId>();
        if (tab.UnequipItem != null)
        {
            list.Add(tab.UnequipItem);
        }
        EquipableItem.ItemType type = ItemTypeToItemType(tabType);
        list = ItemShop.GetFilteredItemList(type, list);
        ItemId[] shopStock = null;
        if (tabType == ItemType.Familiar)
        {
            shopStock = info.GetMagics();
        }
        else
        {
            if (tabType == ItemType.Robe)
            {
                shopStock = info.GetRobes();
            }
            else
            {
                if (tabType == ItemType.Staff)
                {
                    shopStock = info.GetStaves();
                }
                else
                {
                    if (tabType == ItemType.UseItem)
                    {
                        shopStock = info.GetUseItems();
                    }
                }
            }
        }
        if (shopStock != null)
        {
            foreach (ItemId item in shopStock)
            {
                if (!list.Contains(item))
                {
                    list.Add(item);
                }
            }
        }
        foreach (ItemId unlockedItem in Services.LocalProfile.GetAllUnlockedItems())
        {
            if (!list.Contains(unlockedItem) && unlockedItem.IsConsumable)
            {
                if (unlockedItem is ItemIdEquip)
                {
                    ItemIdEquip itemIdEquip = (ItemIdEquip)unlockedItem;
                    if (itemIdEquip.ItemPrefab.Type == type)
                    {
                        list.Add(unlockedItem);
                    }
                }
                else
                {
                    if (type == EquipableItem.ItemType.Item && unlockedItem is ItemIdUse)
                    {
                        list.Add(unlockedItem);
                    }
                }
            }
        }
        return list.ToArray();
    }

    /// <summary>
    /// Does nothing without an armed item; when money is short it opens the alchemy store instead
    /// of the confirm box, whose OnClick Awake routes to DoBuy.
    /// </summary>
    private void GUI_BuyClicked()
    {
        if (this.currentItem != null)
        {
            if (this.currentItem.Cost > Services.LocalProfile.Money)
            {
                this.GUI_AlchemyClicked();
                return;
            }
            this._confirmBox.Activate(this.currentItem);
        }
    }

    /// <summary>
    /// Shared by the close button and the back action; OnDeactivate is raised after the window
    /// starts closing.
    /// </summary>
    private void GUI_Deactivate()
    {
        this.Deactivate();
        if (this.OnDeactivate != null)
        {
            this.OnDeactivate();
        }
    }

    /// <summary>
    /// When the alchemy store reports a change, money is refreshed without animation and the tab is
    /// rebuilt so prices recolor, then the earlier selection is restored with scroll. The selection
    /// is saved first because SwitchToTab overwrites selectedItem.
    /// </summary>
    private void AlchemyClosed(bool changed)
    {
        if (changed)
        {
            this.currentMoney = Services.LocalProfile.Money;
            this._moneyText.text = this.currentMoney.ToString(Services.PresentationCulture);
            ItemId chosen = this.selectedItem;
            this.SwitchToTab(this.currentTab);
            if (chosen != null)
            {
                this.ActivateItem(chosen, true);
            }
        }
    }

    private void GUI_AlchemyClicked()
    {
        // Alchemy opens only offline, and only after the profile saves; a failed save shows a
        // message instead. The store is created once and reused.
        if (!Services.NetworkManager.NetworkInUse)
        {
            if (!Services.LocalProfile.Save())
            {
                Services.MessageHandler.ShowMessage(Services.TextFetcher.Fetch("store_cantsave", new object[0]), null);
                return;
            }
            if (this.alchemyStore == null)
            {
                this.alchemyStore = AlchemyStore.GetStore(this._alchemyPrefab);
            }
            this.alchemyStore.Activate(new AlchemyStore.OnDoneFunc(this.AlchemyClosed));
            return;
        }
        else
        {
            Services.MessageHandler.ShowMessage(Services.TextFetcher.Fetch("shop_noalchemy", new object[0]), null);
        }
    }

    /// <summary>
    /// Clears the grid and row map, then fills one row per item from the prototype, finding texts
    /// by child names Name, Cost and Count. Rows cost more than current money turn grey with red
    /// cost. The cost is hidden for owned non-consumables, consumables that take no more count, and
    /// the clear-slot entry. Ends with currentItem cleared so the next click is a first click.
    /// </summary>
    private void SetupShopList(ItemId[] items)
    {
        if (this._selectionObject != null)
        {
            NGUITools.SetActive(this._selectionObject.gameObject, false);
        }
        this._shopItemDescription.String = string.Empty;
        Utility.GUIResetList(this._shopListTable.transform);
        this.allListItems.Clear();
        if (items != null && items.Length > 0)
        {
            foreach (ItemId item in items)
            {
                GameObject listItem = Utility.GUIGetNextListItemObject(this._shopListTable.transform, this._shopItemPrototype);
                ConfigText nameText = null;
                ConfigText costText = null;
                ConfigText countText = null;
                ConfigSprite image = listItem.GetComponentInChildren<ConfigSprite>();
                foreach (ConfigText text in listItem.GetComponentsInChildren<ConfigText>())
                {
                    if (text.name == "Name")
                    {
                        nameText = text;
                    }
                    else
                    {
                        if (text.name == "Cost")
                        {
                            costText = text;
                        }
                        else
                        {
                            if (text.name == "Count")
                            {
                                countText = text;
                            }
                        }
                    }
                }
                if (nameText != null)
                {
                    nameText.String = item.ItemName;
                }
                if (costText != null)
                {
                    costText.RealString = item.Cost.ToString(Services.PresentationCulture);
                }
                image.Sprite = item.Image;
                if (countText != null)
                {
                    if (item.IsConsumable)
                    {
                        countText.RealString = item.ConsumeCount.ToString(Services.PresentationCulture);
                    }
                    else
                    {
                        NGUITools.SetActive(countText.gameObject, false);
                    }
                }
                UICheckbox checkbox = listItem.GetComponentInChildren<UICheckbox>();
                if (checkbox != null)
                {
                    checkbox.isChecked = false;
                }
                UIEventListener listener = UIEventListener.Add(listItem);
                // Copied to a local so each click handler captures its own item.
                ItemId tItem = item;
                listener.onClick = delegate(GameObject obj)
                {
                    this.ActivateItem(tItem, false);
                };
                if (item.Cost <= Services.LocalProfile.Money)
                {
                    if (nameText != null)
                    {
                        nameText.Color = Color.white;
                    }
                    costText.Color = Color.green;
                }
                else
                {
                    if (nameText != null)
                    {
                        nameText.Color = Color.gray;
                    }
                    costText.Color = Color.red;
                }
                if ((Services.LocalProfile.IsUnlocked(item) && !item.IsConsumable) || (item.IsConsumable && !item.CanAddToConsumeCount) || item is ItemIdNull)
                {
                    if (nameText != null)
                    {
                        nameText.Color = Color.white;
                    }
                    NGUITools.SetActive(costText.gameObject, false);
                }
                // Dictionary.Add throws on a repeated item, so the list passed in must not repeat
                // items.
                this.allListItems.Add(item, listItem);
            }
        }
        this.panelDrag.ResetPosition();
        this._shopListTable.Reposition();
        this.currentItem = null;
    }

    /// <summary>
    /// Runs when the confirm box is accepted. Money is checked again, then a consumable gains one
    /// count or another item is unlocked, and the cost is deducted. The count animation, buy event,
    /// sound and stats follow, and the tab is rebuilt before the bought item is reselected with
    /// scroll.
    /// </summary>
    private void DoBuy()
    {
        if (this.currentItem.Cost > Services.LocalProfile.Money)
        {
            this.GUI_AlchemyClicked();
            return;
        }
        if (this.currentItem.IsConsumable)
        {
            Services.LocalProfile.AddConsumable(this.currentItem, 1);
        }
        else
        {
            Services.LocalProfile.UnlockItem(this.currentItem);
        }
        Services.LocalProfile.Money -= this.currentItem.Cost;
        // Starting from the displayed value lets a buy during a running count continue from what
        // the label shows.
        this.countStart = this.currentMoney;
        this.countTarget = Services.LocalProfile.Money;
        this.countTimer = this._countTime;
        this.countingMoney = true;
        this.didBuy = true;
        Services.LevelManager.LevelData.FireRawEvent(this._buyEventId, new object[]
        {
            this.currentItem
        });
        if (this._buySound != null)
        {
            Services.SoundManager.CreateSound(this._buySound, true);
        }
        Debug.Log("Thou hast purchased " + Services.TextFetcher.Fetch(this.currentItem.ItemName, new object[0]) + "!");
        Stats.KeyValueData keyValueData = new Stats.KeyValueData("buy_item", false);
        keyValueData.AddValue("item_name", this.currentItem.name);
        Services.StatsOwner.SendData(keyValueData);
        // Captured before SwitchToTab replaces currentItem, then currentItem is cleared so
        // ActivateItem treats the reselect as a first click instead of a repeat buy.
        ItemId boughtItem = this.currentItem;
        this.SwitchToTab(this.currentTab);
        this.currentItem = null;
        this.ActivateItem(boughtItem, true);
    }

    /// <summary>
    /// Linear search comparing with ==.
    /// </summary>
    private static bool FindInList(ItemId[] items, ItemId item)
    {
        foreach (ItemId itemId in items)
        {
            if (itemId == item)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// After the open animation, forces UpdateProfile to apply the profile's equips to the preview
    /// and shows it; calls with playedIn false are ignored.
    /// </summary>
    private void WindowDone(bool playedIn)
    {
        if (playedIn)
        {
            this.shouldUpdate = true;
            this.UpdateProfile();
            this._preview.Show();
        }
    }

    /// <summary>
    /// Resets session flags, shows the window with current money and plays it in. With forItem, it
    /// opens the first tab whose list contains the item and selects it with scroll. Otherwise it
    /// opens tab 0 and also hides the buy panel and the not-enough notice, which only this path
    /// hides.
    /// </summary>
    public void Activate(TownId.ShopInfo shopInfo, ItemId forItem = null)
    {
        // Registers GUI_Deactivate, the close button's path, as the back action. Deactivate and OnDestroy pop it.
        Services.PushBackAction(new Action(this.GUI_Deactivate));
        this.hasChanged = false;
        this.shouldUpdate = false;
        this.didBuy = false;
        this.shopData = shopInfo;
        if (this._selectionObject != null)
        {
            NGUITools.SetActive(this._selectionObject.gameObject, false);
        }
        NGUITools.SetActive(this._shopViewWindow.gameObject, true);
        this._preview.Hide();
        this.currentMoney = Services.LocalProfile.Money;
        this._moneyText.text = this.currentMoney.ToString(Services.PresentationCulture);
        this._shopViewWindow.PlayIn();
        this._confirmBox.Deactivate();
        if (forItem != null)
        {
            for (int i = 0; i < this._tabs.Length; i++)
            {
                ItemId[] listForTab = ItemShop.GetListForTab(shopInfo, this._tabs[i]);
                if (listForTab != null && ItemShop.FindInList(listForTab, forItem))
                {
                    this.SwitchToTab(i);
                    this.ActivateItem(forItem, true);
                    return;
                }
            }
        }
        this.SwitchToTab(0);
        NGUITools.SetActive(this._moneyBuyRoot, false);
        if (this._notEnoughObject != null)
        {
            NGUITools.SetActive(this._notEnoughObject, false);
        }
    }

    public void Deactivate()
    {
        this._confirmBox.Deactivate();
        this._shopViewWindow.PlayOut();
        this._preview.Hide();
        Services.PopBackAction(new Action(this.GUI_Deactivate));
        if (this.didBuy)
        {
            ItemShop.TrySendCloudProfile();
        }
    }

    /// <summary>
    /// Sends only the items part of the profile, Base64 encoded, when logged in with no request
    /// pending; a skipped send is not retried here.
    /// </summary>
    public static void TrySendCloudProfile()
    {
        if (Services.PlayerAccount.LoggedIn && !Clouder.Instance.HasPendingRequests)
        {
            Clouder.Instance.SendDataAsync(Services.PlayerAccount, Services.LocalProfile.Base64Encode(ProfileSerializeMode.ItemsOnly), new Clouder.RequestCallbackFunc(ItemShop.OnGetSendResult));
        }
    }

    private static void OnGetSendResult(string data, Clouder.RequestResult result)
    {
        if (result == Clouder.RequestResult.Failure)
        {
            Debug.LogWarning("Error sending profile data to cloud: " + data);
            return;
        }
        Debug.Log("Profile data saved to cloud successfully.");
    }

    /// <summary>
    /// Caches the grid's drag panel and routes confirm clicks to DoBuy and animation results to
    /// WindowDone. The cancel text is looked up once for TabData.Enable to write into.
    /// </summary>
    private void Awake()
    {
        this.panelDrag = this._shopListTable.gameObject.GetComponent<UIDragPanelContents>();
        this._confirmBox.OnClick = new ConfirmBoxGui.OnClickFunc(this.DoBuy);
        this._shopViewWindow.OnAnimationDone += new AnimationActivator.EventFunc(this.WindowDone);
        if (this._itemCancelObject != null)
        {
            this.itemCancelText = this._itemCancelObject.GetComponentInChildren<ConfigText>();
        }
    }

    /// <summary>
    /// Removes the animation handler, destroys the alchemy store this shop created, and pops the
    /// back action in case the shop is destroyed while open.
    /// </summary>
    private void OnDestroy()
    {
        if (this._shopViewWindow != null)
        {
            this._shopViewWindow.OnAnimationDone -= new AnimationActivator.EventFunc(this.WindowDone);
        }
        if (this.alchemyStore != null)
        {
            UnityEngine.Object.Destroy(this.alchemyStore.gameObject);
        }
        Services.PopBackAction(new Action(this.GUI_Deactivate));
    }

    /// <summary>
    /// Shows the selection marker one step after SetSelection and advances the money count. With
    /// countStart 500, countTarget 300 and _countTime 0.25, after 0.1 s the timer is 0.15, t is
    /// 0.6, and the label shows 300 - (300 - 500) * 0.6 = 420. Once the timer reaches zero, the
    /// exact target is set.
    /// </summary>
    private void FixedUpdate()
    {
        if (this.updateSelection)
        {
            this._selectionObject.position = this._selectionObject.position;
            this._selectionObject.gameObject.active = true;
            this.updateSelection = false;
        }
        if (this.countingMoney)
        {
            this.countTimer -= Time.deltaTime;
            float t = Mathf.Clamp(this.countTimer / this._countTime, 0f, 1f);
            this.currentMoney = (int)(this.countTarget - (this.countTarget - this.countStart) * t);
            if (this.countTimer <= 0f)
            {
                this.currentMoney = this.countTarget;
                this.countingMoney = false;
            }
            this._moneyText.text = this.currentMoney.ToString(Services.PresentationCulture);
        }
    }

    /// <summary>
    /// One live shop instance per prefab, keyed by the prefab.
    /// </summary>
    private static Dictionary<ItemShop, ItemShop> ActiveShops = new Dictionary<ItemShop, ItemShop>();
    /// <summary>
    /// Returns the cached instance for a prefab. An entry whose instance Unity reports as destroyed
    /// compares equal to null, so it is dropped and a new instance is attached at the GUI root
    /// centre, starting inactive.
    /// </summary>
    public static ItemShop GetShop(ItemShop prefab)
    {
        ItemShop itemShop;
        if (ItemShop.ActiveShops.TryGetValue(prefab, out itemShop))
        {
            if (itemShop != null)
            {
                return itemShop;
            }
            ItemShop.ActiveShops.Remove(prefab);
        }
        itemShop = Services.GuiRoot.AttachPrefab<ItemShop>(prefab, GUIRoot.Anchor.Center);
        NGUITools.SetActive(itemShop.gameObject, false);
        ItemShop.ActiveShops.Add(prefab, itemShop);
        return itemShop;
    }
}
