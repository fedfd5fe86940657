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

    // Runs to the first yield now; stops when the object is deactivated or destroyed.
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        Coroutine co = new Coroutine(routine);
        if (!this.gameObject.live)
        {
            Debug.LogError("Coroutine not started: " + this.name + " is inactive");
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

    internal void RunInvokesAndCoroutines()
    {
        foreach (KeyValuePair<float, string> i in this.invokes.ToArray())
        {
            if (i.Key <= Time.time + 1e-5f && this.invokes.Remove(i) && this.gameObject.live)
            {
                Host.Invoke(this, i.Value);
            }
        }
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

public sealed class WaitForSeconds(float seconds) : YieldInstruction
{
    internal readonly float seconds = seconds;
}

public sealed class Coroutine(IEnumerator routine) : YieldInstruction
{
    internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>(new[] { routine });
    private object _wait;
    private float _until;
    private int _frame = -1;
    internal bool done;

    // Once per step: null, WaitForSeconds, nested IEnumerator, Coroutine, AsyncOperation.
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
