using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MagickaServer.Client.Implementation;
using MagickaServer.Client.Interfaces;
using MagickaServerUtil;
using UnityEngine;
using Xunit;

/// <summary>
/// Builds the tavern's world for the tests: services, the local profile and the screens' prefabs.
/// </summary>
internal static class TW
{
    internal static LocalProfile Profile;

    internal static void Reset(string nick = "Mage")
    {
        Host.Reset();
        GameObject s = new GameObject("services");
        Services.GameSettings = new GameSettings();
        Profile = LocalProfile.Load();
        Profile.Clear();
        Profile.LastUsedNick = nick;
        Profile.FacebookSettings = FacebookOption.OptOut;
        Services.LocalProfile = Profile;
        Services.CoroutineManager = s.AddComponent<Coroutines>();
        Services.NetworkManager = new GameObject("network").AddComponent<NetworkManager>();
        Services.TextFetcher = s.AddComponent<TextFetcher>();
        Host.SetField(Services.TextFetcher, "texts", new Dictionary<string, string>());
        Services.GuiRoot = s.AddComponent<GUIRoot>();
        Services.PlayerAccount = new PlayerAccount();
        Services.PlayerAccount.LogIn("tester");
        Services.NetworkClient = new Client();
        Client.KnownGames.Clear();
        MessageGui window = s.AddComponent<MessageGui>();
        Host.SetField(window, "isActive", true);
        Services.MessageHandler = Add<MessageHandler>(s, "_messageWindow", window);
    }

    internal static GameObject Go(string name, GameObject parent)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    internal static T Add<T>(GameObject go, params object[] fields) where T : Component
    {
        T c = go.AddComponent<T>();
        for (int i = 0; i < fields.Length; i += 2)
        {
            Host.SetField(c, (string)fields[i], fields[i + 1]);
        }
        return c;
    }

    internal static T F<T>(object o, string field)
    {
        return (T)Host.GetField(o, field);
    }

    internal static UILabel Label(GameObject parent)
    {
        return Add<UILabel>(Go("label", parent));
    }

    internal static IBuddy Buddy(string nick, bool facebook = false)
    {
        return MagickaServer.Client.Implementation.Buddy.CreateBuddy(new AccountId(Guid.NewGuid()), nick, facebook, false, null);
    }

    internal static T Live<T>(GameObject prefab) where T : Component
    {
        return ((GameObject)UnityEngine.Object.Instantiate(prefab)).GetComponent<T>();
    }

    internal static T Screen<T>(Tavern tavern) where T : Component
    {
        return tavern.GetComponentsInChildren<T>(true)[0];
    }

    internal static IEnumerable<string> Messages()
    {
        return F<IEnumerable>(Services.MessageHandler, "messages").Cast<object>().Select(m => F<string>(m, "message"));
    }

    /// <summary>
    /// Connects as a client; the host takes slot 0 and this player slot 1.
    /// </summary>
    internal static NetworkView Connect()
    {
        Services.NetworkManager.SendMessage("OnConnectedToServer");
        NetworkView view = Services.NetworkManager.networkView;
        Host.DeliverRpc(view, "UserJoined", 0, Guid.NewGuid().ToString(), "Host", "");
        Host.DeliverRpc(view, "UserJoined", 1, Profile.Buddy.Id.Id.ToString(), "Mage", "");
        return view;
    }

    internal static TavernLobbyPreview PreviewPrefab()
    {
        GameObject p = Host.CreatePrefab("preview");
        return Add<TavernLobbyPreview>(p, "_wizard", Add<WizardPreview>(Go("wizard", p), "_slots", new UISprite[0]), "_nameLabel", Label(p));
    }

    internal static FacebookWindowGUI FacebookWindow()
    {
        GameObject w = Host.CreatePrefab("facebook");
        w.AddComponent<FacebookIntegration>();
        return Add<FacebookWindowGUI>(w, "_question", Go("question", w), "_result", Go("result", w), "_resultLabel", Label(w));
    }

    internal static WorldChatGui Chat(GameObject go)
    {
        UILabel line = Add<UILabel>(Go("line", go), "_font", Add<UIFont>(Go("font", go), "_charWidth", 1f));
        return Add<WorldChatGui>(go, "_input", Add<UIInput>(Go("input", go), "_text", "Say"), "_textPrototype", line, "_textHolder", Add<UIGrid>(Go("lines", go)), "_chatColors", new[] { "[FFFFFF]", "[FF0000]" });
    }

