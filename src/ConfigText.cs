using UnityEngine;

/// <summary>
/// Sets its label's text from a text id, or raw. A label given a text id fetches it at start.
/// </summary>
public class ConfigText : MonoBehaviour
{
    [SerializeField]
    private string _textId;

    public string String
    {
        set
        {
            this.RealString = string.IsNullOrEmpty(value) ? value : Services.TextFetcher.Fetch(value);
        }
    }

    public string RealString
    {
        set
        {
            base.GetComponent<UILabel>().text = value;
        }
    }

    public Color Color
    {
        set
        {
            base.GetComponent<UILabel>().color = value;
        }
    }

    private void Start()
    {
        if (!string.IsNullOrEmpty(this._textId))
        {
            this.String = this._textId;
        }
    }
}
