/*
 * Tracks up to four players of a Unity-networked game in slots, with the server in slot 0, and
 * relays chat and named events as RPCs to the other peers. Unity's server-start, connect and
 * disconnect messages reset the slot table and set the mode. A connecting client sends Hello; the
 * server picks a free slot and broadcasts UserJoined for every player, and each client learns its
 * own slot when its own id comes back. A separate path runs Unity's connection tester and turns
 * its status into a NATHealth.
 */
using System;
using System.Collections.Generic;
using MagickaServer.Client.Implementation;
using MagickaServer.Client.Interfaces;
using MagickaServerUtil;
using UnityEngine;

/// <summary>
/// The network game's players, chat and named events, sent as RPCs through this object's
/// NetworkView. Offline until Unity reports a started server or a connection.
/// </summary>
public class NetworkManager : MonoBehaviour
{
    /// <summary>
    /// Slot 0 belongs to the server, so at most three clients get a slot.
    /// </summary>
    public const int MaxUsers = 4;

    private enum Mode
    {
        Offline,
        Server,
        Client
    }

    private Mode mode;

    /// <summary>
    /// Slot of the local player: 0 for the server and while offline, and -1 for a client until the
    /// server's UserJoined names its slot.
    /// </summary>
    private int localIndex;

    /// <summary>
    /// Holds remote players only; the local player's slot stays null here and is answered by
    /// LocalUserId instead.
    /// </summary>
    private NetworkUserId[] users = new NetworkUserId[MaxUsers];

    private Dictionary<string, Action<byte[], NetworkMessageInfo>> dataEvents = new Dictionary<string, Action<byte[], NetworkMessageInfo>>();

    private Dictionary<string, Action<string, NetworkMessageInfo>> simpleEvents = new Dictionary<string, Action<string, NetworkMessageInfo>>();

    public event Action<NetworkDisconnection> DisconnectedFromServer;

    public event Action<NetworkUserId> UserConnected;

    public event Action<NetworkUserId> UserDisconnected;

    public event Action<string, NetworkUserId> ChatMessageReceived;

    public bool NetworkInUse { get { return mode != Mode.Offline; } }

    public bool IsClient { get { return mode == Mode.Client; } }

    public bool IsServer { get { return mode == Mode.Server; } }

    public bool IsServerOrSingle { get { return mode != Mode.Client; } }

    public bool TestingConnection { get; private set; }

    public NATHealth NatHealth { get; private set; }

    /// <summary>
    /// Counts remote players only, since the local player is never stored in users; a server with
    /// no clients reports 0.
    /// </summary>
    public int ConnectedUserCount
    {
        get
        {
            int count = 0;
            foreach (NetworkUserId user in users)
            {
                if (user != null)
                {
                    count++;
                }
            }
            return count;
        }
    }

    /// <summary>
    /// Null while a client waits for the server to give it a slot.
    /// </summary>
    public NetworkUserId LocalUserId
    {
        get
        {
            return localIndex < 0 ? null : new NetworkUserId(localIndex, Services.LocalProfile);
        }
    }

    public NetworkUserId ServerUserId
    {
        get
        {
            // On the server this is the local player; on a client it is the entry made from the
            // server's UserJoined for slot 0.
            return GetUserId(0);
        }
    }

    private void Awake()
    {
        // Sending RPCs needs a NetworkView on this object, so one is added if none is attached.
        if (networkView == null)
        {
            gameObject.AddComponent<NetworkView>();
        }
    }

    public NetworkUserId GetUserId(int index)
    {
        // Checked first because the local slot is not stored in users. On a client still waiting
        // for a slot, an index of -1 matches localIndex and returns null.
        if (index == localIndex)
        {
            return LocalUserId;
        }
        return index >= 0 && index < MaxUsers ? users[index] : null;
    }

    public void RegisterDataEvent(string name, Action<byte[], NetworkMessageInfo> handler)
    {
        Combine(dataEvents, name, handler, true);
    }

    public void UnregisterDataEvent(string name, Action<byte[], NetworkMessageInfo> handler)
    {
        Combine(dataEvents, name, handler, false);
    }

    public void RegisterSimpleEvent(string name, Action<string, NetworkMessageInfo> handler)
    {
        Combine(simpleEvents, name, handler, true);
    }