    internal static Tavern WithScreens(params TavernScreen[] screens)
    {
        GameObject p = screens[0].transform.root.gameObject;
        Add<Tavern>(p, "_screens", screens, "_headerLabel", Label(p), "_backButton", Go("back", p));
        return Live<Tavern>(p);
    }

    /// <summary>
    /// The tavern with its multiplayer and manage-friends screens.
    /// </summary>
    internal static Tavern Tavern()
    {
        GameObject p = Host.CreatePrefab("tavern");
        GameObject m = Go("multi", p), mr = Go("root", m);
        GameObject names = Host.CreatePrefab("name"), nat = Host.CreatePrefab("nat");
        Add<TavernMultiplayer>(m, "_root", mr.transform, "_headerTextId", "Tavern_Multiplayer_Header", "_loggedInAsLabel", Label(mr), "_newVersionLabel", Label(mr), "_newVersionExists", Go("version", mr), "_facebookNewFriendIcon", Go("new", mr), "_natSymbol", Add<UISlicedSprite>(Go("nat", mr)), "_previewPrefab", PreviewPrefab(), "_enterNamePrefab", Add<EnterNameGui>(names, "_input", Add<UIInput>(Go("input", names))), "_natMenuPrefab", Add<NatMenuGui>(nat, "_statusLabel", Label(nat)), "_foundGamePrefab", Host.CreatePrefab("found").AddComponent<FoundGameGUI>(), "_facebookWindowPrefab", FacebookWindow());
        GameObject f = Go("friends", p), fr = Go("root", f), blocked = Go("blocked", fr);
        TavernUserListItem item = Add<TavernUserListItem>(Host.CreatePrefab("item"));
        Host.SetField(item, "_nameLabel", Label(item.gameObject));
        Add<GuiClickHoverScale>(Go("scale", blocked));
        Add<TavernManageFriends>(f, "_root", fr.transform, "_headerTextId", "Tavern_Preferences_Header", "_friendList", List(fr, item), "_blackList", List(fr, item), "_recentList", List(fr, item), "_blockedIcon", Add<UISlicedSprite>(Go("icon", fr)), "_blockedDropButton", Add<TavernDropButton>(blocked), "_blockedLabel", Label(fr), "_trashCanDropButton", Add<TavernDropButton>(Go("trash", fr)), "_facebookWindowPrefab", FacebookWindow());
        return WithScreens(m.GetComponent<TavernScreen>(), f.GetComponent<TavernScreen>());
    }

    private static TavernUserList List(GameObject parent, TavernUserListItem item)
    {
        GameObject list = Go("list", parent);
        return Add<TavernUserList>(list, "_grid", Add<UIGrid>(Go("grid", list)), "_itemPrototype", item, "_facebookButton", Go("facebook", list));
    }

    internal static TavernUserListItem[] Items(TavernUserList list)
    {
        Transform grid = F<UIGrid>(list, "_grid").transform;
        return Enumerable.Range(0, grid.childCount).Select(i => grid.GetChild(i).GetComponent<TavernUserListItem>()).ToArray();
    }
}

public class TavernTests
{
    private static TavernManageFriends OpenManageFriends(Tavern tavern)
    {
        tavern.Show();
        TW.Screen<TavernMultiplayer>(tavern).SendMessage("GUI_ManageFriends");
        return TW.Screen<TavernManageFriends>(tavern);
    }

    private static void Drop(Component on, TavernUserListItem item)
    {
        on.SendMessage("OnDrop", item.gameObject);
    }

    [Fact]
    public void ManageFriends_DropsMoveBuddiesAndBackReturnsToTheOpener()
    {
        TW.Reset();
        IBuddy ann = TW.Buddy("Ann"), bob = TW.Buddy("Bob");
        TW.Profile.AddToFriends(ann);
        TW.Profile.GetSavedBuddies().Add(bob);
        Tavern tavern = TW.Tavern();
        TavernManageFriends screen = OpenManageFriends(tavern);
        Assert.Equal(TavernState.ManageFriends, tavern.State);
        TavernUserList friends = TW.F<TavernUserList>(screen, "_friendList");
        TavernUserListItem bobItem = TW.Items(TW.F<TavernUserList>(screen, "_recentList")).Single();
        Drop(friends, bobItem);
        Assert.Equal(new[] { ann, bob }, TW.Profile.GetFriendlyBuddies());
        Assert.Empty(TW.Profile.GetSavedBuddies());
        Drop(TW.F<TavernDropButton>(screen, "_blockedDropButton"), TW.Items(friends)[0]);
        Assert.Equal(new[] { ann }, TW.Profile.GetBlacklistedBuddies());
        Assert.Equal("Ann", TW.F<UILabel>(TW.Items(TW.F<TavernUserList>(screen, "_blackList")).Single(), "_nameLabel").text);
        Drop(TW.F<TavernDropButton>(screen, "_trashCanDropButton"), bobItem);
        Assert.Empty(TW.Profile.GetFriendlyBuddies());
        Host.Step();
        Assert.Empty(TW.Items(friends));
        tavern.SendMessage("GUI_Back");
        Assert.Equal(TavernState.Multiplayer, tavern.State);
        Assert.False(TW.F<Transform>(screen, "_root").gameObject.active);
    }

