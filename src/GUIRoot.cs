using UnityEngine;

/// <summary>
/// The GUI's root: windows are attached under one of its screen anchors.
/// </summary>
public class GUIRoot : MonoBehaviour
{
    public enum Anchor
    {
        Center,
        Top,
        Bottom,
        Left,
        Right,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }

    // Indexed by Anchor; a missing anchor is the root itself.
    [SerializeField]
    private Transform[] _anchors = new Transform[0];

    public T AttachPrefab<T>(T prefab, GUIRoot.Anchor anchor) where T : Component
    {
        T instance = (T)UnityEngine.Object.Instantiate(prefab);
        this.Attach(instance.transform, anchor);
        return instance;
    }

    /// <summary>
    /// The transform keeps its local position and scale, now relative to the anchor.
    /// </summary>
    public void Attach(Transform transform, GUIRoot.Anchor anchor)
    {
        Vector3 position = transform.localPosition;
        Vector3 scale = transform.localScale;
        int index = (int)anchor;
        transform.parent = index < this._anchors.Length && this._anchors[index] != null ? this._anchors[index] : base.transform;
        transform.localPosition = position;
        transform.localScale = scale;
    }

    public void Detach(Transform transform)
    {
        transform.parent = null;
    }
}
