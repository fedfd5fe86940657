/*
 * Shows a nick entry box and stores the trimmed, non-blank nick in the local profile when OK is
 * clicked; Deactivate hides it and then runs the callback passed to the latest Activate.
 */
using System;
using UnityEngine;

/// <summary>
/// Asks for the player's nick; OK stores it in the profile.
/// </summary>
public class EnterNameGui : MonoBehaviour
{
    [SerializeField]
    private UIInput _input;

    private Action onDeactivate;

    public bool Active
    {
        get
        {
            return gameObject.active;
        }
    }

    public void Activate(Action onDeactivate)
    {
        this.onDeactivate = onDeactivate;
        NGUITools.SetActive(gameObject, true);
    }

    public void Deactivate()
    {
        NGUITools.SetActive(gameObject, false);
        if (onDeactivate != null)
        {
            onDeactivate();
        }
    }

    private void GUI_OK()
    {
        string nick = _input.text.Trim();
        // A blank or whitespace-only entry leaves the box open and the profile unchanged.
        if (nick.Length == 0)
        {
            return;
        }
        Services.LocalProfile.LastUsedNick = nick;
        Services.LocalProfile.Save();
        Deactivate();
    }
}