    [Fact]
    public void ManageFriends_BlockedViewSwapsWhereTheBlockedButtonSends()
    {
        TW.Reset();
        IBuddy ann = TW.Buddy("Ann");
        TW.Profile.AddToBlacklist(ann);
        Tavern tavern = TW.Tavern();
        TavernManageFriends screen = OpenManageFriends(tavern);
        TavernUserList black = TW.F<TavernUserList>(screen, "_blackList");
        Assert.False(black.gameObject.active);
        screen.SendMessage("GUI_Blocked");
        Assert.True(black.gameObject.active);
        Assert.Equal("Tavern_Blocklist_Header", TW.F<UILabel>(tavern, "_headerLabel").text);
        Drop(TW.F<TavernDropButton>(screen, "_blockedDropButton"), TW.Items(black)[0]);
        Assert.Equal(new[] { ann }, TW.Profile.GetFriendlyBuddies());
        screen.SendMessage("GUI_Blocked");
        Drop(TW.F<TavernDropButton>(screen, "_blockedDropButton"), TW.Items(TW.F<TavernUserList>(screen, "_friendList"))[0]);
        Assert.Equal(new[] { ann }, TW.Profile.GetBlacklistedBuddies());
        Assert.Empty(TW.Profile.GetFriendlyBuddies());
    }

    [Fact]
    public void ManageFriends_TrashKeepsFacebookFriends()
    {
        TW.Reset();
        IBuddy fay = TW.Buddy("Fay", true);
        TW.Profile.AddToFriends(fay);
        TavernManageFriends screen = OpenManageFriends(TW.Tavern());
        TavernUserList friends = TW.F<TavernUserList>(screen, "_friendList");
        Drop(TW.F<TavernDropButton>(screen, "_trashCanDropButton"), TW.Items(friends)[0]);
        Host.Step();
        Assert.Equal(new[] { fay }, TW.Profile.GetFriendlyBuddies());
        Assert.Single(TW.Items(friends));
    }

    [Fact]
    public void ManageFriends_FacebookButtonOptsInSyncsAndRefreshesTheListsOnClose()
    {
        TW.Reset();
        Backend.Start();
        Backend.Post("/register/", "facebookId=f1&paradoxId=" + Guid.NewGuid());
        TavernManageFriends screen = OpenManageFriends(TW.Tavern());
        TavernUserList friends = TW.F<TavernUserList>(screen, "_friendList");
        GameObject button = TW.F<GameObject>(friends, "_facebookButton");
        Assert.True(button.active);
        button.SendMessage("OnClick");
        Assert.Equal(FacebookOption.OptIn, TW.Profile.FacebookSettings);
        FacebookWindowGUI window = UnityEngine.Object.FindObjectOfType<FacebookWindowGUI>();
        Host.Run(0.5f);
        Assert.Equal("facebook_friends_added", TW.F<UILabel>(window, "_resultLabel").text);
        Assert.Empty(TW.Items(friends));
        window.SendMessage("GUI_OK");
        Assert.False(window.Active);
        Assert.Equal("Ann", TW.Items(friends).Single().Buddy.Nick);
        Assert.False(button.active);
    }

    [Fact]
    public void Multiplayer_IntroShowsNickVersionAndTheNetworkTest()
    {
        TW.Reset();
        Tavern tavern = TW.Tavern();
        tavern.NewVersionExists = true;
        tavern.Show();
        TavernMultiplayer screen = TW.Screen<TavernMultiplayer>(tavern);
        Assert.Equal("Mage", TW.F<UILabel>(screen, "_loggedInAsLabel").text);
        UILabel version = TW.F<UILabel>(screen, "_newVersionLabel");
        Assert.Equal("!! Version 1.0 !!", version.text);
        Assert.Equal(Color.red, version.color);
        Host.ConnectionTestResult = ConnectionTesterStatus.LimitedNATPunchthroughSymmetric;
        screen.SendMessage("GUI_Nat");
        Host.Run(0.1f);
        Assert.Equal("NATstatusLimited", TW.F<UISlicedSprite>(screen, "_natSymbol").spriteName);
        Assert.Equal("Tavern_Nat_Limited", TW.F<UILabel>(UnityEngine.Object.FindObjectOfType<NatMenuGui>(), "_statusLabel").text);
    }

