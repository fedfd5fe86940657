using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class StoreTests
{
    private readonly List<string> events = new List<string>();

    private IStore Store(IStore store)
    {
        store.PurchaseEvent += (item, error) => this.events.Add(item.name + " " + error);
        return store;
    }

    private static ItemId Pack()
    {
        Host.Reset();
        Services.StaticDatabase = new StaticDatabase();
        return Services.StaticDatabase.GetItem("CoinsSmall");
    }

    [Fact]
    public void AlchemyStoreSellsPacksOnlyWhenPaid()
    {
        ItemShop shop = ProfileShopTests.OpenShop();
        shop.SendMessage("GUI_SwitchToTab1");
        ProfileShopTests.Click(shop, "FireStaff");
        ProfileShopTests.Click(shop, "FireStaff");
        AlchemyStore alchemy = Object.FindObjectOfType<AlchemyStore>();
        GameObject row = ((UIGrid)Host.GetField(alchemy, "_packList")).transform.GetChild(0).gameObject;
        row.SendMessage("OnClick");
        Host.Run(0.1f);

        UILabel text = (UILabel)Host.GetField(Host.GetField(Services.MessageHandler, "_messageWindow"), "_text");
        Assert.Equal(Services.TextFetcher.Fetch("store_failed"), text.text);
        Assert.Equal(200, Services.LocalProfile.Money);

        row.SendMessage("OnClick");
        IABAndroid.TestPurchaseSucceeded("coinssmall");
        alchemy.SendMessage("GUI_Close");
        Assert.Equal(700, Services.LocalProfile.Money);
        Assert.Equal(700, LocalProfile.Load().Money);
        Assert.Equal("700", ((UILabel)Host.GetField(shop, "_moneyText")).text);
        Assert.False(alchemy.gameObject.active);
    }

    [Fact]
    public void AndroidStoreWaitsForInitRefusesASecondBuyAndReportsUnpaidAsFailed()
    {
        ItemId pack = Pack();
        IStore store = this.Store(new AndroidStore());
        store.BuyItem(pack);
        store.BuyItem(pack);
        Assert.Equal(new[] { "CoinsSmall InProgress" }, this.events);
        Host.Run(0.1f);
        Assert.Equal(new[] { "CoinsSmall InProgress", "CoinsSmall Failed" }, this.events);
        Assert.Equal(string.Empty, store.GetLatestReceipt());
    }

    [Fact]
    public void AndroidStoreReportsACancelThenFailAsCancelledOnce()
    {
        ItemId pack = Pack();
        IStore store = this.Store(new AndroidStore());
        Host.Run(0.1f);
        store.BuyItem(pack);
        IABAndroid.TestPurchaseCancelled("coinssmall");
        store.BuyItem(pack);
        Host.Run(0.1f);
        Assert.Equal(new[] { "CoinsSmall Cancelled", "CoinsSmall Failed" }, this.events);
    }

    [Fact]
    public void AndroidStorePaidPurchaseRestoreAndPrice()
    {
        ItemId pack = Pack();
        IStore store = this.Store(new AndroidStore());
        ItemId[] restored = null;
        store.GetSavedItems((items, error) => restored = items);
        Host.Run(0.1f);
        store.BuyItem(pack);
        IABAndroid.TestPurchaseSucceeded("coinssmall");
        string price;

        Assert.Empty(restored);
        Assert.Equal(new[] { "CoinsSmall NoError" }, this.events);
        Assert.Equal("test-order (coinssmall)", store.GetLatestReceipt());
        Assert.False(store.GetLocalisedItemPrice(pack, out price));
    }

    [Fact]
    public void TestStoreAnswersEveryPurchaseWithItsError()
    {
        ItemId pack = Pack();
        IStore store = this.Store(new TestStore(true, StoreError.Failed));
        ItemId[] restored = null;
        store.GetSavedItems((items, error) => restored = items);
        string price;
        store.GetLocalisedItemPrice(pack, out price);
        store.BuyItem(pack);
        Host.Run(6.4f);
        Assert.Empty(this.events);
        Host.Run(0.2f);

        Assert.Equal(new[] { "CoinsSmall Failed" }, this.events);
        Assert.Empty(restored);
        Assert.Equal("$1", price);
        Assert.Equal("ORDER NO. 66", store.GetLatestReceipt());
    }
}
