/*
 * These tests cover buying coins. The alchemy store opens from the item shop when the player
 * clicks an item again without buying it, and it is refused when the profile cannot save or the
 * game is online. The Android store waits for its start-up, runs one purchase at a time and
 * reports cancel apart from fail, and the test store gives fixed answers. xUnit builds a new
 * instance for each test, so the constructor resets Host and the static database every time. Store
 * hooks the purchase event and the saved-items callback into events and restored before any buy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class StoreTests
{
    /// <summary>
    /// Each entry is the item name and the error joined by a space, for example "CoinsSmall
    /// Failed".
    /// </summary>
    private readonly List<string> events = new List<string>();
    /// <summary>
    /// Set by the GetSavedItems callback; it stays null until the store answers.
    /// </summary>
    private ItemId[] restored;
    private readonly ItemId pack;

    public StoreTests()
    {
        Host.Reset();
        Services.StaticDatabase = new StaticDatabase();
        // The Android tests drive this item through the lowercase product id "coinssmall".
        this.pack = Services.StaticDatabase.GetItem("CoinsSmall");
    }

    private IStore Store(IStore store)
    {
        store.PurchaseEvent += (item, error) => this.events.Add(item.name + " " + error);
        store.GetSavedItems((items, error) => this.restored = items);
        return store;
    }

    [Fact]
    public void TooLittleMoneyOpensAlchemyStoreWhichSellsOnlyPaidPacks()
    {
        // Two clicks on FireStaff open the alchemy store with no confirm box, and the profile has
        // already been written to PlayerPrefs.
        ItemShop shop = ProfileShopTests.OpenShop();
        ProfileShopTests.Click(shop, "FireStaff");
        ProfileShopTests.Click(shop, "FireStaff");
        AlchemyStore alchemy = Object.FindObjectOfType<AlchemyStore>();
        Assert.Null(Object.FindObjectOfType<ItemConfirmBox>());
        Assert.True(PlayerPrefs.HasKey("LocalProfile"));
        Transform row = alchemy.transform.FindChild("Packs").GetChild(0);
        row.SendMessage("OnClick");
        // The first pack click gets no store answer. After 0.1 s the message window shows
        // "store_failed" and money is still 200.
        Host.Run(0.1f);

        UILabel text = (UILabel)Host.GetField(Host.GetField(Services.MessageHandler, "_messageWindow"), "_text");
        Assert.Equal(Services.TextFetcher.Fetch("store_failed"), text.text);
        Assert.Equal(200, Services.LocalProfile.Money);

        row.SendMessage("OnClick");
        // The second click succeeds and adds 500: 200 + 500 = 700. LocalProfile.Load reads 700
        // back from storage, and the shop label shows it after the alchemy store closes.
        IABAndroid.TestPurchaseSucceeded("coinssmall");
        alchemy.SendMessage("GUI_Close");
        Assert.Equal(700, LocalProfile.Load().Money);
        Assert.Equal("700", ((UILabel)Host.GetField(shop, "_moneyText")).text);
    }

    [Fact]
    public void AlchemyIsRefusedWhenTheProfileCannotSaveOrTheGameIsOnline()
    {
        ItemShop shop = ProfileShopTests.OpenShop();
        MessageGui window = (MessageGui)Host.GetField(Services.MessageHandler, "_messageWindow");
        string data = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
        File.WriteAllText(Path.Combine(data, "file"), "");
        // A data folder below a file cannot be made, so the profile cannot save.
        Environment.SetEnvironmentVariable("UNITY_DATA_PATH", Path.Combine(data, "file", "sub"));
        shop.SendMessage("GUI_AlchemyClicked");
        // The path is restored right after the click, so the message check and the steps that
        // follow use the working folder.
        Environment.SetEnvironmentVariable("UNITY_DATA_PATH", data);
        Host.Run(0.1f);
        Assert.Equal(Services.TextFetcher.Fetch("store_cantsave"), ((UILabel)Host.GetField(window, "_text")).text);
        Assert.Null(Object.FindObjectOfType<AlchemyStore>());
        window.SendMessage("GUI_OkClicked");
        Host.Run(1.1f);
        // OnServerInitialized puts the game into its online state, so the next alchemy click shows
        // "shop_noalchemy" and again opens no store.
        Services.NetworkManager.SendMessage("OnServerInitialized");
        shop.SendMessage("GUI_AlchemyClicked");
        Host.Run(0.1f);
        Assert.Equal(Services.TextFetcher.Fetch("shop_noalchemy"), ((UILabel)Host.GetField(window, "_text")).text);
        Assert.Null(Object.FindObjectOfType<AlchemyStore>());
    }

    [Fact]
    public void AndroidStoreWaitsForInitBuysOneAtATimeTellsCancelFromFail()
    {
        IStore store = this.Store(new AndroidStore());
        store.BuyItem(this.pack);
        store.BuyItem(this.pack);
        // Two buys made before start-up record just one InProgress event.
        Assert.Equal(new[] { "CoinsSmall InProgress" }, this.events);
        Host.Run(0.1f);
        store.BuyItem(this.pack);
        IABAndroid.TestPurchaseCancelled("coinssmall");
        store.BuyItem(this.pack);
        Host.Run(0.1f);

        // The events then go on to Failed, then Cancelled for the purchase that is cancelled by
        // id, then Failed again after a buy left without an answer for 0.1 s.
        Assert.Equal(new[] { "CoinsSmall InProgress", "CoinsSmall Failed", "CoinsSmall Cancelled", "CoinsSmall Failed" }, this.events);
    }

    [Fact]
    public void AndroidStorePaidPurchaseRestoreAndPrice()
    {
        IStore store = this.Store(new AndroidStore());
        Host.Run(0.1f);
        store.BuyItem(this.pack);
        IABAndroid.TestPurchaseSucceeded("coinssmall");

        // Once started, a successful buy records NoError. The restore answer holds no items, the
        // receipt reads "test-order (coinssmall)", and no localised price is given.
        Assert.Empty(this.restored);
        Assert.Equal(new[] { "CoinsSmall NoError" }, this.events);
        Assert.Equal("test-order (coinssmall)", store.GetLatestReceipt());
        Assert.False(store.GetLocalisedItemPrice(this.pack, out _));
    }

    [Fact]
    public void TestStoreAnswersEveryPurchaseWithItsError()
    {
        // The TestStore is built to fail. Its price comes back at once, while the Failed event
        // arrives only within the 6.6 s run.
        IStore store = this.Store(new TestStore(true, StoreError.Failed));
        store.GetLocalisedItemPrice(this.pack, out string price);
        store.BuyItem(this.pack);
        Host.Run(6.6f);

        Assert.Equal(new[] { "CoinsSmall Failed" }, this.events);
        Assert.Empty(this.restored);
        Assert.Equal("$1", price);
        Assert.Equal("ORDER NO. 66", store.GetLatestReceipt());
    }
}
