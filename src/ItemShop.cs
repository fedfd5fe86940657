using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shop window for one town shop: tabbed item lists, a live preview of equips on the wizard, buying
/// with profile money and an animated money counter. One instance per prefab is kept through
/// GetShop.
/// </summary>
public class ItemShop : MonoBehaviour
{
    public enum ItemType
    {
        Staff,
        Robe,
        Familiar,
        UseItem
    }

    public delegate void OnDeactivateFunc();

    /// <summary>
    /// Per-tab inspector settings. The order of the tabs array fixes which GUI_SwitchToTabN handler
    /// opens which tab.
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
        public void Disable()
        {
            this._tabText.color = Color.gray;
        }

        /// <summary>
        /// Whitens the tab label. In multiplayer a tab marked disable-in-multi writes its message
        /// into disableText and returns false so the caller shows the cancel overlay.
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

        public global::ItemShop.ItemType TabType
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
    [SerializeField]
    private int _buyEventId = -1;
    private TownId.ShopInfo shopData;
    private ItemId currentItem;
    private ItemId selectedItem;
    private UIDragPanelContents panelDrag;
    private AlchemyStore alchemyStore;
    private Dictionary<ItemId, GameObject> allListItems = new Dictionary<ItemId, GameObject>();
    private ConfigText itemCancelText;
    private bool countingMoney;
    private int countStart;
    private int countTarget;
    private int currentMoney;
    private float countTimer;
    private int currentTab;
    private bool hasChanged;
    private bool shouldUpdate;
    private bool updateSelection;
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
    /// Reparents the selection marker under the chosen row and keeps it inactive until the next
    /// FixedUpdate, which turns it back on after the parent change has settled.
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
    /// Applies a clicked item to the preview and, when the profile owns it, to the profile's active
    /// equip or use item. For items not owned, shouldUpdate is set so UpdateProfile restores the
    /// real equips when the tab changes.
    /// </summary>
    private void ActivateProfilePreview(ItemId item)
    {
        // The null item is the tab's unequip entry: it clears the slot of the current tab's type
        // in both profile and preview.
        if (item is ItemIdNull)
        {
            EquipableItem.ItemType itemType = global::ItemShop.ItemTypeToItemType(this._tabs[this.currentTab].TabType);
            Services.LocalProfile.ReplaceEquip(itemType, null);
            this._preview.RemoveItem(itemType);
            this.hasChanged = true;
            this.shouldUpdate = false;
            GameObject gameObject;
            if (this._selectionObject != null && this.allListItems.TryGetValue(item, out gameObject))
            {
                this.SetSelection(gameObject);
            }
            return;
        }
        if (item is ItemIdEquip)
        {
            ItemIdEquip itemIdEquip = (ItemIdEquip)item;
            // The preview shows the item even when it is locked, so players can try it on before
            // buying.
            if (!this._preview.HasEquip(itemIdEquip.ItemPrefab))
            {
                this._preview.ReplaceItem(itemIdEquip.ItemPrefab.Type, itemIdEquip.ItemPrefab);
            }
            if (!((IPeerProfile)Services.LocalProfile).IsEquipActive(itemIdEquip.ItemPrefab.Type, itemIdEquip))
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
            // The selection marker only follows owned items. A locked item being tried on leaves
            // the marker where it was.
            if (Services.LocalProfile.IsUnlocked(item) && this._selectionObject != null)
            {
                GameObject gameObject2;
                if (this.allListItems.TryGetValue(item, out gameObject2))
                {
                    this.SetSelection(gameObject2);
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
    /// Shows an item's name and text and selects it. Clicking a buyable item a second time, with
    /// the same item still current, opens the buy confirmation instead of previewing it again.
    /// </summary>
    private void ActivateItem(ItemId item, bool withScroll = false)
    {
        this._shopItemDescription.String = item.ItemDesc;
        if (this._shopItemTitle != null)
        {
            this._shopItemTitle.String = item.ItemName;
        }
        ItemId itemId = this.currentItem;
        this.currentItem = item;
        this.selectedItem = item;
        // Buyable means not yet owned, or consumable, and allowed to add to its count. The unequip
        // entry is never buyable. currentItem stays set only for buyable items, and GUI_BuyClicked
        // relies on that.
        if ((!Services.LocalProfile.IsUnlocked(item) || item.IsConsumable) && item.CanAddToConsumeCount && !(item is ItemIdNull))
        {
            NGUITools.SetActive(this._moneyBuyRoot, true);
            if (itemId == item)
            {
                this.GUI_BuyClicked();
                return;
            }
        }
        else
        {
            this.currentItem = null;
            NGUITools.SetActive(this._moneyBuyRoot, false);
        }
        this.ActivateProfilePreview(item);
        GameObject gameObject;
        if (this.allListItems.TryGetValue(item, out gameObject))
        {
            UICheckbox componentInChildren = gameObject.GetComponentInChildren<UICheckbox>();
            if (componentInChildren != null)
            {
                componentInChildren.isChecked = true;
            }
            if (withScroll)
            {
                float y = this._shopListTable.transform.localScale.y;
                Vector3 localPosition = gameObject.transform.localPosition;
                localPosition.x = (localPosition.z = 0f);
                // Scrolls the list so the row sits at the top. The y offset is scaled by the
                // table's y scale squared, so with scale 0.5 a row at y -200 gives an offset of
                // 50.
                localPosition.y = -gameObject.transform.localPosition.y * (y * y);
                this.panelDrag.SetRelativePosition(localPosition);
            }
        }
    }

    /// <summary>
    /// Puts the preview back to the profile's saved equips after a locked item was tried on. In
    /// network play the local wizard index is passed along.
    /// </summary>
    private void UpdateProfile()
    {
        if (this.shouldUpdate)
        {
            int num = -1;
            if (Services.NetworkManager.NetworkInUse)
            {
                num = Services.LocalWizardIndex;
            }
            this._preview.ApplyEquips(((IPeerProfile)Services.LocalProfile).GetActiveEquips(), num, false);
            this.shouldUpdate = false;
        }
    }

    /// <summary>
    /// Rebuilds the list for a tab and preselects the first active equip found in it. If none is
    /// found it selects the unequip entry, and failing that it hides the marker.
    /// </summary>
    private void SwitchToTab(int tab)
    {
        // Must run before the list is rebuilt so the preview of a locked item from the old tab
        // does not carry over.
        this.UpdateProfile();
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
        ItemId[] listForTab = global::ItemShop.GetListForTab(this.shopData, this._tabs[tab]);
        if (listForTab != null)
        {
            this.SetupShopList(listForTab);
        }
        foreach (ItemIdEquip current in ((IPeerProfile)Services.LocalProfile).GetActiveEquips())
        {
            // listForTab is never null because GetListForTab always returns an array, so this loop
            // needs no null check.
            foreach (ItemId itemId in listForTab)
            {
                if (itemId == current)
                {
                    this.ActivateItem(itemId, false);
                    return;
                }
            }
        }
        foreach (ItemId itemId2 in listForTab)
        {
            if (itemId2 is ItemIdNull)
            {
                this.ActivateItem(itemId2, false);
                return;
            }
        }
        NGUITools.SetActive(this._selectionObject.gameObject, false);
    }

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
    /// Maps the shop tab type to the equip slot type. Any unknown value falls back to Staff.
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
    /// Adds owned, non-consumable items of the given slot to result and returns it, creating the
    /// list when result is null. Use items count only for the Item slot.
    /// </summary>
    private static List<ItemId> GetFilteredItemList(EquipableItem.ItemType type, List<ItemId> result = null)
    {
        if (result == null)
        {
            result = new List<ItemId>();
        }
        foreach (ItemId current in Services.LocalProfile.GetAllUnlockedItems())
        {
            if (!current.IsConsumable)
            {
                if (current is ItemIdEquip)
                {
                    ItemIdEquip itemIdEquip = (ItemIdEquip)current;
                    if (itemIdEquip.ItemPrefab.Type == type)
                    {
                        result.Add(current);
                    }
                }
                else
                {
                    if (type == EquipableItem.ItemType.Item && current is ItemIdUse)
                    {
                        result.Add(current);
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Builds the tab order: the unequip entry first, then owned permanent items, then the shop's
    /// stock, then owned consumables. Items already present are skipped, so each item appears once
    /// and keeps its first position.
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
        list = global::ItemShop.GetFilteredItemList(type, list);
        ItemId[] array = null;
        if (tabType == ItemType.Familiar)
        {
            array = info.GetMagics();
        }
        else
        {
            if (tabType == ItemType.Robe)
            {
                array = info.GetRobes();
            }
            else
            {
                if (tabType == ItemType.Staff)
                {
                    array = info.GetStaves();
                }
                else
                {
                    if (tabType == ItemType.UseItem)
                    {
                        array = info.GetUseItems();
                    }
                }
            }
        }
        if (array != null)
        {
            foreach (ItemId item in array)
            {
                if (!list.Contains(item))
                {
                    list.Add(item);
                }
            }
        }
        foreach (ItemId current in Services.LocalProfile.GetAllUnlockedItems())
        {
            if (!list.Contains(current) && current.IsConsumable)
            {
                if (current is ItemIdEquip)
                {
                    ItemIdEquip itemIdEquip = (ItemIdEquip)current;
                    if (itemIdEquip.ItemPrefab.Type == type)
                    {
                        list.Add(current);
                    }
                }
                else
                {
                    if (type == EquipableItem.ItemType.Item && current is ItemIdUse)
                    {
                        list.Add(current);
                    }
                }
            }
        }
        return list.ToArray();
    }

    /// <summary>
    /// Not enough money sends the player to the alchemy store instead of the confirmation box.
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

    private void GUI_Deactivate()
    {
        this.Deactivate();
        if (this.OnDeactivate != null)
        {
            this.OnDeactivate();
        }
    }

    /// <summary>
    /// After a purchase in the alchemy store, the money label is reset without the count animation,
    /// and the list is rebuilt so affordability colours match the new balance.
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

    /// <summary>
    /// The alchemy store is only offered offline, and only after the profile saves successfully.
    /// </summary>
    private void GUI_AlchemyClicked()
    {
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
    /// Recreates a row per item. Child ConfigText components are found by the names "Name", "Cost"
    /// and "Count". Rows expect a Cost label and a ConfigSprite, because those are used without a
    /// null check.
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
            foreach (ItemId item2 in items)
            {
                GameObject gameObject = Utility.GUIGetNextListItemObject(this._shopListTable.transform, this._shopItemPrototype);
                ConfigText configText = null;
                ConfigText configText2 = null;
                ConfigText configText3 = null;
                ConfigSprite componentInChildren = gameObject.GetComponentInChildren<ConfigSprite>();
                foreach (ConfigText configText4 in gameObject.GetComponentsInChildren<ConfigText>())
                {
                    if (configText4.name == "Name")
                    {
                        configText = configText4;
                    }
                    else
                    {
                        if (configText4.name == "Cost")
                        {
                            configText2 = configText4;
                        }
                        else
                        {
                            if (configText4.name == "Count")
                            {
                                configText3 = configText4;
                            }
                        }
                    }
                }
                if (configText != null)
                {
                    configText.String = item2.ItemName;
                }
                if (configText2 != null)
                {
                    configText2.RealString = item2.Cost.ToString(Services.PresentationCulture);
                }
                componentInChildren.Sprite = item2.Image;
                if (configText3 != null)
                {
                    if (item2.IsConsumable)
                    {
                        configText3.RealString = item2.ConsumeCount.ToString(Services.PresentationCulture);
                    }
                    else
                    {
                        NGUITools.SetActive(configText3.gameObject, false);
                    }
                }
                UICheckbox componentInChildren2 = gameObject.GetComponentInChildren<UICheckbox>();
                if (componentInChildren2 != null)
                {
                    componentInChildren2.isChecked = false;
                }
                UIEventListener listener = UIEventListener.Add(gameObject.gameObject);
                // A copy for the click closure, so each row captures its own item.
                ItemId tItem = item2;
                listener.onClick = delegate(GameObject obj)
                {
                    this.ActivateItem(tItem, false);
                };
                if (item2.Cost <= Services.LocalProfile.Money)
                {
                    if (configText != null)
                    {
                        configText.Color = Color.white;
                    }
                    configText2.Color = Color.green;
                }
                else
                {
                    if (configText != null)
                    {
                        configText.Color = Color.gray;
                    }
                    configText2.Color = Color.red;
                }
                // Rows that cannot be bought have their price hidden: owned permanent items,
                // consumables at their count limit, and the unequip entry.
                if ((Services.LocalProfile.IsUnlocked(item2) && !item2.IsConsumable) || (item2.IsConsumable && !item2.CanAddToConsumeCount) || item2 is ItemIdNull)
                {
                    if (configText != null)
                    {
                        configText.Color = Color.white;
                    }
                    NGUITools.SetActive(configText2.gameObject, false);
                }
                this.allListItems.Add(item2, gameObject);
            }
        }
        this.panelDrag.ResetPosition();
        this._shopListTable.Reposition();
        // A new list means nothing is pending purchase, so a first click on a row only previews
        // it.
        this.currentItem = null;
    }

    /// <summary>
    /// Confirm-box callback. The cost is checked again because money may have changed while the box
    /// was open. The counter then animates from the shown amount to the new balance over
    /// _countTime.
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
        // SwitchToTab clears currentItem by rebuilding the list, so the item is saved first. It is
        // then reselected with currentItem null so this does not count as a second click that
        // would buy it again.
        ItemId itemId = this.currentItem;
        this.SwitchToTab(this.currentTab);
        this.currentItem = null;
        this.ActivateItem(itemId, true);
    }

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
    /// Opens the shop. When forItem is in any tab's list, that tab opens with the item selected and
    /// scrolled into view. Otherwise tab 0 opens.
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
                ItemId[] listForTab = global::ItemShop.GetListForTab(shopInfo, this._tabs[i]);
                if (listForTab != null && global::ItemShop.FindInList(listForTab, forItem))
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
        // The profile is only sent to the cloud if something was bought in this session.
        if (this.didBuy)
        {
            global::ItemShop.TrySendCloudProfile();
        }
    }

    /// <summary>
    /// Sends only the items part of the profile. The send is skipped when logged out or while an
    /// earlier request is still pending, so a skipped send is not retried here.
    /// </summary>
    public static void TrySendCloudProfile()
    {
        if (Services.PlayerAccount.LoggedIn && !Clouder.Instance.HasPendingRequests)
        {
            Clouder.Instance.SendDataAsync(Services.PlayerAccount, Services.LocalProfile.Base64Encode(ProfileSerializeMode.ItemsOnly), new Clouder.RequestCallbackFunc(global::ItemShop.OnGetSendResult));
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

    private void FixedUpdate()
    {
        if (this.updateSelection)
        {
            // Assigning the position to itself after reparenting forces the transform to refresh
            // before the marker is shown.
            this._selectionObject.position = this._selectionObject.position;
            this._selectionObject.gameObject.active = true;
            this.updateSelection = false;
        }
        if (this.countingMoney)
        {
            this.countTimer -= Time.deltaTime;
            // t goes from 1 to 0, so the shown money moves linearly from countStart to
            // countTarget. Example: going from 500 to 300 with half the time left shows 400.
            float t = Mathf.Clamp(this.countTimer / this._countTime, 0f, 1f);
            this.currentMoney = (int)((float)this.countTarget - (float)(this.countTarget - this.countStart) * t);
            if (this.countTimer <= 0f)
            {
                this.currentMoney = this.countTarget;
                this.countingMoney = false;
            }
            this._moneyText.text = this.currentMoney.ToString(Services.PresentationCulture);
        }
    }

    /// <summary>
    /// Keyed by prefab. An entry whose instance was destroyed compares equal to null under Unity
    /// rules and is replaced.
    /// </summary>
    private static Dictionary<global::ItemShop, global::ItemShop> ActiveShops = new Dictionary<global::ItemShop, global::ItemShop>();
    public static global::ItemShop GetShop(global::ItemShop prefab)
    {
        global::ItemShop itemShop;
        if (global::ItemShop.ActiveShops.TryGetValue(prefab, out itemShop))
        {
            if (itemShop != null)
            {
                return itemShop;
            }
            global::ItemShop.ActiveShops.Remove(prefab);
        }
        itemShop = Services.GuiRoot.AttachPrefab<global::ItemShop>(prefab, GUIRoot.Anchor.Center);
        NGUITools.SetActive(itemShop.gameObject, false);
        global::ItemShop.ActiveShops.Add(prefab, itemShop);
        return itemShop;
    }
}
