using System;
using UnityEngine;

/// <summary>
/// The options window; the back button or its close button hides it.
/// </summary>
public class OptionsScreen : MonoBehaviour
{
    private Action onClose;

    /// <summary>Opens the window; onClose (may be null) runs when it closes. Only the main menu opens it here.</summary>
    public void Show(OptionsScreen.State state, Action onClose)
    {
        this.onClose = onClose;
        NGUITools.SetActive(base.gameObject, true);
        Services.PushBackAction(new Action(this.Hide));
    }

    public void Hide()
    {
        Services.PopBackAction(new Action(this.Hide));
        NGUITools.SetActive(base.gameObject, false);
        if (this.onClose != null)
        {
            Action done = this.onClose;
            this.onClose = null;
            done();
        }
    }

    private void GUI_CloseClicked()
    {
        this.Hide();
    }

    private void OnDestroy()
    {
        Services.PopBackAction(new Action(this.Hide));
    }

    public enum State
    {
        MainMenu
    }
}
