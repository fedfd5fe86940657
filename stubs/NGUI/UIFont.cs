// Stands in for NGUI's UIFont: measures text with a fixed width per character (in font-size units).
using UnityEngine;

public class UIFont : MonoBehaviour
{
    [SerializeField]
    private float _charWidth = 0.5f;

    public Vector2 CalculatePrintedSize(string text, bool encoding)
    {
        return new Vector2(text.Length * this._charWidth, 1f);
    }
}
