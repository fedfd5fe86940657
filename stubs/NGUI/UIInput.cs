// Stands in for NGUI's UIInput: a text field; its text is shown on its label.
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public UILabel label;

    [SerializeField]
    private string _text = string.Empty;

    public string text
    {
        get { return this._text; }
        set
        {
            this._text = value;
            if (this.label != null)
            {
                this.label.text = value;
            }
        }
    }
}
