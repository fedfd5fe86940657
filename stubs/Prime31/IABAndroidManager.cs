// Stands in for Prime31's IABAndroidManager: the billing plugin's callback events.
using System;
using UnityEngine;

/// <summary>
/// Refunds and restore failures are never reported here, unlike the plugin, which passes them on
/// from the store.
/// </summary>
public class IABAndroidManager : MonoBehaviour
{
    public static event Action<bool> billingSupportedEvent;
    public static event Action<string> purchaseSucceededEvent;
    public static event Action<string, string> purchaseSignatureVerifiedEvent;
    public static event Action<string> purchaseCancelledEvent;
    public static event Action<string> purchaseRefundedEvent;
    public static event Action<string> purchaseFailedEvent;
    public static event Action transactionsRestoredEvent;
    public static event Action<string> transactionRestoreFailedEvent;

    // A new manager takes over the callbacks: handlers of an earlier store are dropped.
    private void Awake()
    {
        billingSupportedEvent = null;
        purchaseSucceededEvent = null;
        purchaseSignatureVerifiedEvent = null;
        purchaseCancelledEvent = null;
        purchaseRefundedEvent = null;
        purchaseFailedEvent = null;
        transactionsRestoredEvent = null;
        transactionRestoreFailedEvent = null;
    }

    internal static void OnBillingSupported(bool supported)
    {
        if (billingSupportedEvent != null)
        {
            billingSupportedEvent(supported);
        }
    }

    internal static void OnPurchase(string productId, string receipt)
    {
        if (receipt == null)
        {
            if (purchaseFailedEvent != null)
            {
                purchaseFailedEvent(productId);
            }
            return;
        }
        if (purchaseSignatureVerifiedEvent != null)
        {
            // The signature is the fixed text test-signature, not one signed by the store.
            purchaseSignatureVerifiedEvent(receipt, "test-signature");
        }
        if (purchaseSucceededEvent != null)
        {
            purchaseSucceededEvent(productId);
        }
    }

    // The plugin reports a cancel, then the failure of the same purchase.
    internal static void OnPurchaseCancelled(string productId)
    {
        if (purchaseCancelledEvent != null)
        {
            purchaseCancelledEvent(productId);
        }
        OnPurchase(productId, null);
    }

    internal static void OnTransactionsRestored()
    {
        if (transactionsRestoredEvent != null)
        {
            transactionsRestoredEvent();
        }
    }
}
