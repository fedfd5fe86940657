// Stands in for NGUI's UIButtonMessage: a click sends functionName to the target (or this object).
using UnityEngine;

public class UIButtonMessage : MonoBehaviour
{
    public GameObject target;
    public string functionName;

    private void OnClick()
    {
        if (this.enabled && !string.IsNullOrEmpty(this.functionName))
        {
            (this.target != null ? this.target : this.gameObject).SendMessage(this.functionName);
        }
    }
}
