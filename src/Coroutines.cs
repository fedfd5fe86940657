using System.Collections;
using UnityEngine;

/// <summary>
/// Runs coroutines for objects that are not behaviours, or that must outlive their screen.
/// </summary>
public class Coroutines : MonoBehaviour
{
    public interface ICoroutineID
    {
    }

    private class CoroutineID : ICoroutineID
    {
        public bool Stopped;
    }

    public new ICoroutineID StartCoroutine(IEnumerator routine)
    {
        CoroutineID id = new CoroutineID();
        base.StartCoroutine(Run(routine, id));
        return id;
    }

    /// <summary>
    /// A null id (nothing started yet) is ignored.
    /// </summary>
    public void StopCoroutine(ICoroutineID id)
    {
        if (id != null)
        {
            ((CoroutineID)id).Stopped = true;
        }
    }

    private IEnumerator Run(IEnumerator routine, CoroutineID id)
    {
        while (!id.Stopped && routine.MoveNext())
        {
            yield return routine.Current;
        }
    }
}
