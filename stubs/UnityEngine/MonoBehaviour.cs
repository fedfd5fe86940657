// Stands in for the Unity engine (no rendering): MonoBehaviour, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class MonoBehaviour : Behaviour
{
    internal bool started;
    internal readonly List<Coroutine> routines = new List<Coroutine>();
    internal readonly List<KeyValuePair<float, string>> invokes = new List<KeyValuePair<float, string>>();

    // Runs to the first yield now; stopped when the object is deactivated or destroyed.
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        Coroutine co = new Coroutine(routine);
        if (!this.gameObject.live)
        {
            Debug.LogError("Coroutine couldn't be started because the game object '" + this.name + "' is inactive!");
            co.done = true;
            return co;
        }
        this.routines.Add(co);
        co.Resume();
        return co;
    }

    public void StopCoroutine(IEnumerator routine) => this.routines.FindAll(c => c.stack.Contains(routine)).ForEach(c => c.done = true);
    public void StopCoroutine(Coroutine routine) => routine.done = true;

    public void StopAllCoroutines()
    {
        this.routines.ForEach(c => c.done = true);
        this.routines.Clear();
    }

    public void Invoke(string methodName, float time) => this.invokes.Add(new KeyValuePair<float, string>(Time.time + time, methodName));
    public void CancelInvoke() => this.invokes.Clear();
    public void CancelInvoke(string methodName) => this.invokes.RemoveAll(i => i.Value == methodName);
    public bool IsInvoking(string methodName) => this.invokes.Exists(i => i.Value == methodName);
    public static void print(object message) => Debug.Log(message);

    internal void RunInvokes()
    {
        foreach (KeyValuePair<float, string> i in this.invokes.ToArray())
        {
            if (i.Key <= Time.time + 1e-5f && this.invokes.Remove(i) && this.gameObject.live)
            {
                Host.Invoke(this, i.Value, null, false);
            }
        }
    }

    internal void RunCoroutines()
    {
        foreach (Coroutine co in this.routines.ToArray())
        {
            if (this.gameObject.live && !this.destroyed)
            {
                co.Resume();
            }
        }
        this.routines.RemoveAll(c => c.done);
    }
}

public class YieldInstruction
{
}

public sealed class WaitForSeconds : YieldInstruction
{
    internal readonly float seconds;

    public WaitForSeconds(float seconds)
    {
        this.seconds = seconds;
    }
}

public sealed class Coroutine : YieldInstruction
{
    internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
    private object _wait;
    private float _until;
    private int _frame = -1;
    internal bool done;

    internal Coroutine(IEnumerator routine)
    {
        this.stack.Push(routine);
    }

    // Resumed once per step: yield null, WaitForSeconds, a nested IEnumerator, a Coroutine or an AsyncOperation.
    internal void Resume()
    {
        if (this.done || this._frame == Time.frameCount || this._wait is Coroutine co && !co.done || this._wait is AsyncOperation op && !op.isDone || this._until > Time.time + 1e-5f)
        {
            return;
        }
        this._frame = Time.frameCount;
        this._wait = null;
        this._until = 0f;
        while (this.stack.Count > 0 && !this.done)
        {
            IEnumerator top = this.stack.Peek();
            try
            {
                if (!top.MoveNext())
                {
                    this.stack.Pop();
                    continue;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                break;
            }
            if (top.Current is IEnumerator nested)
            {
                this.stack.Push(nested);
                continue;
            }
            this._wait = top.Current;
            this._until = top.Current is WaitForSeconds w ? Time.time + w.seconds : 0f;
            return;
        }
        this.done = true;
    }
}
