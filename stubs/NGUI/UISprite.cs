// Stands in for NGUI's UISprite: a widget showing one sprite of an atlas, by name.
using UnityEngine;

public class UISprite : UIWidget
{
    [SerializeField]
    private string _spriteName;

    public string spriteName
    {
        get { return this._spriteName; }
        set { this._spriteName = value; }
    }
}
