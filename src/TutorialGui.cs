using System;
using UnityEngine;

/// <summary>
/// The tutorial text panel: title, text, and a back or quit button.
/// </summary>
public class TutorialGui : MonoBehaviour
{
    [SerializeField]
    private UILabel _title;
    [SerializeField]
    private UILabel _text;
    [SerializeField]
    private GameObject _backButton;
    [SerializeField]
    private GameObject _quitButton;

    public event Action OnBack;

    private void Awake()
    {
        UIEventListener.Get(_backButton).onClick += OnBackClick;
        UIEventListener.Get(_quitButton).onClick += OnQuitClick;
    }

    /// <summary>
    /// Shows the panel; title and text are text ids.
    /// </summary>
    public void Activate(TutorialObject owner, string title, string text)
    {
        NGUITools.SetActive(gameObject, true);
        _title.text = Services.TextFetcher.Fetch(title);
        _text.text = Services.TextFetcher.Fetch(text);
        NGUITools.SetActive(_backButton, false);
        NGUITools.SetActive(_quitButton, false);
    }

    public void ShowQuitButton()
    {
        NGUITools.SetActive(_quitButton, true);
    }

    public void ShowBackButton()
    {
        NGUITools.SetActive(_backButton, true);
    }

    public void Deactivate()
    {
        NGUITools.SetActive(gameObject, false);
    }

    private void OnBackClick(GameObject button)
    {
        if (OnBack != null)
        {
            OnBack();
        }
    }

    private void OnQuitClick(GameObject button)
    {
        // Leaves the tutorial level without clearing it.
        Services.LoadWorldMapScene();
    }
}