    public void UnregisterSimpleEvent(string name, Action<string, NetworkMessageInfo> handler)
    {
        Combine(simpleEvents, name, handler, false);
    }

    public void SendDataEvent(string name, byte[] data)
    {
        Send("DataEvent", name, data);
    }

    public void SendSimpleEvent(string name, string data)
    {
        Send("SimpleEvent", name, data);
    }

    /// <summary>
    /// The sender sees its own line too, as the others do.
    /// </summary>
    public void SendChatMessage(string message)
    {
        // Send reaches only the other peers, so this local call is what shows the line to the
        // sender.
        Send("Chat", localIndex, message);
        Chat(localIndex, message);
    }

    public void StopClient(MagickaServerUtil.Error reason)
    {
        if (!NetworkInUse)
        {
            return;
        }
        Debug.Log("NetworkManager.StopClient: " + reason);
        // Tells the peers that this slot is free, then clears local state as if Unity had reported
        // the disconnect, which also raises DisconnectedFromServer.
        Send("UserLeft", localIndex);
        OnDisconnectedFromServer(NetworkDisconnection.Disconnected);
    }

    public void TestNetworkConnection()
    {
        // Passing true forces a fresh test; Update then checks the tester every frame until its
        // status leaves Undetermined.
        Network.TestConnection(true);
        TestingConnection = true;
    }

    private void Update()
    {
        if (!TestingConnection)
        {
            return;
        }
        ConnectionTesterStatus status = Network.TestConnection();
        if (status == ConnectionTesterStatus.Undetermined)
        {
            return;
        }
        TestingConnection = false;
        // Error maps to Unknown, a blocked public port to Bad, both limited punchthrough statuses
        // to Limited, and every other determined status to Good.
        switch (status)
        {
            case ConnectionTesterStatus.Error:
                NatHealth = NATHealth.Unknown;
                break;
            case ConnectionTesterStatus.PublicIPPortBlocked:
                NatHealth = NATHealth.Bad;
                break;
            case ConnectionTesterStatus.LimitedNATPunchthroughPortRestricted:
            case ConnectionTesterStatus.LimitedNATPunchthroughSymmetric:
                NatHealth = NATHealth.Limited;
                break;
            default:
                NatHealth = NATHealth.Good;
                break;
        }
    }

    #region Unity network messages
    private void OnServerInitialized()
    {
        Clear(Mode.Server, 0);
    }

    /// <summary>
    /// The client introduces itself; the server answers with every player's UserJoined.
    /// </summary>
    private void OnConnectedToServer()
    {
        // The client holds -1 until its own UserJoined arrives. Hello carries its account id, nick
        // and a comma-joined list of equip names.
        Clear(Mode.Client, -1);
        IBuddy buddy = Services.LocalProfile.Buddy;
        networkView.RPC("Hello", RPCMode.Server, buddy.Id.Id.ToString(), buddy.Nick, EquipNames(Services.LocalProfile));
    }

    private void OnDisconnectedFromServer(NetworkDisconnection info)
    {
        // Offline, the local player goes back to slot 0 and all remote entries are dropped before
        // listeners are told.
        Clear(Mode.Offline, 0);
        if (DisconnectedFromServer != null)
        {
            DisconnectedFromServer(info);
        }
    }
    #endregion

    #region RPCs
    [RPC]
    private void Hello(string id, string nick, string equips)
    {
        // The search starts at index 1 because slot 0 is the server's. When slots 1 to 3 are all
        // taken, the Hello is ignored and the client never gets a slot.
        int index = Array.IndexOf(users, null, 1);
        if (index < 0)
        {
            return;
        }
        // The server records the newcomer locally first, because its own Send reaches only the
        // other peers.
        UserJoined(index, id, nick, equips);
        for (int i = 0; i < MaxUsers; i++)
        {
            // Uses GetUserId so that slot 0 gives the server's own profile. The newcomer receives
            // every player, itself included, and peers that already know a slot skip it.
            NetworkUserId user = GetUserId(i);
            if (user != null)
            {
                IBuddy buddy = user.Profile.Buddy;
                Send("UserJoined", i, buddy.Id.Id.ToString(), buddy.Nick, EquipNames(user.Profile));
            }
        }
    }

