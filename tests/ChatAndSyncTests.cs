using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using MagickaServer.Client.Implementation;
using MagickaServer.Client.Interfaces;
using MagickaServerUtil;
using UnityEngine;
using Xunit;

/// <summary>
/// The friend backend on a free 127.0.0.1 port; the signed-in Facebook user "me" has friends f1-f4.
/// </summary>
internal static class Backend
{
    private static readonly string Url = "http://127.0.0.1:" + FreePort();

    internal static void Start()
    {
        string data = Path.Combine(Path.GetTempPath(), "tavern-facebook.json");
        File.WriteAllText(data, "{\"user\":{\"id\":\"me\"},\"friends\":[{\"id\":\"f1\",\"name\":\"Ann\"},{\"id\":\"f2\",\"name\":\"Bob\"},{\"id\":\"f3\",\"name\":\"Cid\"},{\"id\":\"f4\",\"name\":\"Dan\"}]}");
        Environment.SetEnvironmentVariable("FACEBOOK_DATA", data);
        Environment.SetEnvironmentVariable("FRIEND_BACKEND_URL", Url);
        FriendBackend.Stop();
        FriendBackend.Start(new Uri(Url).Port);
    }

    internal static string Post(string path, string form)
    {
        using (HttpClient http = new HttpClient())
        {
            return http.PostAsync(Url + path, new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded")).Result.Content.ReadAsStringAsync().Result;
        }
    }

    private static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}

public class ChatAndSyncTests
{
    private static WorldChatGui NewChat()
    {
        GameObject p = Host.CreatePrefab("chat");
        TW.Chat(p);
        return TW.Live<WorldChatGui>(p);
    }

    private static UILabel[] Lines(WorldChatGui chat)
    {
        Transform lines = TW.F<UIGrid>(chat, "_textHolder").transform;
        return Enumerable.Range(0, lines.childCount).Select(i => lines.GetChild(i).GetComponent<UILabel>()).ToArray();
    }

    private static IBuddy FacebookBuddy(Guid id, string nick)
    {
        return Buddy.CreateBuddy(new AccountId(id), nick, true, false, null);
    }

    [Fact]
    public void Chat_OfflineShowsAtOnceOnlineGoesThroughTheNetwork()
    {
        TW.Reset();
        WorldChatGui chat = NewChat();
        UIInput input = TW.F<UIInput>(chat, "_input");
        input.text = "hi";
        chat.SendMessage("GUI_InputSubmit");
        Assert.Equal("Say", input.text);
        NetworkView view = TW.Connect();
        input.text = "yo";
        chat.SendMessage("GUI_InputSubmit");
        Assert.Contains(Host.SentRpcs, r => r.Name == "Chat" && (string)r.Args[1] == "yo");
        Host.DeliverRpc(view, "Chat", 0, "hello");
        Assert.Equal(new[] { " [FFFFFF]Mage:[-] hi", " [FFFFFF]Mage:[-] yo", " [FFFFFF]Host:[-] hello" }, Lines(chat).Select(l => l.text));
    }

    [Fact]
    public void Chat_WrapsSplitsLongWordsKeepsTheNewestLinesAndFades()
    {
        TW.Reset();
        WorldChatGui chat = NewChat();
        Host.Step();
        // Lines hold 24 characters: the name, the long word in two pieces, "end"; the oldest goes.
        Services.NetworkManager.SendChatMessage(new string('w', 30) + " end");
        Assert.Equal(new[] { new string('w', 23) + "-", new string('w', 7), " end" }, Lines(chat).Select(l => l.text));
        Host.Run(7.5f);
        Assert.Equal(0.5f, Lines(chat)[0].color.a, 2);
        Host.Run(1f);
        Assert.Empty(Lines(chat));
        Assert.False(chat.enabled);
    }

