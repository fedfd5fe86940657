// Stands in for NGUI's UIFont: measures text with a fixed width per character (in font-size units);
// with encoding, colour tags ([RRGGBB], [-]) have no width.
using System.Text.RegularExpressions;
using UnityEngine;

public class UIFont : MonoBehaviour
{
    [SerializeField]
    private float _charWidth = 0.5f;

    public Vector2 CalculatePrintedSize(string text, bool encoding)
    {
        if (encoding)
        {
            text = Regex.Replace(text, @"\[([0-9A-Fa-f]{6}|-)\]", string.Empty);
        }
        return new Vector2(text.Length * this._charWidth, 1f);
    }
}
