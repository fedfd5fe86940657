/*
 * Simulates a store for testing. A helper component raises an init event three seconds after it is
 * created, and a purchase completion three and a half seconds after each DoPurchase call.
 * TestStore keeps the same in-progress and deferred-init rules as the Android store. Every
 * purchase reports the error chosen at construction, and saved items, prices and receipts are
 * fixed values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TestStore : IStore
{
#region Events
    #region IStore
    private delegate void OnInitFunc();
    private event OnInitFunc OnInitEvent;
    event StoreEventFunc IStore.PurchaseEvent
    {
        add { OnStoreEvent += value; }
        remove { OnStoreEvent -= value; }
    }
    #endregion
    #endregion

    #region Members

    #region Private
    private bool isInited = false;
    private bool isBillingSupported = false;
    private StoreError wantedError;

    private StoreEventFunc OnStoreEvent;

    private TestStoreComponent dummyObject;

    private bool transactionInProgress = false;

    #endregion
    #endregion

    #region Functions

    #region Public
    /// <summary>
    /// shouldSupport decides whether purchases reach the component or fail with NotSupported;
    /// wantedError is the result that every completed purchase reports.
    /// </summary>
    public TestStore(bool shouldSupport = true, StoreError wantedError = StoreError.NoError)
    {
        GameObject go = new GameObject("TestStore");
        dummyObject = go.AddComponent<TestStoreComponent>();

        // Subscribing after AddComponent still catches the init event, because the coroutine
        // started in Awake waits three seconds before raising it.
        dummyObject.OnInitEvent += () => OnInited(shouldSupport);
        dummyObject.OnPurchaseEvent += OnPurchaseSucceed;

        this.wantedError = wantedError;
        // Keeping the component across scene loads lets pending init and purchase coroutines
        // finish after a scene change.
        GameObject.DontDestroyOnLoad(dummyObject.gameObject);
    }
    #endregion

    #region Private
    private void OnInited(bool supported)
    {
        isInited = true;
        isBillingSupported = supported;

        if(OnInitEvent != null)
        {
            OnInitEvent();
        }
    }

    private void OnPurchaseSucceed(string itemId)
    {
        Debug.Log("bought: " + itemId);

        ItemId item = Services.StaticDatabase.GetItem(itemId);

        // Every simulated purchase reports wantedError, so a test store built with Failed never
        // succeeds.
        OnStoreEvent(item, wantedError);
        transactionInProgress = false;
    }
    #endregion
    #endregion

    #region Protected

    public bool GetLocalisedItemPrice(ItemId item, out string price)
    {
        // Example: an item with Cost 5 gives "$5"; the price is always reported as available.
        price = "$" + item.Cost;
        return true;
    }

    public void GetSavedItems(StoreEventListFunc getItemsCallback)
    {
        ItemId[] itemIds = new ItemId[0];
        // Completes synchronously with no saved items.
        getItemsCallback(itemIds, StoreError.NoError);
    }

    public void BuyItem(ItemId item)
    {
        if(transactionInProgress)
        {
            OnStoreEvent(item, StoreError.InProgress);
            return;
        }

        transactionInProgress = true;

        if(!isInited)
        {
            // Same deferral as the Android store: the queued handler clears the flag so the
            // replayed call is not rejected.
            OnInitEvent += () => { transactionInProgress = false; BuyItem(item); };
        }
        else if(!isBillingSupported)
        {
            OnStoreEvent(item, StoreError.NotSupported);
            transactionInProgress = false;
        }
        else
        {
            string itemName = item.name;
            dummyObject.DoPurchase(itemName);
        }
    }
    #endregion

    public string GetLatestReceipt()
    {
        return "ORDER NO. 66";
    }
}


public class TestStoreComponent : MonoBehaviour
{
#region Events
    public delegate void OnInitFunc();
    public delegate void OnPurchaseFunc(string itemId);

    public event OnInitFunc OnInitEvent;
    public event OnPurchaseFunc OnPurchaseEvent;
    #endregion

    #region Functions

    #region Unity
    private void Awake()
    {
        StartCoroutine(WaitForInit());
    }
    #endregion

    #region Public
    public void DoPurchase(string itemId)
    {
        StartCoroutine(WaitForPurchase(itemId));
    }
    #endregion
    #region Private
    private System.Collections.IEnumerator WaitForInit()
    {
        yield return new WaitForSeconds(3.0f);
        OnInitEvent();
    }

    private System.Collections.IEnumerator WaitForPurchase(string itemId)
    {
        yield return new WaitForSeconds(3.5f);
        OnPurchaseEvent(itemId);
    }
    #endregion
    #endregion
}