    [RPC]
    private void UserJoined(int index, string id, string nick, string equips)
    {
        // A peer recognises its own slot by its account id and never stores itself in users.
        if (id == Services.LocalProfile.Buddy.Id.Id.ToString())
        {
            localIndex = index;
            return;
        }
        // A known player is sent again on every later Hello; these repeats are ignored, so
        // UserConnected fires once per slot.
        if (users[index] != null)
        {
            return;
        }
        users[index] = new NetworkUserId(index, new PeerProfile(id, nick, equips));
        if (UserConnected != null)
        {
            UserConnected(users[index]);
        }
    }

    [RPC]
    private void UserLeft(int index)
    {
        // Read before the slot is cleared so listeners get the leaving player; an empty slot
        // raises nothing.
        NetworkUserId user = users[index];
        users[index] = null;
        if (user != null && UserDisconnected != null)
        {
            UserDisconnected(user);
        }
    }

    [RPC]
    private void Chat(int index, string message)
    {
        if (ChatMessageReceived != null)
        {
            ChatMessageReceived(message, GetUserId(index));
        }
    }

    [RPC]
    private void DataEvent(string name, byte[] data)
    {
        Action<byte[], NetworkMessageInfo> handler;
        // Unregistering the last handler leaves the name mapped to null, which is why handler is
        // checked for null. Names with no entry are dropped without notice.
        if (dataEvents.TryGetValue(name, out handler) && handler != null)
        {
            // Handlers receive a default NetworkMessageInfo, not the one from the sender.
            handler(data, new NetworkMessageInfo());
        }
    }

    [RPC]
    private void SimpleEvent(string name, string data)
    {
        Action<string, NetworkMessageInfo> handler;
        if (simpleEvents.TryGetValue(name, out handler) && handler != null)
        {
            handler(data, new NetworkMessageInfo());
        }
    }
    #endregion

    private void Send(string rpc, params object[] args)
    {
        if (NetworkInUse)
        {
            // When offline, every send does nothing; when online, it goes to every peer except
            // this one.
            networkView.RPC(rpc, RPCMode.Others, args);
        }
    }

    private void Clear(Mode mode, int localIndex)
    {
        this.mode = mode;
        this.localIndex = localIndex;
        users = new NetworkUserId[MaxUsers];
    }

    private static void Combine<T>(Dictionary<string, T> events, string name, T handler, bool add) where T : Delegate
    {
        T current;
        events.TryGetValue(name, out current);
        // Delegate.Combine with a null current value returns the handler itself. Removing a
        // handler that is not in the chain leaves the chain unchanged.
        events[name] = (T)(add ? Delegate.Combine(current, handler) : Delegate.Remove(current, handler));
    }

    private static string EquipNames(IPeerProfile profile)
    {
        List<string> names = new List<string>();
        foreach (ItemIdEquip equip in profile.GetActiveEquips())
        {
            names.Add(equip.name);
        }
        // For example, two equips named a and b give "a,b", and no equips give an empty string,
        // which PeerProfile splits into an empty list.
        return string.Join(",", names.ToArray());
    }

    /// <summary>
    /// What a peer sent of its profile: its buddy and its equips.
    /// </summary>
    private class PeerProfile : IPeerProfile
    {
        private readonly IBuddy buddy;

        private readonly List<ItemIdEquip> equips = new List<ItemIdEquip>();

        public PeerProfile(string id, string nick, string equipNames)
        {
            buddy = Buddy.CreateBuddy(new AccountId(new Guid(id)), nick, false, false, null);
            foreach (string name in equipNames.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Each name is looked up in the static database and cast to an equip, keeping the
                // order the sender used.
                equips.Add((ItemIdEquip)Services.StaticDatabase.GetItem(name));
            }
        }

        IBuddy IPeerProfile.Buddy
        {
            get
            {
                return buddy;
            }
        }

        public bool IsEquipActive(EquipableItem.ItemType type, ItemIdEquip item)
        {
            // True only when the peer sent this item and the item's prefab is of the requested
            // type.
            return equips.Contains(item) && item.ItemPrefab.Type == type;
        }

        public IList<ItemIdEquip> GetActiveEquips()
        {
            return equips;
        }
    }
}
