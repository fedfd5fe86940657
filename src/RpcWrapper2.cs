/*
 * Sends a two-argument RPC named after the delegate's method, passing both arguments in order.
 */
using System;
using UnityEngine;

/// <summary>
/// RpcWrapper for an [RPC] method with two arguments.
/// </summary>
public class RpcWrapper<T1, T2>
{
    private readonly NetworkView view;
    private readonly string name;

    public RpcWrapper(NetworkView view, Action<T1, T2> rpc)
    {
        this.view = view;
        this.name = rpc.Method.Name;
    }

    public void Call(RPCMode mode, T1 arg1, T2 arg2)
    {
        view.RPC(name, mode, arg1, arg2);
    }

    public static implicit operator bool(RpcWrapper<T1, T2> wrapper)
    {
        // True for any non-null wrapper, so "if (wrapper)" tests whether one exists.
        return wrapper != null;
    }
}
