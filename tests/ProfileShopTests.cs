/*
 * Holds the shared builders and the shop and profile tests. Add creates a component with reflected
 * fields. World builds an inactive Setup root with the message window, ServicesSetup and
 * LevelManager, then activates it and steps once. ShopPrefab builds a shop prefab with four tabs,
 * list rows, an alchemy store, a confirm box and a preview, and OpenShop opens it from the main
 * menu. Tests find rows through their "Name" labels, click them with OnClick messages, and check
 * the profile, labels, sound, console log and cloud file.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class ProfileShopTests
{
    /// <summary>
    /// Fields come as name/value pairs, each value set through Host.SetField on the component.
    /// </summary>
    private static T Set<T>(T c, params object[] fields)
    {
        for (int i = 0; i < fields.Length; i += 2)
        {
            Host.SetField(c, (string)fields[i], fields[i + 1]);
        }
        return c;
    }

    // A top-level object waits inactive for its fields.
    internal static T Add<T>(string name, Transform parent, params object[] fields) where T : Component
    {
        GameObject go = new GameObject(name);
        // A child starts active but still waits while its root is inactive, so the root's
        // SetActive(true) wakes the whole tree together.
        go.SetActive(parent != null);
        go.transform.parent = parent;
        return Set(go.AddComponent<T>(), fields);
    }

    private static ConfigText Text(string name, Transform parent) => Add<UILabel>(name, parent).gameObject.AddComponent<ConfigText>();

    private static Transform Row(string name, Transform list, params string[] texts)
    {
        Transform row = new GameObject(name).transform;
        row.parent = list;
        Array.ForEach(texts, t => Text(t, row));
        return row;
    }

    /// <summary>
    /// The cast to T throws when the named item is of another type.
    /// </summary>
    internal static T Item<T>(string name) where T : ItemId => (T)Services.StaticDatabase.GetItem(name);

    // The first scene: ServicesSetup with GUI root, texts and message window; and a level.
    internal static void World()
    {
        Host.Reset();
        PlayerPrefs.DeleteAll();
        Transform t = new GameObject("Setup").transform;
        // Setup stays inactive while its fields are wired, so no component starts half set up.
        t.gameObject.SetActive(false);
        MessageGui message = Add<MessageGui>("Message", t, "_text", Add<UILabel>("M", t));
        Animation anim = message.gameObject.AddComponent<Animation>();
        // The clip is registered as "Pop" and also set as the default clip.
        anim.clip = anim.AddClip(new AnimationClip(), "Pop").clip;
        Add<ServicesSetup>("S", t,
            "_textFetcher", Add<TextFetcher>("T", t, "_languages", new[] { Resources.Load<TextAsset>("Languages/English") }),
            "_guiRoot", Add<GUIRoot>("G", t), "_messageHandler", Add<MessageHandler>("H", t, "_messageWindow", message));
        Add<LevelManager>("L", t, "_levelData", Add<LevelData>("D", t));
        t.gameObject.SetActive(true);
        Host.Step();
    }

    // The shop prefab: tabs Staff, Robe, Familiar, UseItem; the window is its root.
    internal static ItemShop ShopPrefab()
    {
        Transform t = Host.CreatePrefab("Shop").transform;
        UIGrid list = Add<UIGrid>("List", t);
        list.gameObject.AddComponent<UIDragPanelContents>();
        // Rows are cloned from the prototype as it was last used, so the prefab brings enough.
        Transform[] rows = Enumerable.Range(0, 3).Select(i => Row("Row", list.transform, "Name", "Cost", "Count")).ToArray();
        Array.ForEach(rows, r => Add<UISprite>("Image", r).gameObject.AddComponent<ConfigSprite>());
        string[] unequip = { "NoStaff", "NoRobe", "NoFamiliar", "NoItem" };
        // Tab i lists ItemType i, and its unequip row shows the matching No* placeholder item.
        ItemShop.TabData[] tabs = Enumerable.Range(0, 4).Select(i => Set(new ItemShop.TabData(), "_tabText", Add<UILabel>("Tab", t),
            "_itemType", (ItemShop.ItemType)i, "_unequipItem", Item<ItemIdNull>(unequip[i]))).ToArray();
        SoundClip sound = Set(ScriptableObject.CreateInstance<SoundClip>(), "_clip", new AudioClip());
        // This name makes the played source "Sound Buy", which the buy test looks for.
        sound.name = "Buy";
        GameObject alchemy = Host.CreatePrefab("Alchemy");
        UIGrid packs = Add<UIGrid>("Packs", alchemy.transform);
        Set(alchemy.AddComponent<AlchemyStore>(), "_packs", new[] { Item<ItemIdMoney>("CoinsSmall") }, "_packList", packs,
            "_packPrototype", Row("Pack", packs.transform, "Name", "Money", "Cost").gameObject, "_moneyText", Add<UILabel>("Money", alchemy.transform));
        // _buyEventId 7 is the id the buy test expects on LevelData's raw event.
        return Set(t.gameObject.AddComponent<ItemShop>(), "_shopViewWindow", t.gameObject.AddComponent<AnimationActivator>(),
            "_shopListTable", list, "_shopItemPrototype", rows[0].gameObject, "_shopItemDescription", Text("Desc", t),
            "_shopItemTitle", Text("Title", t), "_moneyText", Add<UILabel>("Money", t), "_confirmBox", Add<ItemConfirmBox>("Confirm", t,
            "_itemName", Text("Name", t), "_itemImage", Add<UISprite>("Image", t).gameObject.AddComponent<ConfigSprite>(), "_costText", Add<UILabel>("Cost", t)),
            "_moneyBuyRoot", new GameObject("Buy"), "_preview", Add<WizardPreview>("Preview", t, "_slots", tabs.Select(_ => Add<UISprite>("Slot", t)).ToArray()),
            "_alchemyPrefab", alchemy.GetComponent<AlchemyStore>(), "_selectionObject", new GameObject("Selection").transform,
            "_itemCancelObject", Row("Cancel", t, "Text").gameObject, "_tabs", tabs, "_buySound", sound, "_buyEventId", 7);
    }

    internal static ItemShop OpenShop()
    {
        World();
        MainMenuGui menu = Add<MainMenuGui>("Menu", null, "_itemShopPrefab", ShopPrefab());
        menu.gameObject.SetActive(true);
        // The store click instantiates the shop from the prefab, and the find returns that
        // instance.
        menu.SendMessage("GUI_StoreClicked");
        return Object.FindObjectOfType<ItemShop>();
    }

    private static string Name(string item) => Services.TextFetcher.Fetch(Item<ItemId>(item).ItemName);

    // The name labels of the shown rows, in list order.
    private static UILabel[] Rows(ItemShop shop) => ((UIGrid)Host.GetField(shop, "_shopListTable")).GetComponentsInChildren<UILabel>().Where(l => l.name == "Name").ToArray();

    private static void AssertRows(ItemShop shop, params string[] items) => Assert.Equal(items.Select(Name), Rows(shop).Select(l => l.text));

    /// <summary>
    /// OnClick goes to the label's parent, the row, after matching the label text to the item's
    /// displayed name.
    /// </summary>
    internal static void Click(ItemShop shop, string item) => Rows(shop).First(l => l.text == Name(item)).transform.parent.SendMessage("OnClick");

    /// <summary>
    /// The first click tries the item on, the second opens the confirm box, and GUI_Yes buys.
    /// </summary>
    private static void Buy(ItemShop shop, string item)
    {
        Click(shop, item);
        Click(shop, item);
        Object.FindObjectOfType<ItemConfirmBox>().SendMessage("GUI_Yes");
    }

    [Fact]
    public void MainMenuOpensShopAndTabsListUnequipOwnedThenStockOnce()
    {
        ItemShop shop = OpenShop();
        // Starting money is 200.
        AssertRows(shop, "NoStaff", "Staff", "FireStaff");
        Assert.Equal("200", ((UILabel)Host.GetField(shop, "_moneyText")).text);
        Services.LocalProfile.UnlockItem(Item<ItemId>("FireStaff"));
        shop.SendMessage("GUI_SwitchToTab2");
        AssertRows(shop, "NoRobe", "Robe");
        shop.SendMessage("GUI_SwitchToTab3");
        AssertRows(shop, "NoFamiliar", "Familiar", "MagicSteam");
        shop.SendMessage("GUI_SwitchToTab4");
        AssertRows(shop, "NoItem", "Potion");
        shop.SendMessage("GUI_SwitchToTab1");
        // Once FireStaff is owned, it moves ahead of the stock Staff. Each item still appears only
        // once, after the unequip row.
        AssertRows(shop, "NoStaff", "FireStaff", "Staff");
    }

    [Fact]
    public void TryOnPreviewsEquipsOwnedAndUnequipClears()
    {
        ItemShop shop = OpenShop();
        WizardPreview preview = (WizardPreview)Host.GetField(shop, "_preview");
        LocalProfile profile = Services.LocalProfile;
        ItemIdEquip staff = Item<ItemIdEquip>("Staff");
        profile.UnlockItem(staff);
        shop.SendMessage("GUI_SwitchToTab1");

        // An item that isn't owned is only previewed and leaves the active equips empty, while an
        // owned one is equipped. The unequip row clears both the equip and the preview.
        Click(shop, "FireStaff");
        Assert.True(preview.HasEquip(Item<ItemIdEquip>("FireStaff").ItemPrefab));
        Assert.Empty(profile.GetActiveEquips());
        Click(shop, "Staff");
        Assert.True(profile.IsEquipActive(EquipableItem.ItemType.Staff, staff));
        Click(shop, "NoStaff");
        Assert.Empty(profile.GetActiveEquips());
        Assert.False(preview.HasEquip(staff.ItemPrefab));
    }

    [Fact]
    public void BuyPaysUnlocksCountsDownAndReports()
    {
        ItemShop shop = OpenShop();
        int eventId = 0;
        Services.LevelManager.LevelData.OnRawEvent += (id, args) => eventId = id;
        shop.SendMessage("GUI_SwitchToTab2");
        StringWriter log = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(log);
        Buy(shop, "Robe");
        Console.SetOut(console);

        // The robe costs 150: money falls from 200 to 50.
        Assert.Equal(50, Services.LocalProfile.Money);
        Assert.True(Services.LocalProfile.IsUnlocked(Item<ItemId>("Robe")));
        Assert.Equal(7, eventId);
        Assert.Contains("buy_item item_name=Robe", log.ToString());
        Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.isPlaying && s.name == "Sound Buy");
        UILabel money = (UILabel)Host.GetField(shop, "_moneyText");
        // The money label counts down over time rather than jumping. It still reads 200 at once,
        // lies strictly between the two at 0.1 s, and reads 50 by 0.4 s.
        Assert.Equal("200", money.text);
        Host.Run(0.1f);
        Assert.InRange(int.Parse(money.text), 51, 199);
        Host.Run(0.3f);
        Assert.Equal("50", money.text);
    }

    [Fact]
    public void ConsumablesStopBeingBuyableAtTheirLimit()
    {
        ItemShop shop = OpenShop();
        // The profile already holds two potions before this buy.
        Services.LocalProfile.AddConsumable(Item<ItemId>("Potion"), 2);
        shop.SendMessage("GUI_SwitchToTab4");
        Buy(shop, "Potion");
        Click(shop, "Potion");
        Click(shop, "Potion");

        Assert.Equal(3, Item<ItemId>("Potion").ConsumeCount);
        // After the purchase, the two further clicks open no confirm box.
        Assert.Null(Object.FindObjectOfType<ItemConfirmBox>());
    }

    [Fact]
    public void CloseAfterBuySendsItemsToCloud()
    {
        ItemShop shop = OpenShop();
        // A fresh user id gives this test its own cloud data file.
        string user = Guid.NewGuid().ToString();
        Services.PlayerAccount.LogIn(user);
        Buy(shop, "Staff");
        shop.SendMessage("GUI_Deactivate");
        Host.Run(0.1f);

        // After closing and 0.1 s, the cloud file holds the profile's items-only encoding.
        Assert.Equal(Services.LocalProfile.Base64Encode(ProfileSerializeMode.ItemsOnly), File.ReadAllText(Clouder.DataFile(user)));
    }

    [Fact]
    public void MoneyButtonShowsTheProfileMoney()
    {
        World();
        UILabel label = Add<UILabel>("Label", null);
        Add<MoneyButton>("MoneyButton", null, "_moneyLabel", label).gameObject.SetActive(true);
        // The label shows the profile's starting money as soon as the button is active.
        Assert.Equal("200", label.text);
    }

    [Fact]
    public void ProfileSavesAndLoadsBack()
    {
        World();
        LocalProfile p = Services.LocalProfile;
        p.Money = 1234;
        p.UnlockItem(Item<ItemId>("Staff"));
        p.ReplaceEquip(EquipableItem.ItemType.Staff, Item<ItemIdEquip>("Staff"));
        p.AddConsumable(Item<ItemId>("Potion"), 2);
        p.ActivateUseItem(Item<ItemIdUse>("Potion"));
        p.UnlockLevel(Resources.Load<SceneId>("Scenes/Village"));
        p.StartLevel = Resources.Load<SceneId>("Scenes/Forest");
        p.AddToFriends(MagickaServer.Client.Implementation.Buddy.CreateBuddy(p.Buddy.Id, "Bo", true, false, null));
        // Save reports success, and Load then reads the saved profile back.
        Assert.True(p.Save());

        LocalProfile q = LocalProfile.Load();
        // Equal full encodings show every saved field came back. The friend's Facebook flag and
        // the active use item are checked on their own.
        Assert.Equal(p.Base64Encode(ProfileSerializeMode.Full), q.Base64Encode(ProfileSerializeMode.Full));
        Assert.True(q.GetFriendlyBuddies()[0].FacebookFriend);
        Assert.Equal(Item<ItemIdUse>("Potion"), q.GetActiveUseItems()[0]);
    }
}
