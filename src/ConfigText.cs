using UnityEngine;

/// <summary>
/// Sets its label's text from a text id, or raw.
/// </summary>
public class ConfigText : MonoBehaviour
{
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
}
