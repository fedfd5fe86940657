/*
 * Wraps the Android in-app billing plugin behind IStore, turning the plugin's static callbacks
 * into purchase results for IStore subscribers. The constructor creates the plugin's manager
 * object, subscribes every callback and starts initialisation. Until the billing-supported
 * callback arrives, BuyItem defers work through a one-shot init event. Purchase state lives in
 * shared flags: transactionInProgress blocks overlapping buys, errorWasCancelled turns the next
 * failure into a cancellation, and isRestoringItems sends success callbacks into a list that the
 * GetSavedItems callback receives when the restore finishes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AndroidStore : IStore
{
#region Events
    #region IStore
    private delegate void OnInitFunc();
    private event OnInitFunc OnInitEvent;
    /// <summary>
    /// Subscribers added through IStore go straight onto the private OnStoreEvent delegate, which
    /// the class invokes itself when a purchase ends.
    /// </summary>
    event StoreEventFunc IStore.PurchaseEvent
    {
        add { OnStoreEvent += value; }
        remove { OnStoreEvent -= value; }
    }
    #endregion
    #endregion
    #region Members

    #region Private
    private StoreEventListFunc onGetListFunc;
    private StoreEventFunc OnStoreEvent;
    private bool isInited = false;
    private bool isBillingSupported = false;
    /// <summary>
    /// Set by a cancel callback and consumed by the next purchase failure, which is then reported
    /// as Cancelled instead of Failed.
    /// </summary>
    private bool errorWasCancelled = false;
    /// <summary>
    /// True from BuyItem until a success, failure, cancel or refund callback, or ForceReset; while
    /// it is set, further BuyItem calls get InProgress.
    /// </summary>
    private bool transactionInProgress = false;
    /// <summary>
    /// Raw signed data from the last verified purchase; BuyItem clears it, so GetLatestReceipt
    /// returns empty until the new purchase is verified.
    /// </summary>
    private string lastReceipt = null;
    private GameObject dummyObject;
    /// <summary>
    /// While true, purchase-success callbacks are restored items: they are collected into
    /// restoredItems and raise no purchase event.
    /// </summary>
    private bool isRestoringItems = false;
    private List<ItemId> restoredItems;
    #endregion
    #endregion

    #region Functions

    #region Public
    public AndroidStore()
    {
        dummyObject = new GameObject("AndroidStoreObject");
        dummyObject.AddComponent<IABAndroidManager>();

        IABAndroidManager.billingSupportedEvent += OnBillingSupported;
        IABAndroidManager.purchaseSucceededEvent += OnPurchaseSucceeded;
        IABAndroidManager.purchaseSignatureVerifiedEvent += OnPurchaseSignatureVerified;
        IABAndroidManager.purchaseCancelledEvent += OnPurchaseCancelled;
        IABAndroidManager.purchaseRefundedEvent += OnPurchaseRefunded;
        IABAndroidManager.purchaseFailedEvent += OnPurchaseFailed;
        IABAndroidManager.transactionsRestoredEvent += OnRestoreTransactionsFinished;
        IABAndroidManager.transactionRestoreFailedEvent += OnRestoreTransactionsFailed;

        // Public key used to verify transaction signatures are valid licenses
        string publicKey = "YOUR_GOOGLE_PLAY_LICENSE_PUBLIC_KEY";
        IABAndroid.init(publicKey);
    }

    /// <summary>
    /// The plugin's readiness callback; it marks the store initialised and runs any purchases
    /// BuyItem queued on OnInitEvent.
    /// </summary>
    private void OnBillingSupported(bool supported)
    {
        isInited = true;
        isBillingSupported = supported;

        if(OnInitEvent != null)
        {
            OnInitEvent();
        }
    }

    private void OnPurchaseSucceeded(string itemId)
    {
        ItemId item = Services.StaticDatabase.GetItem(itemId);
        if(isRestoringItems)
        {
            // Restored purchases leave transactionInProgress as it is, since no BuyItem started
            // them.
            restoredItems.Add(item);
        }
        else
        {
            OnStoreEvent(item, StoreError.NoError);
            transactionInProgress = false;
        }
    }

    private void OnPurchaseSignatureVerified(string data1, string data2)
    {
        UnityEngine.Debug.Log("data1: " + data1);
        UnityEngine.Debug.Log("data2: " + data2);
        lastReceipt = data1;
    }

    private void OnPurchaseCancelled(string itemId)
    {
        ItemId item = Services.StaticDatabase.GetItem(itemId);
        Utility.UnusedVar(item);
        // A cancel raises no event itself; the flag makes the failure callback that follows report
        // Cancelled.
        errorWasCancelled = true;
        transactionInProgress = false;
    }

    private void OnPurchaseRefunded(string itemId)
    {
        transactionInProgress = false;
    }

    private void OnPurchaseFailed(string itemId)
    {
        ItemId item = Services.StaticDatabase.GetItem(itemId);
        StoreError error = StoreError.Failed;

        if(errorWasCancelled)
        {
            error = StoreError.Cancelled;
            errorWasCancelled = false;
        }

        // Example: a cancel callback followed by a failure callback yields one event with
        // StoreError.Cancelled, and the flag is reset for the next purchase.
        OnStoreEvent(item, error);
        transactionInProgress = false;
    }

    private void OnRestoreTransactionsFinished()
    {
        List<ItemId> items = restoredItems;
        restoredItems = null;

        isRestoringItems = false;
        
        if(onGetListFunc != null)
        {
            // Copying the callback out and clearing the field before calling it lets the callback
            // start a new GetSavedItems without its new callback being wiped.
            StoreEventListFunc onGetListFunc = this.onGetListFunc;
            this.onGetListFunc = null;
            onGetListFunc(items.ToArray(), StoreError.NoError);
        }
    }

    private void OnRestoreTransactionsFailed(string error)
    {
        UnityEngine.Debug.Log(error);
        restoredItems = null;

        isRestoringItems = false;

        if(onGetListFunc != null)
        {
            StoreEventListFunc onGetListFunc = this.onGetListFunc;
            this.onGetListFunc = null;
            // A failed restore reports a null array, so callers must check the error before using
            // the items.
            onGetListFunc(null, StoreError.Failed);
        }
    }

    /// <summary>
    /// This store cannot give localised prices: the result is false with an empty price.
    /// </summary>
    public bool GetLocalisedItemPrice(ItemId item, out string price)
    {
        price = string.Empty;
        return false;
    }

    public void GetSavedItems(StoreEventListFunc callback)
    {
        // Only one restore callback is kept; a second call before the first finishes replaces both
        // the callback and the list.
        onGetListFunc = callback;
        restoredItems = new List<ItemId>();
        isRestoringItems = true;
        IABAndroid.restoreTransactions();
    }

    public void BuyItem(ItemId item)
    {
        if(transactionInProgress)
        {
            OnStoreEvent(item, StoreError.InProgress);
            return;
        }

        lastReceipt = null;
        transactionInProgress = true;

        if(!isInited)
        {
            // Before initialisation the purchase is queued; the handler clears the flag so the
            // replayed BuyItem is not rejected as InProgress.
            OnInitEvent += () => { transactionInProgress = false; BuyItem(item); };
        }
        else if(!isBillingSupported)
        {
            OnStoreEvent(item, StoreError.NotSupported);
            transactionInProgress = false;
        }
        else
        {
            // Product ids are sent lower-cased in the data culture, so store product ids have to
            // match the item names in lower case.
            string itemName = item.name.ToLower(Services.DataCulture); // Note: ToLower
            IABAndroid.purchaseProduct(itemName);
        }
    }

    public string GetLatestReceipt()
    {
        if(string.IsNullOrEmpty(lastReceipt))
        {
            return string.Empty;
        }

        JSONObject receipt = new JSONObject(lastReceipt);
        // Takes the first entry of the receipt's orders array and returns its orderId followed by
        // its productId in parentheses.
        JSONObject order = receipt.GetField("orders")[0];
        string orderId = order.GetField("orderId").ToString();
        orderId = orderId + " (" + order.GetField("productId").ToString() + ")";
        return orderId;
    }

    public void ForceReset()
    {
        // Clears only the in-progress flag, so a later BuyItem can proceed even if the plugin
        // never reported back.
        transactionInProgress = false;
    }
    #endregion
    #endregion

}
