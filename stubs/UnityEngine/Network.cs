// Stands in for the Unity engine (no rendering): legacy networking, in process; sent RPCs go to Host.SentRpcs.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public enum RPCMode
{
    Server,
    Others,
    OthersBuffered,
    All,
    AllBuffered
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
    Client
}

public enum NetworkDisconnection
{
    LostConnection,
    Disconnected
}

public enum ConnectionTesterStatus
{
    Error,
    Undetermined,
    PublicIPIsConnectable,
    PublicIPPortBlocked,
    PublicIPNoServerStarted,
    LimitedNATPunchthroughPortRestricted,
    LimitedNATPunchthroughSymmetric,
    NATpunchthroughFullCone,
    NATpunchthroughAddressRestrictedCone
}

[AttributeUsage(AttributeTargets.Method)]
public sealed class RPC : Attribute
{
}

public readonly record struct NetworkPlayer(int index)
{
    public override string ToString() => this.index.ToString();
}

public readonly record struct NetworkMessageInfo(double timestamp, NetworkView networkView = null);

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
    private static int nextId;

    public bool isMine { get; set; } = true;
    public int group { get; set; }
    public NetworkStateSynchronization stateSynchronization { get; set; } = NetworkStateSynchronization.ReliableDeltaCompressed;
    /// <summary>
    /// viewID is a plain int taken from a process-wide counter here; Unity's legacy viewID is a
    /// NetworkViewID assigned by the network layer.
    /// </summary>
    public int viewID { get; set; } = ++nextId;
    public NetworkPlayer owner { get; set; } = Network.player;

    // Recorded for the host; All/AllBuffered (and Server on the server) also run here.
    public void RPC(string name, RPCMode mode, params object[] args)
    {
        Host.SentRpcs.Add(new SentRpc { View = this, Name = name, Mode = mode, Args = args });
        if (mode == RPCMode.All || mode == RPCMode.AllBuffered || mode == RPCMode.Server && Network.isServer)
        {
            Deliver(this, name, args);
        }
    }

    // The view's object's [RPC] method; a last NetworkMessageInfo parameter is filled in.
    internal static void Deliver(NetworkView view, string name, object[] args)
    {
        object[] withInfo = new List<object>(args) { new NetworkMessageInfo(Network.time, view) }.ToArray();
        foreach (MonoBehaviour mb in view.GetComponents<MonoBehaviour>())
        {
            MethodInfo m = Host.Find(mb.GetType(), name, args) ?? Host.Find(mb.GetType(), name, withInfo);
            if (m != null && m.IsDefined(typeof(RPC)))
            {
                Host.Call(mb, m, m.GetParameters().Length == args.Length ? args : withInfo);
            }
        }
    }
}

public sealed class Network
{
    private static int testFrame = -1;

    /// <summary>
    /// Network time just follows Time.time here; Unity's legacy Network.time is its own clock, kept
    /// in step between connected peers.
    /// </summary>
    public static double time => Time.time;
    public static NetworkPeerType peerType { get; set; }
    public static NetworkPlayer player { get; set; }
    public static bool isServer => peerType == NetworkPeerType.Server;

    // A forced test answers Undetermined; from the next step on, Host.ConnectionTestResult.
    public static ConnectionTesterStatus TestConnection(bool forceTest = false)
    {
        testFrame = forceTest ? Time.frameCount : testFrame;
        return testFrame == Time.frameCount ? ConnectionTesterStatus.Undetermined : Host.ConnectionTestResult;
    }

    internal static void Reset()
    {
        peerType = NetworkPeerType.Disconnected;
        player = default(NetworkPlayer);
        testFrame = -1;
    }
}