    [Fact]
    public void Multiplayer_LastJoinedGameFoundOffersARejoin()
    {
        TW.Reset();
        AccountId host = new AccountId(Guid.NewGuid());
        TW.Profile.LastJoinedHost = host;
        Client.KnownGames.Add(new HostData { Host = host, GameVersion = Services.GameVersion });
        Tavern tavern = TW.Tavern();
        OpenManageFriends(tavern);
        tavern.SendMessage("GUI_Back");
        Host.Run(0.1f);
        FoundGameGUI found = UnityEngine.Object.FindObjectOfType<FoundGameGUI>();
        found.SendMessage("GUI_YES");
        TavernMultiplayer screen = TW.Screen<TavernMultiplayer>(tavern);
        Assert.Equal(TavernState.JoinCreate, tavern.State);
        Assert.Equal(TavernMultiplayer.MultiplayerType.Previously, screen.Type);
        Assert.NotNull(screen.LastJoinedGame);
        Assert.False(found.gameObject.active);
    }

    [Fact]
    public void Multiplayer_LookupWithABadTokenShowsTheErrorAndLogsOut()
    {
        TW.Reset();
        TW.Profile.LastJoinedHost = new AccountId(Guid.NewGuid());
        Tavern tavern = TW.Tavern();
        OpenManageFriends(tavern);
        Services.PlayerAccount.Logout();
        tavern.SendMessage("GUI_Back");
        Host.Run(0.1f);
        Assert.Equal(TavernState.Login, tavern.State);
        Assert.Equal(new[] { "Network_Error_BadToken" }, TW.Messages());
    }

    [Fact]
    public void Multiplayer_AsksForTheNameThenForFacebook()
    {
        TW.Reset(null);
        TW.Profile.FacebookSettings = FacebookOption.None;
        Tavern tavern = TW.Tavern();
        tavern.Show();
        EnterNameGui names = UnityEngine.Object.FindObjectOfType<EnterNameGui>();
        Assert.Null(UnityEngine.Object.FindObjectOfType<FacebookWindowGUI>());
        TW.F<UIInput>(names, "_input").text = " Zed ";
        names.SendMessage("GUI_OK");
        Assert.False(names.Active);
        Assert.Equal("Zed", TW.Profile.LastUsedNick);
        Assert.Equal("Zed", TW.F<UILabel>(TW.Screen<TavernMultiplayer>(tavern), "_loggedInAsLabel").text);
        FacebookWindowGUI window = UnityEngine.Object.FindObjectOfType<FacebookWindowGUI>();
        window.SendMessage("GUI_NO");
        Assert.False(window.Active);
        Assert.Equal(FacebookOption.OptOut, TW.Profile.FacebookSettings);
    }

    [Fact]
    public void Multiplayer_MenuButtons()
    {
        TW.Reset();
        Tavern tavern = TW.Tavern();
        TavernMultiplayer screen = TW.Screen<TavernMultiplayer>(tavern);
        bool closed = false;
        tavern.OnCloseTavern += () => closed = true;
        tavern.Show();
        screen.SendMessage("GUI_QuickPlay");
        Assert.Equal(TavernState.JoinCreate, tavern.State);
        Assert.Equal(TavernMultiplayer.MultiplayerType.QuickPlay, screen.Type);
        tavern.ChangeTo(TavernState.Multiplayer);
        screen.SendMessage("GUI_CreateGame");
        Assert.Equal(TavernMultiplayer.MultiplayerType.CreateServer, screen.Type);
        tavern.ChangeTo(TavernState.Multiplayer);
        screen.SendMessage("GUI_PlayWithFriends");
        Assert.Equal(TavernState.PlayWithFriends, tavern.State);
        tavern.ChangeTo(TavernState.Multiplayer);
        screen.SendMessage("GUI_Update");
        Assert.Single(Host.OpenedUrls);
        tavern.SendMessage("GUI_Back");
        Assert.True(closed);
        Assert.False(tavern.gameObject.active);
        tavern.Show();
        screen.SendMessage("GUI_Logout");
        Assert.Equal(TavernState.Login, tavern.State);
        Assert.False(Services.PlayerAccount.LoggedIn);
    }
}
