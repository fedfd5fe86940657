// Stands in for NGUI's UICheckbox: a toggle; under a radioButtonRoot only one stays checked.
using UnityEngine;

public class UICheckbox : MonoBehaviour
{
    public static UICheckbox current;

    public GameObject radioButtonRoot;
    public GameObject eventReceiver;
    public string functionName = "OnActivate";

    public bool startsChecked;

    private bool _checked;
    private bool awake;

    public bool isChecked
    {
        get { return this._checked; }
        set
        {
            // Before Awake the value only sets the starting state, without notifying.
            if (!this.awake)
            {
                this.startsChecked = value;
                this._checked = value;
                return;
            }
            if (this._checked == value)
            {
                return;
            }
            if (value && this.radioButtonRoot != null)
            {
                foreach (UICheckbox other in this.radioButtonRoot.GetComponentsInChildren<UICheckbox>(true))
                {
                    if (other != this)
                    {
                        other.isChecked = false;
                    }
                }
            }
            this._checked = value;
            if (value && this.eventReceiver != null && !string.IsNullOrEmpty(this.functionName))
            {
                current = this;
                this.eventReceiver.SendMessage(this.functionName);
                current = null;
            }
        }
    }

    private void Awake()
    {
        this.awake = true;
        this._checked = this.startsChecked;
    }

    private void OnClick()
    {
        if (this.enabled)
        {
            // A radio button cannot be unchecked by clicking it.
            this.isChecked = this.radioButtonRoot != null || !this._checked;
        }
    }
}