    [Fact]
    public void Sync_RegisteredFriendsBecomeBuddiesWhileTrustedAndBlockedKeepTheirList()
    {
        TW.Reset();
        Backend.Start();
        Guid ann = Guid.NewGuid(), bob = Guid.NewGuid(), cid = Guid.NewGuid();
        Backend.Post("/register/", "facebookId=f1&paradoxId=" + ann);
        Backend.Post("/register/", "facebookId=f2&paradoxId=" + bob);
        Backend.Post("/register/", "facebookId=f3&paradoxId=" + cid);
        TW.Profile.AddToFriends(TW.Buddy("Guy"));
        TW.Profile.AddToFriends(FacebookBuddy(ann, "Old Ann"));
        TW.Profile.AddToBlacklist(FacebookBuddy(bob, "Old Bob"));
        FacebookIntegration facebook = new GameObject("facebook").AddComponent<FacebookIntegration>();
        facebook.SyncFriends();
        Host.Run(0.5f);
        Assert.Equal(1, facebook.Result);
        Assert.Equal(1, facebook.NumFriendsAdded);
        Assert.Equal(new[] { "Ann", "Cid", "Guy" }, TW.Profile.GetFriendlyBuddies().Select(b => b.Nick).OrderBy(n => n));
        Assert.Equal(new[] { bob }, TW.Profile.GetBlacklistedBuddies().Select(b => b.Id.Id));
        Assert.Equal("me," + TW.Profile.Buddy.Id.Id, Backend.Post("/access/", "facebookIds[0]=me"));
    }

    [Fact]
    public void Sync_FailsWhenTheBackendIsDownAndCancelStopsIt()
    {
        TW.Reset();
        Backend.Start();
        FriendBackend.Stop();
        FacebookIntegration facebook = new GameObject("facebook").AddComponent<FacebookIntegration>();
        facebook.SyncFriends();
        Host.Run(0.5f);
        Assert.Equal(-1, facebook.Result);
        Assert.Equal("facebook_error_backend", facebook.LatestError);
        Backend.Start();
        Backend.Post("/register/", "facebookId=f1&paradoxId=" + Guid.NewGuid());
        facebook.SyncFriends();
        facebook.Cancel();
        Host.Run(0.5f);
        Assert.Equal(0, facebook.NumFriendsAdded);
        Assert.Empty(TW.Profile.GetFriendlyBuddies());
    }

    private static TavernMultiplayerWaiting Waiting(out Tavern tavern)
    {
        GameObject p = Host.CreatePrefab("tavern");
        GameObject w = TW.Go("waiting", p), r = TW.Go("root", w), chat = TW.Go("chat", r), end = TW.Go("end", r);
        end.transform.localPosition = new Vector3(10f, 0f, 0f);
        TW.Add<TavernMultiplayerWaiting>(w, "_root", r.transform, "_headerTextId", "Tavern_MultiplayerWaiting_Header", "_tavernLobbyPreviewPrefab", TW.PreviewPrefab(), "_playerPreviewPositions", new Vector2[4], "_chat", TW.Add<TavernLobbyChat>(chat, "_chat", TW.Chat(chat)), "_stagePreviewStart", TW.Go("start", r).transform, "_stagePreviewEnd", end.transform);
        tavern = TW.WithScreens(w.GetComponent<TavernScreen>());
        return TW.Screen<TavernMultiplayerWaiting>(tavern);
    }

    /// <summary>
    /// A status packet: per player its index, progress and dead flag.
    /// </summary>
    private static byte[] Status(params float[] v)
    {
        MemoryStream stream = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(stream);
        writer.Write((byte)(v.Length / 3));
        for (int i = 0; i < v.Length; i += 3)
        {
            writer.Write((byte)v[i]);
            writer.Write(v[i + 1]);
            writer.Write((byte)v[i + 2]);
        }
        return stream.ToArray();
    }

    private static float X(TavernLobbyPreview preview)
    {
        return preview.Wizard.transform.position.x;
    }

    [Fact]
    public void Waiting_ShowsThePlayersPollsAndMovesWizardsFromStatusPackets()
    {
        TW.Reset();
        Tavern tavern;
        TavernMultiplayerWaiting screen = Waiting(out tavern);
        NetworkView view = TW.Connect();
        tavern.ChangeTo(TavernState.MultiplayerWaiting);
        TavernLobbyPreview[] previews = TW.F<TavernLobbyPreview[]>(screen, "playerPreviews");
        Assert.Equal("Host", TW.F<UILabel>(previews[0], "_nameLabel").text);
        Assert.Equal(new[] { true, true, false, false }, previews.Select(p => p.gameObject.active));
        Assert.Contains(Host.SentRpcs, r => r.Name == "Chat" && (string)r.Args[1] == "Tavern_MultiplayerWaiting_NewPlayerJoined");
        Host.Step();
        Assert.Contains(Host.SentRpcs, r => r.Name == "SimpleEvent" && (string)r.Args[0] == "multiWaitRequest");
        // Index 7 is past the slots: skipped, and the player after it is still read right.
        Host.DeliverRpc(view, "DataEvent", "multiWaitStatus", Status(0, 0.5f, 0, 7, 0.9f, 0, 1, 0.25f, 1));
        Assert.Equal(5f, X(previews[0]), 3);
        Assert.Equal(2.5f, X(previews[1]), 3);
        Host.DeliverRpc(view, "DataEvent", "multiWaitStatus", Status(0, 1f, 0, 1, 1f, 1));
        Host.Run(0.5f);
        Assert.Equal(5.5f, X(previews[0]), 1);
        Assert.Equal(2.5f, X(previews[1]), 3);
    }

