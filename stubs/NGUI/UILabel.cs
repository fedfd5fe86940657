// Stands in for NGUI's UILabel: a text widget; keeps its text and font.
using UnityEngine;

public class UILabel : UIWidget
{
    [SerializeField]
    private string _text = string.Empty;

    [SerializeField]
    private UIFont _font;

    public string text
    {
        get { return this._text; }
        set { this._text = value; }
    }

    public UIFont font
    {
        get { return this._font; }
        set { this._font = value; }
    }
}
