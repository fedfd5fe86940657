using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using MagickaServerUtil;
using UnityEngine;
using Xunit;
using static TW;

// The friend backend on a free port; the stand-in's Facebook user has friends Olle, Karl and Nils.
internal static class Backend
{
    /// <summary>
    /// Chosen once per test run, so the address the module initializer publishes and the port the
    /// backend listens on always agree.
    /// </summary>
    private static readonly string Url = "http://127.0.0.1:" + FreePort();

    // FacebookIntegration reads the address once, when its first instance is made.
    [ModuleInitializer]
    internal static void SetAddress() => Environment.SetEnvironmentVariable("FRIEND_BACKEND_URL", Url);

    internal static void Start()
    {
        // Stopping first replaces a backend that another test left running on the same port.
        FriendBackend.Stop();
        FriendBackend.Start(new Uri(Url).Port);
    }

    /// <summary>
    /// The "10000" prefix makes 15-digit ids: "0000000001" becomes 100000000000001.
    /// </summary>
    internal static void Register(string facebookId, Guid id) => Post("/register/", "facebookId=10000" + facebookId + "&paradoxId=" + id);

    internal static string Post(string path, string form) => new HttpClient().PostAsync(Url + path, new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded")).Result.Content.ReadAsStringAsync().Result;

    private static int FreePort()
    {
        // Port 0 lets the system pick a free port; the listener is stopped at once so the backend
        // can bind it.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}

public class ChatAndSyncTests
{
    private static string[] Lines(WorldChatGui chat)
    {
        Transform lines = F<UIGrid>(chat, "_textHolder").transform;
        // Label texts in child order, oldest line first.
        return Enumerable.Range(0, lines.childCount).Select(i => lines.GetChild(i).GetComponent<UILabel>().text).ToArray();
    }

    [Fact]
    public void Chat_SendsReceivesWrapsKeepsTheNewestLinesAndFades()
    {
        Reset();
        GameObject p = Host.CreatePrefab("chat");
        Chat(p);
        WorldChatGui chat = Live<WorldChatGui>(p);
        Host.Step();
        UIInput input = F<UIInput>(chat, "_input");
        input.text = "hi";
        chat.SendMessage("GUI_InputSubmit");
        // Offline the own name is white; once connected it is red.
        Assert.Equal(new[] { " [FFFFFF]Mage:[-] hi" }, Lines(chat));
        // Submitting clears the field back to its "Say" prompt.
        Assert.Equal("Say", input.text);
        NetworkView view = Connect();
        input.text = "yo";
        chat.SendMessage("GUI_InputSubmit");
        // Once connected, the text also goes out as a Chat RPC.
        Assert.True(Sent("Chat", "yo"));
        Assert.Equal(" [FF0000]Mage:[-] yo", Lines(chat)[1]);
        // Colour tags have no width: the name and 18 letters fit in one line.
        Host.DeliverRpc(view, "Chat", 0, new string('w', 18));
        Assert.Equal(" [FFFFFF]Host:[-] " + new string('w', 18), Lines(chat)[2]);
        Host.DeliverRpc(view, "Chat", 0, new string('w', 30) + " end");
        // 24 characters a line: the name, the long word in two pieces, " end"; only 3 lines stay.
        Assert.Equal(new[] { new string('w', 23) + "-", "wwwwwww", " end" }, Lines(chat));
        // Half faded 7.5 s after the last line arrived.
        Host.Run(7.5f);
        Assert.Equal(0.5f, F<UIGrid>(chat, "_textHolder").transform.GetChild(0).GetComponent<UILabel>().color.a, 2);
        // Steps one at a time, so the check below sees the first step in which any line is gone.
        while (Lines(chat).Length == 3)
        {
            Host.Step();
        }
        // Lines that expire together go in the same step.
        Assert.Empty(Lines(chat));
    }

    [Fact]
    public void Sync_AddsRegisteredFriendsKeepsTrustedAndBlockedAndFailsWithoutBackend()
    {
        Reset();
        Backend.Start();
        Guid ann = Guid.NewGuid(), bob = Guid.NewGuid();
        Backend.Register("0000000001", ann);
        Backend.Register("5199810030", bob);
        // An id with no buddy yet: the one friend this sync adds.
        Backend.Register("5201890002", Guid.NewGuid());
        Profile.AddToFriends(Buddy("Guy"));
        // A known friend and a blocked player are renamed by the sync, but they stay on their
        // lists and are not counted as added.
        Profile.AddToFriends(Buddy("Old Ann", true, ann));
        Profile.AddToBlacklist(Buddy("Old Bob", true, bob));
        FacebookIntegration facebook = new GameObject().AddComponent<FacebookIntegration>();
        facebook.SyncFriends();
        // Cancelled once the friends are in, while the own id is fetched: that id is not sent.
        while (facebook.NumFriendsAdded == 0)
        {
            Host.Step();
        }
        facebook.Cancel();
        Host.Run(0.5f);
        // Cancelled after the friends are in, the sync still ends with a result of 1.
        Assert.Equal(1, facebook.Result);
        Assert.Equal(1, facebook.NumFriendsAdded);
        Assert.Equal(new[] { "Guy", "Nils Exempel", "Olle Testsson" }, Profile.GetFriendlyBuddies().Select(b => b.Nick).OrderBy(n => n));
        Assert.Equal("Karl Provsson", Profile.GetBlacklistedBuddies().Single(b => b.Id.Id == bob && b.FacebookFriend).Nick);
        // Empty: the cancelled sync never sent the own id.
        Assert.Equal("", Backend.Post("/access/", "facebookIds[0]=100000000000002"));
        facebook.SyncFriends();
        Host.Run(0.5f);
        // A sync that is not cancelled sends the own id, so a lookup of it now returns the own
        // account.
        Assert.Equal("100000000000002," + Profile.Buddy.Id.Id, Backend.Post("/access/", "facebookIds[0]=100000000000002"));
        Profile.ClearAllFacebookFriends();
        // Cancelled before anything arrives: no Facebook friend comes back, and only "Guy", added
        // by hand, is left.
        facebook.SyncFriends();
        facebook.Cancel();
        Host.Run(0.5f);
        Assert.Equal(new[] { "Guy" }, Profile.GetFriendlyBuddies().Select(b => b.Nick));
        FriendBackend.Stop();
        // With the backend down, the sync fails with -1 and an error text id.
        facebook.SyncFriends();
        Host.Run(0.5f);
        Assert.Equal(-1, facebook.Result);
        Assert.Equal("facebook_error_backend", facebook.LatestError);
    }

    // Per player: index, progress along the track, dead flag.
    private static byte[] Status(params float[] v)
    {
        MemoryStream stream = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(stream);
        // A count byte, then 6 bytes per player (byte, 4-byte float, byte): three players make 19
        // bytes.
        writer.Write((byte)(v.Length / 3));
        for (int i = 0; i < v.Length; i += 3)
        {
            writer.Write((byte)v[i]);
            writer.Write(v[i + 1]);
            writer.Write((byte)v[i + 2]);
        }
        return stream.ToArray();
    }

    [Fact]
    public void Waiting_ShowsPlayersPollsMovesWizardsFollowsUsersAndBackLeaves()
    {
        Reset();
        GameObject p = Host.CreatePrefab("tavern"), w = Go(p), r = Go(w), chat = Go(r), end = Go(r);
        TavernLobbyPreview preview = Preview();
        Animation clips = preview.Wizard.gameObject.AddComponent<Animation>();
        Array.ForEach(new[] { "Idle", "Move", "Die" }, c => clips.AddClip(new AnimationClip(), c));
        end.transform.localPosition = new Vector3(10f, 0f, 0f);
        TavernMultiplayerWaiting screen = Add<TavernMultiplayerWaiting>(w, "_root", r.transform, "_headerTextId", "Tavern_MultiplayerWaiting_Header", "_tavernLobbyPreviewPrefab", preview, "_playerPreviewPositions", new Vector2[4], "_chat", Add<TavernLobbyChat>(chat, "_chat", Chat(chat)), "_stagePreviewStart", r.transform, "_stagePreviewEnd", end.transform);
        Tavern tavern = WithScreens(screen);
        NetworkView view = Connect();
        tavern.ChangeTo(TavernState.MultiplayerWaiting);
        TavernLobbyPreview[] previews = F<TavernLobbyPreview[]>(tavern.GetComponentsInChildren<TavernMultiplayerWaiting>()[0], "playerPreviews");
        Func<int, float> x = i => previews[i].Wizard.transform.position.x;
        Assert.Equal("Host", F<UILabel>(previews[0], "_nameLabel").text);
        // Only the host's slot and the own player's slot are shown.
        Assert.Equal(new[] { true, true, false, false }, previews.Select(v => v.gameObject.active));
        Assert.True(Sent("Chat", "Tavern_MultiplayerWaiting_NewPlayerJoined"));
        Host.Step();
        Assert.True(Sent("SimpleEvent", "multiWaitRequest"));
        // Index 7 is past the slots: skipped, and the player after it still read right.
        Host.DeliverRpc(view, "DataEvent", "multiWaitStatus", Status(0, 0.5f, 0, 7, 0.9f, 0, 1, 0.25f, 1));
        // Position is progress along the track from x 0 to 10: 0.5 gives 5, 0.25 gives 2.5.
        Assert.Equal(5f, x(0), 3);
        Assert.Equal(2.5f, x(1), 3);
        Host.DeliverRpc(view, "DataEvent", "multiWaitStatus", Status(0, 1f, 0, 1, 1f, 1));
        Host.Run(0.5f);
        // The wizard walks toward 10 rather than jumping: from 5 to 5.5 in 0.5 s.
        Assert.Equal(5.5f, x(0), 1);
        // A dead player stays where it died.
        Assert.Equal(2.5f, x(1), 3);
        // Each clone plays its own copies of the prefab's clips.
        Assert.True(previews[0].Wizard.animation["Move"].enabled);
        Assert.True(previews[1].Wizard.animation["Die"].enabled);
        // A joining player takes the next slot; leaving hides that slot again.
        Host.DeliverRpc(view, "UserJoined", 2, Guid.NewGuid().ToString(), "Cid", "");
        Assert.Equal("Cid", F<UILabel>(previews[2], "_nameLabel").text);
        Host.DeliverRpc(view, "UserLeft", 2);
        Assert.False(previews[2].gameObject.active);
        // Losing the connection shows one message and drops back to the multiplayer screen.
        Services.NetworkManager.SendMessage("OnDisconnectedFromServer", NetworkDisconnection.LostConnection);
        Assert.Equal(new[] { "Network_ConnectionError_LostConnection" }, Messages());
        Assert.Equal(TavernState.Multiplayer, tavern.State);
        Connect();
        tavern.ChangeTo(TavernState.MultiplayerWaiting);
        Profile.LastJoinedHost = new AccountId(Guid.NewGuid());
        // Back tells the others, closes the network and forgets the last host, with no further
        // message.
        tavern.SendMessage("GUI_Back");
        Assert.True(Sent("Chat", "Tavern_MultiplayerWaiting_NewPlayerLeft"));
        Assert.True(Sent("UserLeft", 1));
        Assert.False(Services.NetworkManager.NetworkInUse);
        Assert.Equal(AccountId.Invalid, Profile.LastJoinedHost);
        Assert.Single(Messages());
    }

    [Fact]
    public void WaitForPlayers_ListsPlayersCountsDownAndFiresOnDoneOnce()
    {
        Reset();
        Services.StaticDatabase = new StaticDatabase();
        Guid cid = Guid.NewGuid();
        Profile.AddToFriends(Buddy("Cidney", true, cid));
        GameObject p = Host.CreatePrefab("wait"), grid = Go(p), item = Go(grid);
        Label(item);
        Add<UISprite>(Go(item)).gameObject.AddComponent<ConfigSprite>();
        Go(item).AddComponent<AnimationActivator>();
        Add<WaitForPlayersGui>(p, "_playerList", grid.AddComponent<UIGrid>(), "_listItemPrototype", item, "_waitTime", 1f, "_progressBar", p.transform, "_networkColors", new[] { Color.white, Color.green, Color.blue, Color.black });
        WaitForPlayersGui gui = Live<WaitForPlayersGui>(p);
        // Cid joins before Activate, so the list is built with both players.
        Host.DeliverRpc(Connect(), "UserJoined", 2, cid.ToString(), "Cid", "Robe");
        int done = 0;
        gui.OnDone += () => done++;
        gui.Activate();
        UILabel[] labels = gui.GetComponentsInChildren<UILabel>();
        Assert.Equal(new[] { "Mage", "Cid" }, labels.Select(l => l.text));
        // The own name takes the network colour for index 1; a Facebook friend's name takes the
        // Facebook colour instead.
        Assert.Equal(new[] { Color.green, Utility.FacebookColor }, labels.Select(l => l.color));
        // The robe name is lowercased for the sprite.
        Assert.Equal("robe", gui.GetComponentsInChildren<UISprite>()[1].spriteName);
        // Player 3 has no row and is ignored; player 2 shows only Cid's ready mark.
        gui.PlayerReady(3);
        gui.PlayerReady(2);
        Assert.Equal(new[] { false, true }, gui.GetComponentsInChildren<AnimationActivator>().Select(a => a.Visible));
        // Well past the 1 s wait, OnDone has still fired just once.
        Host.Run(2.5f);
        Assert.Equal(1, done);
        Assert.Equal(1f, gui.transform.localScale.x);
    }
}
