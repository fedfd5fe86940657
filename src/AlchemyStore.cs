/*
 * Sells money packs through the store window. GetStore builds the window hidden, and Awake hooks
 * OnPurchase to Services.Store.PurchaseEvent for the window's whole life, shown or not. Activate
 * pushes GUI_Close as the back action and fills the pack list. Each row's click calls BuyItem, and
 * the result comes back later through OnPurchase, which sets the changed flag that GUI_Close hands
 * to onDone.
 */
using System;
using UnityEngine;

/// <summary>
/// Sells money packs for real money through Services.Store. A pack reported bought, even after
/// closing, adds its money to the profile, which is saved at once. Closing tells OnDone whether
/// the money changed.
/// </summary>
public class AlchemyStore : MonoBehaviour
{
    public delegate void OnDoneFunc(bool changed);

    private const string FailedText = "store_failed";

    [SerializeField]
    private ItemIdMoney[] _packs;
    [SerializeField]
    private UIGrid _packList;
    [SerializeField]
    private GameObject _packPrototype;
    [SerializeField]
    private UILabel _moneyText;

    private AlchemyStore.OnDoneFunc onDone;
    private bool changed;

    /// <summary>
    /// A new store from the prefab under the GUI root, hidden until activated.
    /// </summary>
    public static AlchemyStore GetStore(AlchemyStore prefab)
    {
        AlchemyStore store = Services.GuiRoot.AttachPrefab<AlchemyStore>(prefab, GUIRoot.Anchor.Center);
        NGUITools.SetActive(store.gameObject, false);
        return store;
    }

    /// <summary>
    /// Lists each pack with its name, money and price (left empty when the store has none).
    /// </summary>
    public void Activate(AlchemyStore.OnDoneFunc onDone)
    {
        this.onDone = onDone;
        // Reset on each opening, so onDone reports only purchases made since this Activate.
        this.changed = false;
        NGUITools.SetActive(base.gameObject, true);
        Services.PushBackAction(new Action(this.GUI_Close));
        this.UpdateMoney();
        Utility.GUIResetList(this._packList.transform);
        foreach (ItemIdMoney pack in this._packs)
        {
            GameObject row = Utility.GUIGetNextListItemObject(this._packList.transform, this._packPrototype);
            string price;
            Services.Store.GetLocalisedItemPrice(pack, out price);
            // Row children are matched by object name. Name gets a text id that ConfigText
            // fetches, while Money and Cost get ready-made strings.
            foreach (ConfigText text in row.GetComponentsInChildren<ConfigText>())
            {
                if (text.name == "Name")
                {
                    text.String = pack.ItemName;
                }
                else if (text.name == "Money")
                {
                    text.RealString = pack.Money.ToString(Services.PresentationCulture);
                }
                else if (text.name == "Cost")
                {
                    text.RealString = price;
                }
            }
            // Copied into a per-row local so that each click delegate buys its own row's pack.
            ItemIdMoney tPack = pack;
            UIEventListener.Add(row).onClick = delegate(GameObject obj)
            {
                Services.Store.BuyItem(tPack);
            };
        }
        this._packList.Reposition();
    }

    private void OnPurchase(ItemId item, StoreError error)
    {
        ItemIdMoney pack = item as ItemIdMoney;
        // A bought item that is not an ItemIdMoney leaves pack null and is ignored. Error values
        // other than Failed and NotSupported show nothing.
        if (error == StoreError.NoError && pack != null)
        {
            // For example, a profile holding 100 that buys a 500 pack goes to 600 and is saved
            // before the label is refreshed.
            Services.LocalProfile.Money += pack.Money;
            Services.LocalProfile.Save();
            this.changed = true;
            this.UpdateMoney();
        }
        else if (error == StoreError.Failed || error == StoreError.NotSupported)
        {
            Services.MessageHandler.ShowMessage(Services.TextFetcher.Fetch(FailedText), null);
        }
    }

    private void UpdateMoney()
    {
        this._moneyText.text = Services.LocalProfile.Money.ToString(Services.PresentationCulture);
    }

    private void GUI_Close()
    {
        // Pops the back action that Activate pushed before hiding the window and calling back.
        Services.PopBackAction(new Action(this.GUI_Close));
        NGUITools.SetActive(base.gameObject, false);
        if (this.onDone != null)
        {
            this.onDone(this.changed);
        }
    }

    private void Awake()
    {
        Services.Store.PurchaseEvent += this.OnPurchase;
    }

    private void OnDestroy()
    {
        Services.Store.PurchaseEvent -= this.OnPurchase;
        // Also popped here, so a window destroyed while open does not leave its close action on
        // the back stack.
        Services.PopBackAction(new Action(this.GUI_Close));
    }
}