    [Fact]
    public void Waiting_FollowsJoinsLeavesAndDisconnectsAndBackLeavesTheGame()
    {
        TW.Reset();
        Tavern tavern;
        TavernMultiplayerWaiting screen = Waiting(out tavern);
        NetworkView view = TW.Connect();
        tavern.ChangeTo(TavernState.MultiplayerWaiting);
        TavernLobbyPreview cid = TW.F<TavernLobbyPreview[]>(screen, "playerPreviews")[2];
        Host.DeliverRpc(view, "UserJoined", 2, Guid.NewGuid().ToString(), "Cid", "");
        Assert.Equal("Cid", TW.F<UILabel>(cid, "_nameLabel").text);
        Host.DeliverRpc(view, "UserLeft", 2);
        Assert.False(cid.gameObject.active);
        TW.Profile.LastJoinedHost = new AccountId(Guid.NewGuid());
        tavern.SendMessage("GUI_Back");
        Assert.Contains(Host.SentRpcs, r => r.Name == "Chat" && (string)r.Args[1] == "Tavern_MultiplayerWaiting_NewPlayerLeft");
        Assert.Contains(Host.SentRpcs, r => r.Name == "UserLeft" && (int)r.Args[0] == 1);
        Assert.False(Services.NetworkManager.NetworkInUse);
        Assert.Equal(TavernState.Multiplayer, tavern.State);
        Assert.Equal(AccountId.Invalid, TW.Profile.LastJoinedHost);
        Assert.Empty(TW.Messages());
        TW.Connect();
        tavern.ChangeTo(TavernState.MultiplayerWaiting);
        Services.NetworkManager.SendMessage("OnDisconnectedFromServer", NetworkDisconnection.LostConnection);
        Assert.Equal(new[] { "Network_ConnectionError_LostConnection" }, TW.Messages());
        Assert.Equal(TavernState.Multiplayer, tavern.State);
    }

    [Fact]
    public void WaitForPlayers_ListsPlayersCountsDownAndFiresOnDoneOnce()
    {
        TW.Reset();
        Services.StaticDatabase = new StaticDatabase();
        Guid cid = Guid.NewGuid();
        TW.Profile.AddToFriends(FacebookBuddy(cid, "Cidney"));
        GameObject p = Host.CreatePrefab("wait");
        UIGrid grid = TW.Add<UIGrid>(TW.Go("grid", p));
        GameObject item = TW.Go("item", grid.gameObject);
        TW.Label(item);
        GameObject robe = TW.Go("robe", item);
        robe.AddComponent<UISprite>();
        robe.AddComponent<ConfigSprite>();
        TW.Go("ready", item).AddComponent<AnimationActivator>();
        Transform bar = TW.Go("bar", p).transform;
        TW.Add<WaitForPlayersGui>(p, "_playerList", grid, "_listItemPrototype", item, "_waitTime", 1f, "_progressBar", bar, "_networkColors", new[] { Color.white, Color.green, Color.blue, Color.black });
        WaitForPlayersGui gui = TW.Live<WaitForPlayersGui>(p);
        NetworkView view = TW.Connect();
        Host.DeliverRpc(view, "UserJoined", 2, cid.ToString(), "Cid", "Robe");
        int done = 0;
        gui.OnDone += () => done++;
        gui.Activate();
        UILabel[] labels = gui.GetComponentsInChildren<UILabel>();
        Assert.Equal(new[] { "Mage", "Cid" }, labels.Select(l => l.text));
        Assert.Equal(new[] { Color.green, Utility.FacebookColor }, labels.Select(l => l.color));
        Assert.Equal("robe", gui.GetComponentsInChildren<UISprite>()[1].spriteName);
        gui.PlayerReady(3);
        gui.PlayerReady(2);
        Assert.Equal(new[] { false, true }, gui.GetComponentsInChildren<AnimationActivator>().Select(a => a.Visible));
        Host.Run(1.5f);
        Host.Run(1f);
        Assert.Equal(1, done);
        Assert.Equal(1f, TW.F<Transform>(gui, "_progressBar").localScale.x);
    }
}
