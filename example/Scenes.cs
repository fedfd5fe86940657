// The scene files and prefabs of the first scenes, as the engine would load them.
using System;
using System.Linq;
using MagickaServerUtil.Data;
using UnityEngine;

/// <summary>
/// Builds scenes by code: roots start inactive, children and components are added, fields are set
/// by name through Host.SetField, and the root is activated last, so components start with their
/// fields filled.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Called with the name of the level being loaded; only LoadMainMenu and MainMenu have scenes
    /// here, and any other name is just logged.
    /// </summary>
    public static void Build(string level)
    {
        if (level == "LoadMainMenu")
        {
            GameObject loading = Root("Loading");
            Add<LoadMainMenu>(loading, "_rotator", Child("Spinner", loading).transform);
            // Activated only after the Spinner child exists and _rotator points at its transform.
            loading.SetActive(true);
        }
        else if (level == "MainMenu")
        {
            MainMenu();
        }
        else
        {
            Debug.Log("Level " + level + " loaded (not part of this example)");
        }
    }

    /// <summary>
    /// Builds the first scene: a Services root holding the message window, texts, GUI root, message
    /// handler and camera, and a LanguageSelect root whose LanguageEntry child is handed over as
    /// the entry prefab.
    /// </summary>
    public static void LanguageSelect()
    {
        GameObject services = Root("Services");
        GameObject window = Child("MessageWindow", services);
        Animation anim = window.AddComponent<Animation>();
        // Gives the window a non-null default clip of 0.25 seconds named MessagePop, so code that
        // plays the window's clip has something to play.
        anim.clip = anim.AddClip(new AnimationClip { length = 0.25f }, "MessagePop").clip;
        GameObject link = Child("Link", window);
        // Both labels are named Text, one under the window and one under Link; Print tells them
        // apart by parent name.
        MessageGui message = Add<MessageGui>(window, "_text", Label("Text", window, null), "_linkRoot", link, "_linkText", Label("Text", link, null));
        Button("OkButton", window, window, "GUI_OkClicked", "message_ok");
        Button("LinkButton", link, window, "GUI_LinkClicked", null);
        TextAsset[] files = Enum.GetNames(typeof(Language)).Select(n => Resources.Load<TextAsset>("Languages/" + n)).ToArray();
        // The child components inside this call are created before ServicesSetup itself, because
        // C# evaluates arguments first.
        Add<ServicesSetup>(services,
            "_textFetcher", Add<TextFetcher>(Child("Texts", services), "_languages", files),
            "_guiRoot", Add<GUIRoot>(Child("GUI", services)),
            "_messageHandler", Add<MessageHandler>(Child("Messages", services), "_messageWindow", message),
            "_camera", Add<Camera2D>(Child("Camera", services)));

        GameObject select = Root("LanguageSelect");
        GameObject grid = Child("Grid", select);
        GameObject entry = Child("LanguageEntry", grid);
        // With the grid as radioButtonRoot, checkboxes under it act as one radio group; a check
        // sends OnCheck to the LanguageSelect root.
        Add<UICheckbox>(entry, "radioButtonRoot", grid, "eventReceiver", select, "functionName", "OnCheck");
        Label("Label", entry, null);
        Add<UISprite>(Child("Image", entry));
        LanguageSelectGui.LanguageName[] names =
        {
            Set(new LanguageSelectGui.LanguageName(), "_lang", Language.English, "_name", "English"),
            Set(new LanguageSelectGui.LanguageName(), "_lang", Language.German, "_name", "Deutsch")
        };
        Add<LanguageSelectGui>(select, "_grid", Add<UIGrid>(grid, "arrangement", UIGrid.Arrangement.Vertical, "cellHeight", 60f),
            "_entryPrefab", entry, "_names", names);
        Button("SelectButton", select, select, "GUI_SelectClicked", "language_select");
        // Services comes up before the language screen, whose select button label fetches its text
        // through Services.TextFetcher when it starts.
        services.SetActive(true);
        select.SetActive(true);
    }

    /// <summary>
    /// Builds the main menu: five menu buttons, a Debug group with plain-captioned buttons and an
    /// address input, and MainMenuGui wired to prefabs, scene ids and both groups.
    /// </summary>
    private static void MainMenu()
    {
        GameObject menu = Root("MainMenu");
        GameObject buttons = Child("Buttons", menu);
        Button("StartButton", buttons, menu, "GUI_StartClicked", "main_start");
        Button("TavernButton", buttons, menu, "GUI_TavernClicked", "main_tavern");
        Button("ShopButton", buttons, menu, "GUI_StoreClicked", "main_shop");
        Button("OptionsButton", buttons, menu, "GUI_OptionsClicked", "main_options");
        Button("QuitButton", buttons, menu, "GUI_QuitClicked", "main_quit");
        // Developer buttons carry plain labels.
        GameObject debug = Child("Debug", menu);
        // Caption reads the label Button made; with a null text id ConfigText.Start leaves this
        // raw text in place.
        Caption(Button("DebugMenuButton", debug, menu, "GUI_DebugMenu", null)).text = "Debug menu";
        Caption(Button("UnlockButton", debug, menu, "GUI_UnlockAllLevels", null)).text = "Unlock levels";
        Caption(Button("LocalhostButton", debug, menu, "GUI_ChangePhotonAddressLocalhost", null)).text = "Server 127.0.0.1";
        // The Village scene id serves both as the unlock scene and as one of the special debug
        // scenes.
        Add<MainMenuGui>(menu, "_startSceneId", Scene("BasicTutorial"), "_tutorialSceneId", Scene("Tutorial"),
            "_tavernPrefab", Tavern(), "_itemShopPrefab", Shop(), "_optionsPrefab", Window<OptionsScreen>("Options", "options_title"),
            "_debugMenuPrefab", Window<DebugMenu>("DebugMenu", "debug_title"), "_mainStuffObject", buttons, "_debugRoot", debug,
            "_photonCustomAddressInput", Add<UIInput>(Child("PhotonAddress", debug)), "_debugUnlockLevelsScene", Scene("Village"),
            "_specialDebugScenes", new[] { Scene("Village"), Scene("Forest") });
        // The menu is a level too: the shop fires its buy event into the level's data.
        GameObject level = Child("Level", menu);
        Add<LevelManager>(level, "_levelData", Add<LevelData>(level));
        menu.SetActive(true);
    }

    /// <summary>
    /// Makes a prefab with a Title label and a CloseButton that sends GUI_CloseClicked to the root,
    /// then adds T; DebugMenu answers that message by destroying itself.
    /// </summary>
    private static T Window<T>(string name, string titleId) where T : Component
    {
        GameObject root = Host.CreatePrefab(name);
        Label("Title", root, titleId);
        Button("CloseButton", root, root, "GUI_CloseClicked", "close");
        return root.AddComponent<T>();
    }

    // The login screen is not in this fragment, so the tavern holds no screens: a logged-out player stays in Login.
    private static Tavern Tavern()
    {
        // The header shows the same text id as the main menu's tavern button.
        GameObject root = Host.CreatePrefab("Tavern");
        return Add<Tavern>(root, "_screens", new TavernScreen[0], "_headerLabel", Label("Header", root, "main_tavern"),
            "_backButton", Button("BackButton", root, root, "GUI_Back", "back"));
    }

    /// <summary>
    /// Builds the item shop prefab and, as a prefab of its own, the alchemy store it refers to.
    /// </summary>
    private static ItemShop Shop()
    {
        GameObject root = Host.CreatePrefab("Shop");
        GameObject list = Child("List", root);
        list.AddComponent<UIDragPanelContents>();
        // Rows are reused as they were last shown, so the list brings one row per entry a tab can hold.
        GameObject[] rows = Enumerable.Range(0, 3).Select(i => Row(list)).ToArray();
        GameObject alchemy = Host.CreatePrefab("Alchemy");
        GameObject packs = Child("Packs", alchemy);
        Add<AlchemyStore>(alchemy, "_packs", new[] { Item<ItemIdMoney>("CoinsSmall"), Item<ItemIdMoney>("CoinsLarge") },
            "_packList", Add<UIGrid>(packs), "_packPrototype", Row(packs), "_moneyText", Label("Money", alchemy, null));
        Button("CloseButton", alchemy, alchemy, "GUI_Close", "close");
        Button("AlchemyButton", root, root, "GUI_AlchemyClicked", "shop_alchemy");
        Button("BuyButton", root, root, "GUI_BuyClicked", "shop_buy");
        Button("CloseButton", root, root, "GUI_Deactivate", "close");
        // Tab i gets button Tab(i+1) sending GUI_SwitchToTab(i+1), text tabIds[i], item type value
        // i and unequip item unequip[i]; for example, i = 2 gives Tab3, shop_tab_familiar,
        // NoFamiliar.
        string[] tabIds = { "shop_tab_staff", "shop_tab_robe", "shop_tab_familiar", "shop_tab_items" };
        string[] unequip = { "NoStaff", "NoRobe", "NoFamiliar", "NoItem" };
        // Only the fourth tab (i == 3) is disabled in multiplayer, with the shop_disabled_multi
        // message.
        ItemShop.TabData[] tabs = Enumerable.Range(0, 4).Select(i => Set(new ItemShop.TabData(),
            "_tabText", Caption(Button("Tab" + (i + 1), root, root, "GUI_SwitchToTab" + (i + 1), tabIds[i])),
            "_itemType", (ItemShop.ItemType)i, "_unequipItem", Item<ItemIdNull>(unequip[i]),
            "_disableInMulti", i == 3, "_disableMessage", "shop_disabled_multi")).ToArray();
        GameObject confirm = Child("ConfirmBox", root);
        Button("YesButton", confirm, confirm, "GUI_Yes", "shop_buy");
        Button("NoButton", confirm, confirm, "GUI_No", "close");
        GameObject preview = Child("Preview", root);
        // The first prebuilt row is the item prototype; the other two rows stay in the list beside
        // it.
        return Add<ItemShop>(root, "_shopViewWindow", root.AddComponent<AnimationActivator>(), "_shopListTable", Add<UIGrid>(list, "arrangement", UIGrid.Arrangement.Vertical),
            "_shopItemPrototype", rows[0], "_shopItemDescription", Text("Description", root), "_shopItemTitle", Text("Title", root),
            "_moneyText", Label("Money", root, null), "_moneyBuyRoot", Child("BuyRoot", root), "_notEnoughObject", Label("NotEnough", root, "shop_notenough").gameObject,
            "_confirmBox", Add<ItemConfirmBox>(confirm, "_itemName", Text("Name", confirm), "_itemImage", Add<ConfigSprite>(Add<UISprite>(Child("Image", confirm)).gameObject), "_costText", Label("Cost", confirm, null)),
            "_preview", Add<WizardPreview>(preview, "_slots", Enumerable.Range(0, 4).Select(i => Add<UISprite>(Child("Slot", preview))).ToArray()),
            "_alchemyPrefab", alchemy.GetComponent<AlchemyStore>(), "_selectionObject", Child("Selection", root).transform,
            "_itemCancelObject", Text("Cancel", root).gameObject, "_tabs", tabs);
    }

    /// <summary>
    /// Builds one list row: Name, Cost, Count and Money labels, and an Image whose UISprite is
    /// added before ConfigSprite, which sets the sprite name through that component.
    /// </summary>
    private static GameObject Row(GameObject list)
    {
        GameObject row = Child("Row", list);
        Array.ForEach(new[] { "Name", "Cost", "Count", "Money" }, n => Text(n, row));
        Add<ConfigSprite>(Add<UISprite>(Child("Image", row)).gameObject);
        return row;
    }

    /// <summary>
    /// Looks the item up by name; the cast throws InvalidCastException when the item is of another
    /// type, and a null result stays null.
    /// </summary>
    private static T Item<T>(string name) where T : ItemId
    {
        return (T)Services.StaticDatabase.GetItem(name);
    }

    private static SceneId Scene(string name)
    {
        return Resources.Load<SceneId>("Scenes/" + name);
    }

    // A scene root waits inactive until the whole scene is built.
    private static GameObject Root(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    private static GameObject Child(string name, GameObject parent)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    /// <summary>
    /// Reads fields as name/value pairs: for example, ("_lang", English, "_name", "English") makes
    /// two SetField calls, at i = 0 and i = 2; an odd count throws IndexOutOfRangeException.
    /// </summary>
    private static T Set<T>(T target, params object[] fields)
    {
        for (int i = 0; i < fields.Length; i += 2)
        {
            Host.SetField(target, (string)fields[i], fields[i + 1]);
        }
        return target;
    }

    /// <summary>
    /// Returns the new component so calls can nest as field values.
    /// </summary>
    private static T Add<T>(GameObject go, params object[] fields) where T : Component
    {
        return Set(go.AddComponent<T>(), fields);
    }

    /// <summary>
    /// UILabel is added before ConfigText, which reaches the label through GetComponent; a null
    /// textId leaves the text for code to set.
    /// </summary>
    private static UILabel Label(string name, GameObject parent, string textId)
    {
        GameObject go = Child(name, parent);
        UILabel label = go.AddComponent<UILabel>();
        Add<ConfigText>(go, "_textId", textId);
        return label;
    }

    private static ConfigText Text(string name, GameObject parent)
    {
        return Label(name, parent, null).GetComponent<ConfigText>();
    }

    private static UILabel Caption(GameObject button)
    {
        return button.transform.GetChild(0).GetComponent<UILabel>();
    }

    // A clickable widget: a click sends the function to the target.
    private static GameObject Button(string name, GameObject parent, GameObject target, string function, string textId)
    {
        GameObject go = Child(name, parent);
        // NGUI finds clickable widgets by their collider; UIButtonMessage then sends the function
        // message to target.
        go.AddComponent<BoxCollider>();
        Add<UIButtonMessage>(go, "target", target, "functionName", function);
        Label("Label", go, textId);
        return go;
    }
}
