// Stands in for NGUI's UIEventListener: forwards the OnClick/OnDrop messages to delegates.
using UnityEngine;

/// <summary>
/// Only clicks and drops reach delegates here; NGUI's UIEventListener also forwards press, hover,
/// drag and other events.
/// </summary>
public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);

    public delegate void ObjectDelegate(GameObject go, GameObject draggedObject);

    public VoidDelegate onClick;
    public ObjectDelegate onDrop;

    private void OnClick()
    {
        if (this.onClick != null)
        {
            this.onClick(this.gameObject);
        }
    }

    private void OnDrop(GameObject go)
    {
        if (this.onDrop != null)
        {
            this.onDrop(this.gameObject, go);
        }
    }

    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null)
        {
            listener = go.AddComponent<UIEventListener>();
        }
        return listener;
    }

    public static UIEventListener Add(GameObject go)
    {
        return Get(go);
    }
}
