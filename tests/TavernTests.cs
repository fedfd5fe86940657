/*
 * TW is a static test world: Reset sets up services and a fresh logged-in profile, and small
 * helpers add components and fill private fields through Host. TavernTests uses these helpers to
 * build a tavern prefab with a multiplayer screen and a manage-friends screen. WithScreens
 * instantiates that prefab, so the tests work on the live copy, which Build stores in the static
 * fields tavern and multi. The tests go through screen changes, drag-and-drop of buddies between
 * lists, Facebook sync through the Backend fake, name entry, NAT status and the last-game lookup.
 * Each test must call Reset, or ProfileShopTests.World, before Build.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MagickaServer.Client.Implementation;
using MagickaServer.Client.Interfaces;
using MagickaServerUtil;
using UnityEngine;
using Xunit;
using static TW;

// The tavern's world: services, a fresh profile, screens built as prefabs.
internal static class TW
{
    /// <summary>
    /// This is the current test's profile, the same object as Services.LocalProfile. Each Reset
    /// replaces it.
    /// </summary>
    internal static LocalProfile Profile;

    /// <summary>
    /// Host.Reset runs first, then the stored profile is loaded and cleared, so buddies and
    /// settings from earlier tests are gone. A null nick makes the multiplayer screen open the name
    /// entry prefab.
    /// </summary>
    internal static void Reset(string nick = "Mage")
    {
        Host.Reset();
        GameObject s = new GameObject("services");
        Services.GameSettings = new GameSettings();
        Services.LocalProfile = Profile = LocalProfile.Load();
        Profile.Clear();
        Profile.LastUsedNick = nick;
        Profile.FacebookSettings = FacebookOption.OptOut;
        Services.CoroutineManager = s.AddComponent<Coroutines>();
        Services.NetworkManager = new GameObject().AddComponent<NetworkManager>();
        Services.TextFetcher = Add<TextFetcher>(s, "texts", new Dictionary<string, string>());
        Services.GuiRoot = s.AddComponent<GUIRoot>();
        Services.PlayerAccount = new PlayerAccount();
        // A logged-in account is what lets Tavern.Show open the multiplayer screen.
        // Show_ShowsOnlyTheStatesScreen logs out to check the opposite.
        Services.PlayerAccount.LogIn("tester");
        Services.NetworkClient = new Client();
        // The handler's window is a MessageGui whose isActive field is set to true when it is
        // made.
        Services.MessageHandler = Add<MessageHandler>(s, "_messageWindow", Add<MessageGui>(s, "isActive", true));
    }

    internal static GameObject Go(GameObject parent)
    {
        GameObject go = new GameObject();
        go.transform.parent = parent.transform;
        return go;
    }

    /// <summary>
    /// The fields come as name, value pairs. With an odd count the last name has no value, and
    /// reading fields[i + 1] throws.
    /// </summary>
    internal static T Add<T>(GameObject go, params object[] fields) where T : Component
    {
        T c = go.AddComponent<T>();
        for (int i = 0; i < fields.Length; i += 2)
        {
            Host.SetField(c, (string)fields[i], fields[i + 1]);
        }
        return c;
    }

    /// <summary>
    /// The value is cast to T, so asking for the wrong type throws InvalidCastException.
    /// </summary>
    internal static T F<T>(object o, string field) => (T)Host.GetField(o, field);

    internal static UILabel Label(GameObject parent) => Add<UILabel>(Go(parent));

    /// <summary>
    /// A default id is swapped for a new Guid, so two calls with the same nick give two different
    /// buddies unless an id is passed.
    /// </summary>
    internal static IBuddy Buddy(string nick, bool facebook = false, Guid id = default) => MagickaServer.Client.Implementation.Buddy.CreateBuddy(new AccountId(id == default ? Guid.NewGuid() : id), nick, facebook, false, null);

    /// <summary>
    /// The component comes from the instantiated copy, not from the prefab it was given.
    /// </summary>
    internal static T Live<T>(GameObject prefab) where T : Component => ((GameObject)UnityEngine.Object.Instantiate(prefab)).GetComponent<T>();

    internal static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    /// <summary>
    /// This reads the handler's private "messages" collection and takes each entry's "message"
    /// field, in order.
    /// </summary>
    internal static IEnumerable<string> Messages() => F<IEnumerable>(Services.MessageHandler, "messages").Cast<object>().Select(m => F<string>(m, "message"));

    /// <summary>
    /// This is true when any recorded RPC has this name and any of its arguments equals arg, using
    /// Equals.
    /// </summary>
    internal static bool Sent(string rpc, object arg) => Host.SentRpcs.Exists(r => r.Name == rpc && r.Args.Contains(arg));

    // A client: the host has slot 0, this player slot 1.
    internal static NetworkView Connect()
    {
        // The connect callback comes first, then slot 0 joins as "Host" with a random id and slot
        // 1 joins with the profile's own buddy id.
        Services.NetworkManager.SendMessage("OnConnectedToServer");
        NetworkView view = Services.NetworkManager.networkView;
        Host.DeliverRpc(view, "UserJoined", 0, Guid.NewGuid().ToString(), "Host", "");
        Host.DeliverRpc(view, "UserJoined", 1, Profile.Buddy.Id.Id.ToString(), "Mage", "");
        return view;
    }

    internal static TavernLobbyPreview Preview()
    {
        GameObject p = Host.CreatePrefab("preview");
        // The wizard preview gets an empty slot array and the lobby preview gets its own name
        // label.
        return Add<TavernLobbyPreview>(p, "_wizard", Add<WizardPreview>(Go(p), "_slots", new UISprite[0]), "_nameLabel", Label(p));
    }

    internal static WorldChatGui Chat(GameObject go)
    {
        // Each chat line copies this label, whose font has a character width of 1. The four colour
        // tags go to _chatColors.
        UILabel line = Add<UILabel>(Go(go), "_font", Add<UIFont>(go, "_charWidth", 1f));
        return Add<WorldChatGui>(go, "_input", Add<UIInput>(Go(go), "_text", "Say"), "_textPrototype", line, "_textHolder", Add<UIGrid>(Go(go)), "_chatColors", new[] { "[FFFFFF]", "[FF0000]", "[00FF00]", "[0000FF]" });
    }

    internal static Tavern WithScreens(params TavernScreen[] screens)
    {
        // The Tavern is added to the root prefab of the first screen and then instantiated.
        // Callers must find screens again in the copy, as Build does.
        GameObject p = screens[0].transform.root.gameObject;
        Add<Tavern>(p, "_screens", screens, "_headerLabel", Label(p), "_backButton", Go(p));
        return Live<Tavern>(p);
    }
}

public class TavernTests
{
    /// <summary>
    /// Both are set by Build and point into the live tavern copy, not the prefab.
    /// </summary>
    private static Tavern tavern;
    private static TavernMultiplayer multi;

    // The tavern with its multiplayer and manage-friends screens; returns the latter.
    private static TavernManageFriends Build()
    {
        // p is the tavern prefab, m the multiplayer screen with mr as its root, and names, nat and
        // w are prefabs that the multiplayer screen opens. The single facebook window prefab is
        // shared by both screens.
        GameObject p = Host.CreatePrefab("tavern"), m = Go(p), mr = Go(m), names = Host.CreatePrefab("name"), nat = Host.CreatePrefab("nat"), w = Host.CreatePrefab("facebook");
        w.AddComponent<FacebookIntegration>();
        FacebookWindowGUI facebook = Add<FacebookWindowGUI>(w, "_question", Go(w), "_result", Go(w), "_resultLabel", Label(w));
        Add<TavernMultiplayer>(m, "_root", mr.transform, "_headerTextId", "Tavern_Multiplayer_Header", "_loggedInAsLabel", Label(mr), "_newVersionLabel", Label(mr), "_newVersionExists", Go(mr), "_facebookNewFriendIcon", Go(mr), "_natSymbol", Add<UISlicedSprite>(Go(mr)), "_previewPrefab", Preview(), "_enterNamePrefab", Add<EnterNameGui>(names, "_input", Add<UIInput>(names)), "_natMenuPrefab", Add<NatMenuGui>(nat, "_statusLabel", Label(nat)), "_foundGamePrefab", Host.CreatePrefab("found").AddComponent<FoundGameGUI>(), "_facebookWindowPrefab", facebook);
        GameObject f = Go(p), fr = Go(f), blocked = Go(fr), item = Host.CreatePrefab("item");
        Add<TavernUserListItem>(item, "_nameLabel", Label(item));
        Add<GuiClickHoverScale>(Go(blocked));
        // Each call makes a new list object under the friends root, with its own grid and button,
        // all sharing one item prototype.
        Func<TavernUserList> list = () =>
        {
            GameObject l = Go(fr);
            return Add<TavernUserList>(l, "_grid", Add<UIGrid>(Go(l)), "_itemPrototype", item.GetComponent<TavernUserListItem>(), "_facebookButton", Go(l));
        };
        Add<TavernManageFriends>(f, "_root", fr.transform, "_headerTextId", "Tavern_Preferences_Header", "_friendList", list(), "_blackList", list(), "_recentList", list(), "_blockedIcon", Add<UISlicedSprite>(fr), "_blockedDropButton", Add<TavernDropButton>(blocked), "_blockedLabel", Label(fr), "_trashCanDropButton", Add<TavernDropButton>(Go(fr)), "_facebookWindowPrefab", facebook);
        tavern = WithScreens(m.GetComponent<TavernScreen>(), f.GetComponent<TavernScreen>());
        // The screen roots may be hidden, so the search includes inactive objects.
        multi = tavern.GetComponentsInChildren<TavernMultiplayer>(true)[0];
        return tavern.GetComponentsInChildren<TavernManageFriends>(true)[0];
    }

    private static TavernManageFriends OpenFriends()
    {
        TavernManageFriends screen = Build();
        tavern.Show();
        // Show opens the multiplayer screen for a logged-in player, and GUI_ManageFriends then
        // switches to the friends screen.
        multi.SendMessage("GUI_ManageFriends");
        return screen;
    }

    private static TavernUserListItem[] Items(TavernManageFriends screen, string list)
    {
        Transform grid = F<UIGrid>(F<TavernUserList>(screen, list), "_grid").transform;
        // Items are returned in grid child order, so index 0 is the first row shown.
        return Enumerable.Range(0, grid.childCount).Select(i => grid.GetChild(i).GetComponent<TavernUserListItem>()).ToArray();
    }

    /// <summary>
    /// The item's GameObject is sent as the dragged object to whichever drop target the field
    /// names.
    /// </summary>
    private static void Drop(TavernManageFriends screen, string on, TavernUserListItem item) => F<Component>(screen, on).SendMessage("OnDrop", item.gameObject);

    [Fact]
    public void ManageFriends_DropsMoveBuddiesTheBlockedViewSwapsAndBackReturns()
    {
        Reset();
        IBuddy ann = Buddy("Ann"), bob = Buddy("Bob"), fay = Buddy("Fay", true);
        Profile.AddToFriends(ann);
        Profile.AddToFriends(fay);
        Profile.GetSavedBuddies().Add(bob);
        TavernManageFriends screen = OpenFriends();
        TavernUserListItem annItem = Items(screen, "_friendList")[0], bobItem = Items(screen, "_recentList").Single();
        // Bob is dropped from the recent list onto friends and joins after Ann and Fay. The trash
        // drop on the second friend row then leaves all three in place.
        Drop(screen, "_friendList", bobItem);
        Drop(screen, "_trashCanDropButton", Items(screen, "_friendList")[1]);
        Assert.Equal(new[] { ann, fay, bob }, Profile.GetFriendlyBuddies());
        // Dropping Ann on the blocked button blacklists her. GUI_Blocked then swaps the header to
        // the block list and the screen shows her there.
        Drop(screen, "_blockedDropButton", annItem);
        Assert.Equal(new[] { ann }, Profile.GetBlacklistedBuddies());
        screen.SendMessage("GUI_Blocked");
        Assert.Equal("Tavern_Blocklist_Header", F<UILabel>(tavern, "_headerLabel").text);
        Assert.Equal(ann, Items(screen, "_blackList").Single().Buddy);
        // In the blocked view the same drop unblocks Ann, who goes to the end of the friends: Fay,
        // Bob, Ann.
        Drop(screen, "_blockedDropButton", annItem);
        Assert.Equal(new[] { fay, bob, ann }, Profile.GetFriendlyBuddies());
        screen.SendMessage("GUI_Blocked");
        // Back in the friends view Ann is blocked again and Bob is trashed, which leaves only Fay
        // as a friend. annItem still refers to Ann after the lists are rebuilt.
        Drop(screen, "_blockedDropButton", annItem);
        Drop(screen, "_trashCanDropButton", bobItem);
        Assert.Equal(new[] { fay }, Profile.GetFriendlyBuddies());
        Assert.Equal(new[] { ann }, Profile.GetBlacklistedBuddies());
        screen.SendMessage("GUI_Blocked");
        tavern.SendMessage("GUI_Back");
        // GUI_Back returns to multiplayer and hides the friends root.
        Assert.Equal(TavernState.Multiplayer, tavern.State);
        Assert.False(F<Transform>(screen, "_root").gameObject.active);
        // Left in the blocked view, the next visit starts on friends with the button blocking again,
        // and a list scrolled past its end is back within bounds.
        UIDragPanelContents drag = F<TavernUserList>(screen, "_friendList").gameObject.AddComponent<UIDragPanelContents>();
        drag.maxOffset = Vector3.one;
        drag.offset = new Vector3(5, 0, 0);
        multi.SendMessage("GUI_ManageFriends");
        // With maxOffset 1, an offset of 5 on the next visit is clamped to 1.
        Assert.Equal(1f, drag.offset.x);
        Drop(screen, "_blockedDropButton", Items(screen, "_friendList").Single());
        // Fay, the only friend left, is blocked after Ann, which shows the button blocks again and
        // does not unblock.
        Assert.Equal(new[] { ann, fay }, Profile.GetBlacklistedBuddies());
    }

    private static bool Shown(TavernScreen screen) => F<Transform>(screen, "_root").gameObject.active;

    private static bool ButtonShown(TavernManageFriends screen, string list) => F<GameObject>(F<TavernUserList>(screen, list), "_facebookButton").active;

    [Fact]
    public void Show_ShowsOnlyTheStatesScreen()
    {
        Reset();
        TavernManageFriends screen = Build();
        Services.PlayerAccount.Logout();
        tavern.Show();
        // When logged out, Show leaves both screen roots hidden.
        Assert.False(Shown(multi) || Shown(screen));
        tavern.Close();
        Services.PlayerAccount.LogIn("tester");
        tavern.Show();
        Assert.True(Shown(multi) && !Shown(screen));
    }

    [Fact]
    public void ManageFriends_ListButtonsShowAsUpdateListSetsThemOnEveryVisit()
    {
        Reset();
        Profile.FacebookSettings = FacebookOption.OptIn;
        TavernManageFriends screen = OpenFriends();
        tavern.SendMessage("GUI_Back");
        multi.SendMessage("GUI_ManageFriends");
        // With the player opted in, both Facebook buttons are hidden after leaving and coming
        // back.
        Assert.False(ButtonShown(screen, "_friendList") || ButtonShown(screen, "_recentList"));
    }

    [Fact]
    public void Shop_FromThePreviewClosedWithTheBackKeyGivesTheTavernBackItsBackButton()
    {
        ProfileShopTests.World();
        Services.LocalProfile.LastUsedNick = "Mage";
        Services.LocalProfile.FacebookSettings = FacebookOption.OptOut;
        Services.PlayerAccount.LogIn("tester");
        Build();
        Host.SetField(multi, "_shopPrefab", ProfileShopTests.ShopPrefab());
        tavern.Show();
        multi.SendMessage("preview_Clicked", 0);
        // Escape first closes the shop opened from preview slot 0 and shows the tavern's back
        // button again. A second Escape closes the tavern itself.
        Host.PressKey(KeyCode.Escape);
        Host.Step();
        Assert.True(F<GameObject>(tavern, "_backButton").active);
        bool closed = false;
        tavern.OnCloseTavern += () => closed = true;
        Host.PressKey(KeyCode.Escape);
        Host.Step();
        Assert.True(closed);
    }

    [Fact]
    public void ManageFriends_FacebookButtonSyncsAndRefreshesOnClose()
    {
        Reset();
        Backend.Start();
        // The Backend fake answers the Facebook sync with one registered account.
        Backend.Register("0000000001", Guid.NewGuid());
        TavernManageFriends screen = OpenFriends();
        GameObject button = F<GameObject>(F<TavernUserList>(screen, "_friendList"), "_facebookButton");
        // Clicking the button opts the player in and opens the Facebook window, which shows its
        // result 0.5 s later.
        button.SendMessage("OnClick");
        Assert.Equal(FacebookOption.OptIn, Profile.FacebookSettings);
        FacebookWindowGUI window = Find<FacebookWindowGUI>();
        Host.Run(0.5f);
        Assert.Equal("facebook_friends_added", F<UILabel>(window, "_resultLabel").text);
        // The friend list updates only when the window is confirmed: it is empty before GUI_OK and
        // holds the one synced buddy after it, with the button hidden.
        Assert.Empty(Items(screen, "_friendList"));
        window.SendMessage("GUI_OK");
        Assert.Equal("Olle Testsson", Items(screen, "_friendList").Single().Buddy.Nick);
        Assert.False(button.active);
    }

    [Fact]
    public void Multiplayer_ShowsNameVersionAndNetworkAndItsButtonsChangeState()
    {
        Reset(null);
        Profile.FacebookSettings = FacebookOption.None;
        Build();
        tavern.NewVersionExists = true;
        tavern.Show();
        Assert.Equal("!! Version 1.0 !!", F<UILabel>(multi, "_newVersionLabel").text);
        EnterNameGui names = Find<EnterNameGui>();
        Assert.Null(Find<FacebookWindowGUI>());
        // Surrounding spaces are trimmed before the name reaches the logged-in label.
        F<UIInput>(names, "_input").text = " Zed ";
        names.SendMessage("GUI_OK");
        Assert.Equal("Zed", F<UILabel>(multi, "_loggedInAsLabel").text);
        Host.ConnectionTestResult = ConnectionTesterStatus.LimitedNATPunchthroughSymmetric;
        multi.SendMessage("GUI_Nat");
        // A limited symmetric NAT result shows the "NATstatusLimited" sprite after 0.1 s.
        Host.Run(0.1f);
        Assert.Equal("NATstatusLimited", F<UISlicedSprite>(multi, "_natSymbol").spriteName);
        Backend.Start();
        Backend.Register("0000000001", Guid.NewGuid());
        // Answering yes opts the player in, and after 0.5 s the new-friend icon shows.
        Find<FacebookWindowGUI>().SendMessage("GUI_YES");
        Host.Run(0.5f);
        Assert.Equal(FacebookOption.OptIn, Profile.FacebookSettings);
        Assert.True(F<GameObject>(multi, "_facebookNewFriendIcon").active);
        multi.SendMessage("GUI_Update");
        // GUI_Update opens exactly one URL.
        Assert.Single(Host.OpenedUrls);
        multi.SendMessage("GUI_QuickPlay");
        Assert.Equal(TavernState.JoinCreate, tavern.State);
        Assert.Equal(TavernMultiplayer.MultiplayerType.QuickPlay, multi.Type);
        // QuickPlay switches to JoinCreate and sets the type. ChangeTo goes back so that logout
        // can be tested from multiplayer.
        tavern.ChangeTo(TavernState.Multiplayer);
        multi.SendMessage("GUI_Logout");
        Assert.Equal(TavernState.Login, tavern.State);
        Assert.False(Services.PlayerAccount.LoggedIn);
        bool closed = false;
        tavern.OnCloseTavern += () => closed = true;
        tavern.SendMessage("GUI_Back");
        Assert.True(closed);
    }

    [Fact]
    public void Multiplayer_LastGameLookupMeetsTheLicenceCheckAndLogsOut()
    {
        Reset();
        Profile.LastJoinedHost = new AccountId(Guid.NewGuid());
        OpenFriends();
        tavern.SendMessage("GUI_Back");
        // Going back to multiplayer with LastJoinedHost set starts a lookup. After 0.1 s it has
        // shown no found-game window, logged the player out to Login, and queued the single
        // message "Network_Error_MissingLicense".
        Host.Run(0.1f);
        Assert.Null(Find<FoundGameGUI>());
        Assert.Equal(TavernState.Login, tavern.State);
        Assert.False(Services.PlayerAccount.LoggedIn);
        Assert.Equal(new[] { "Network_Error_MissingLicense" }, Messages());
    }
}
