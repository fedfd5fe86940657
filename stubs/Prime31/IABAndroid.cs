// Stands in for Prime31's IABAndroid billing calls. Nothing is ever paid: every purchase fails,
// unless a test itself calls TestPurchaseSucceeded.
using System;

public class IABAndroid
{
    private static string pendingProduct;
    private static Action pendingAnswer;

    public static void init(string publicKey)
    {
        Later.Run(() => IABAndroidManager.OnBillingSupported(true));
    }

    // Nothing was bought before, so nothing is restored.
    public static void restoreTransactions()
    {
        Later.Run(IABAndroidManager.OnTransactionsRestored);
    }

    public static void purchaseProduct(string productId)
    {
        pendingProduct = productId;
        pendingAnswer = () => IABAndroidManager.OnPurchase(productId, null);
        Later.Run(pendingAnswer);
    }

    // For tests only: the purchase of productId is paid (replacing its pending failure).
    public static void TestPurchaseSucceeded(string productId)
    {
        DropPending(productId);
        IABAndroidManager.OnPurchase(productId, "{\"orders\":[{\"orderId\":\"test-order\",\"productId\":\"" + productId + "\"}]}");
    }

    // For tests only: the user cancels the purchase of productId.
    public static void TestPurchaseCancelled(string productId)
    {
        DropPending(productId);
        IABAndroidManager.OnPurchaseCancelled(productId);
    }

    private static void DropPending(string productId)
    {
        if (pendingProduct == productId)
        {
            Later.Cancel(pendingAnswer);
        }
        pendingProduct = null;
    }
}
