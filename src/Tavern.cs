using System;
using UnityEngine;

/// <summary>
/// The tavern panel: holds its screens and switches them by state. A state without a screen
/// leaves every screen hidden.
/// </summary>
public class Tavern : MonoBehaviour
{
    [SerializeField]
    private TavernScreen[] _screens;

    [SerializeField]
    private UILabel _headerLabel;

    [SerializeField]
    private GameObject _backButton;

    private TavernScreen current;

    private bool backEnabled = true;

    public event Action OnCloseTavern;

    public TavernState State { get; private set; }

    /// <summary>
    /// Set by whoever learns of a newer release; the multiplayer screen marks its version line.
    /// </summary>
    public bool NewVersionExists { get; set; }

    public bool BackButtonHardEnabled
    {
        set
        {
            backEnabled = value;
            NGUITools.SetActive(_backButton, value);
        }
    }

    public void Show()
    {
        NGUITools.SetActive(gameObject, true);
        // Activating the tavern activates every screen; only the state's screen shows again.
        foreach (TavernScreen screen in _screens)
        {
            screen.Hide();
        }
        BackButtonHardEnabled = true;
        Services.PushBackAction(GUI_Back);
        // The login screen is not part of this build: a logged-out player stays in Login.
        ChangeTo(Services.PlayerAccount.LoggedIn ? TavernState.Multiplayer : TavernState.Login);
    }

    public void Close()
    {
        if (current != null)
        {
            current.Outro(null);
            current = null;
        }
        Services.PopBackAction(GUI_Back);
        NGUITools.SetActive(gameObject, false);
        if (OnCloseTavern != null)
        {
            OnCloseTavern();
        }
    }

    public void ChangeTo(TavernState state)
    {
        TavernScreen previous = current;
        current = null;
        foreach (TavernScreen screen in _screens)
        {
            if (screen.StateType == state)
            {
                current = screen;
            }
        }
        State = state;
        if (previous != null)
        {
            previous.Outro(current);
        }
        if (current != null)
        {
            _headerLabel.text = Services.TextFetcher.Fetch(current.HeaderTextId);
            current.Intro(this, previous);
        }
    }

    public void OverrideHeaderText(string text)
    {
        _headerLabel.text = text;
    }

    private void GUI_Back()
    {
        if (!backEnabled)
        {
            return;
        }
        if (current != null)
        {
            current.Back();
        }
        else
        {
            Close();
        }
    }
}
