using UnityEngine;

/// <summary>
/// A yes/no box: its buttons send GUI_Yes and GUI_No; yes closes it and calls OnClick.
/// </summary>
public class ConfirmBoxGui : MonoBehaviour
{
    public delegate void OnClickFunc();

    private ConfirmBoxGui.OnClickFunc onClick;

    public ConfirmBoxGui.OnClickFunc OnClick
    {
        set
        {
            this.onClick = value;
        }
    }

    public void Deactivate()
    {
        NGUITools.SetActive(base.gameObject, false);
    }

    protected void Show()
    {
        NGUITools.SetActive(base.gameObject, true);
    }

    private void GUI_Yes()
    {
        this.Deactivate();
        if (this.onClick != null)
        {
            this.onClick();
        }
    }

    private void GUI_No()
    {
        this.Deactivate();
    }
}
