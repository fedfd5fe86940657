using System;
using UnityEngine;

/// <summary>
/// A player's wizard with its name in the tavern; clicking it raises Clicked with the slot index.
/// </summary>
public class TavernLobbyPreview : MonoBehaviour
{
    [SerializeField]
    private WizardPreview _wizard;

    [SerializeField]
    private UILabel _nameLabel;

    private int index;

    public event Action<int> Clicked;

    public WizardPreview Wizard
    {
        get
        {
            return _wizard;
        }
    }

    public int Index
    {
        set
        {
            index = value;
        }
    }

    /// <summary>
    /// The local player's wizard, outside a network game.
    /// </summary>
    public void ShowPreview()
    {
        Show(Services.LocalProfile, -1);
    }

    public void ShowPreview(NetworkUserId user)
    {
        Show(user.Profile, user.Index);
    }

    public void HidePreview()
    {
        NGUITools.SetActive(gameObject, false);
    }

    public void ShowName(bool show)
    {
        NGUITools.SetActive(_nameLabel.gameObject, show);
    }

    private void Show(IPeerProfile profile, int wizardIndex)
    {
        NGUITools.SetActive(gameObject, true);
        _wizard.ApplyEquips(profile.GetActiveEquips(), wizardIndex, false);
        _wizard.Show();
        _nameLabel.text = Utility.ReplaceWithFacebookBuddy(profile.Buddy).Nick;
    }

    private void OnClick()
    {
        if (Clicked != null)
        {
            Clicked(index);
        }
    }
}
