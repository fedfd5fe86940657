// Stands in for the Unity engine (no rendering): legacy networking, in process; sent RPCs go to Host.SentRpcs.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public enum RPCMode
{
    Server = 0,
    Others = 1,
    OthersBuffered = 5,
    All = 2,
    AllBuffered = 6
}

public enum NetworkStateSynchronization
{
    Off,
    ReliableDeltaCompressed,
    Unreliable
}

public enum NetworkPeerType
{
    Disconnected,
    Server,
    Client,
    Connecting
}

public enum NetworkDisconnection
{
    LostConnection = 20,
    Disconnected = 19
}

public enum ConnectionTesterStatus
{
    Error = -2,
    Undetermined = -1,
    PublicIPIsConnectable = 1,
    PublicIPPortBlocked = 2,
    PublicIPNoServerStarted = 3,
    LimitedNATPunchthroughPortRestricted = 4,
    LimitedNATPunchthroughSymmetric = 5,
    NATpunchthroughFullCone = 6,
    NATpunchthroughAddressRestrictedCone = 7
}

[AttributeUsage(AttributeTargets.Method)]
public sealed class RPC : Attribute
{
}

public struct NetworkPlayer
{
    private readonly int _index;

    public NetworkPlayer(int index)
    {
        this._index = index;
    }

    public string ipAddress => "127.0.0.1";
    public static bool operator ==(NetworkPlayer a, NetworkPlayer b) => a._index == b._index;
    public static bool operator !=(NetworkPlayer a, NetworkPlayer b) => a._index != b._index;
    public override bool Equals(object other) => other is NetworkPlayer p && p == this;
    public override int GetHashCode() => this._index;
    public override string ToString() => this._index.ToString();
}

public struct NetworkViewID
{
    private static int nextId;
    private readonly int _id;

    internal NetworkViewID(NetworkPlayer owner)
    {
        this._id = ++nextId;
        this.owner = owner;
    }

    public NetworkPlayer owner { get; }
    public bool isMine => this.owner == Network.player;
    public override string ToString() => "ViewID " + this._id;
}

public struct NetworkMessageInfo
{
    public NetworkMessageInfo(double timestamp, NetworkView view = null)
    {
        this.timestamp = timestamp;
        this.networkView = view;
    }

    public double timestamp { get; }
    public NetworkView networkView { get; }
    public NetworkPlayer sender => default(NetworkPlayer);
}

// Values in order: written when isWriting; read back in the same order when isReading.
public sealed class BitStream
{
    private readonly List<object> _values = new List<object>();
    private int _read;

    public BitStream(bool isReading, params object[] values)
    {
        this.isReading = isReading;
        this._values.AddRange(values);
    }

    public bool isReading { get; }
    public bool isWriting => !this.isReading;
    public object[] Values => this._values.ToArray();
    public void Serialize(ref bool value) => this.Ser(ref value);
    public void Serialize(ref int value) => this.Ser(ref value);
    public void Serialize(ref float value) => this.Ser(ref value);
    public void Serialize(ref Vector3 value) => this.Ser(ref value);
    public void Serialize(ref Quaternion value) => this.Ser(ref value);

    private void Ser<T>(ref T value)
    {
        if (this.isWriting)
        {
            this._values.Add(value);
        }
        else
        {
            object v = this._values[this._read++];
            value = v is T t ? t : (T)Convert.ChangeType(v, typeof(T));
        }
    }
}

public sealed class NetworkView : Behaviour
{
    public bool isMine { get; set; } = true;
    public int group { get; set; }
    public NetworkStateSynchronization stateSynchronization { get; set; } = NetworkStateSynchronization.ReliableDeltaCompressed;
    public NetworkViewID viewID { get; set; } = new NetworkViewID(Network.player);
    public Component observed { get; set; }
    public NetworkPlayer owner => this.viewID.owner;

    // Recorded for the host; All/AllBuffered (and Server on the server) also run here.
    public void RPC(string name, RPCMode mode, params object[] args)
    {
        Host.SentRpcs.Add(new SentRpc { View = this, Name = name, Mode = mode, Args = args });
        if (mode == RPCMode.All || mode == RPCMode.AllBuffered || mode == RPCMode.Server && Network.isServer)
        {
            Deliver(this, name, args);
        }
    }

    // Invokes the [RPC] method of that name on the view's object; a last NetworkMessageInfo parameter is filled in.
    internal static void Deliver(NetworkView view, string name, object[] args)
    {
        args = args ?? new object[0];
        foreach (MonoBehaviour mb in view.GetComponents<MonoBehaviour>())
        {
            for (Type t = mb.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = Array.Find(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly),
                    x => x.Name == name && x.IsDefined(typeof(RPC)) && (x.GetParameters().Length == args.Length || x.GetParameters().Length == args.Length + 1 && x.GetParameters()[args.Length].ParameterType == typeof(NetworkMessageInfo)));
                if (m != null)
                {
                    ParameterInfo[] ps = m.GetParameters();
                    object[] call = new object[ps.Length];
                    for (int i = 0; i < ps.Length; i++)
                    {
                        object a = i < args.Length ? args[i] : new NetworkMessageInfo(Network.time, view);
                        call[i] = a == null || ps[i].ParameterType.IsInstanceOfType(a) ? a : Convert.ChangeType(a, ps[i].ParameterType);
                    }
                    Host.Call(mb, m, call);
                    break;
                }
            }
        }
    }
}

public sealed class Network
{
    private static int testFrame = -1;

    public static double time => Time.time;
    public static NetworkPeerType peerType { get; set; }
    public static NetworkPlayer player { get; set; }
    public static NetworkPlayer[] connections { get; set; } = new NetworkPlayer[0];
    public static bool isMessageQueueRunning { get; set; } = true;
    public static bool isServer => peerType == NetworkPeerType.Server;
    public static bool isClient => peerType == NetworkPeerType.Client;

    // A forced test answers Undetermined; from the next step on, Host.ConnectionTestResult.
    public static ConnectionTesterStatus TestConnection(bool forceTest = false)
    {
        testFrame = forceTest ? Time.frameCount : testFrame;
        return testFrame == Time.frameCount ? ConnectionTesterStatus.Undetermined : Host.ConnectionTestResult;
    }

    public static NetworkViewID AllocateViewID() => new NetworkViewID(player);

    public static void SetSendingEnabled(int group, bool enabled)
    {
    }

    internal static void Reset()
    {
        peerType = NetworkPeerType.Disconnected;
        player = default(NetworkPlayer);
        connections = new NetworkPlayer[0];
        isMessageQueueRunning = true;
        testFrame = -1;
    }
}
