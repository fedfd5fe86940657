using System;
using UnityEngine;

/// <summary>
/// Developer menu opened from the main menu; closing it destroys it.
/// </summary>
public class DebugMenu : MonoBehaviour
{
    public void Show()
    {
        NGUITools.SetActive(base.gameObject, true);
        Services.PushBackAction(new Action(this.Close));
    }

    public void Close()
    {
        Services.PopBackAction(new Action(this.Close));
        UnityEngine.Object.Destroy(base.gameObject);
    }

    private void GUI_CloseClicked()
    {
        this.Close();
    }

    private void OnDestroy()
    {
        Services.PopBackAction(new Action(this.Close));
    }
}
