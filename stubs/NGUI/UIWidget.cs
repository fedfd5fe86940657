// Stands in for NGUI's UIWidget: the base of every drawn widget; keeps colour and depth.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    [SerializeField]
    private Color _color = Color.white;

    [SerializeField]
    private int _depth;

    public Color color
    {
        get { return this._color; }
        set { this._color = value; }
    }

    public int depth
    {
        get { return this._depth; }
        set { this._depth = value; }
    }
}
