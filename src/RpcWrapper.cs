using System;
using UnityEngine;

/// <summary>
/// Sends one [RPC] method of a network view by name; false when there is no wrapper.
/// </summary>
public class RpcWrapper<T>
{
    private readonly NetworkView view;
    private readonly string name;

    public RpcWrapper(NetworkView view, Action<T> rpc)
    {
        this.view = view;
        this.name = rpc.Method.Name;
    }

    public void Call(RPCMode mode, T arg)
    {
        view.RPC(name, mode, arg);
    }

    public static implicit operator bool(RpcWrapper<T> wrapper)
    {
        return wrapper != null;
    }
}
