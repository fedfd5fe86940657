/*
 * Drives a two-state window: a question panel, and a result panel whose label first says the sync
 * is running and then shows the outcome, polled each frame from the sibling FacebookIntegration.
 * Activate must be called first, because it stores the icon to light and the callback to run on
 * close. GUI_YES records the opt-in and starts the sync. GUI_NO records the opt-out and closes.
 * Closing while a sync is still pending cancels it.
 */
using System;
using UnityEngine;

/// <summary>
/// Asks to find the player's Facebook friends; YES syncs them through the FacebookIntegration
/// beside it and shows the result.
/// </summary>
public class FacebookWindowGUI : MonoBehaviour
{
    [SerializeField]
    private GameObject _question;

    [SerializeField]
    private GameObject _result;

    [SerializeField]
    private UILabel _resultLabel;

    private FacebookIntegration facebook;

    private GameObject newFriendIcon;

    private Action onDeactivate;

    private bool syncing;

    public bool Active
    {
        get
        {
            return gameObject.active;
        }
    }

    private void Awake()
    {
        facebook = GetComponent<FacebookIntegration>();
    }

    public void Activate(GameObject newFriendIcon, Action onDeactivate)
    {
        this.newFriendIcon = newFriendIcon;
        this.onDeactivate = onDeactivate;
        NGUITools.SetActive(gameObject, true);
        NGUITools.SetActive(_question, true);
        NGUITools.SetActive(_result, false);
    }

    public void Deactivate()
    {
        // Cancel is called only while a sync is pending; Update clears syncing once a result has
        // arrived.
        if (syncing)
        {
            syncing = false;
            facebook.Cancel();
        }
        NGUITools.SetActive(gameObject, false);
        if (onDeactivate != null)
        {
            onDeactivate();
        }
    }

    public void GUI_YES()
    {
        Services.LocalProfile.FacebookSettings = FacebookOption.OptIn;
        NGUITools.SetActive(_question, false);
        NGUITools.SetActive(_result, true);
        _resultLabel.text = Services.TextFetcher.Fetch("facebook_syncing");
        syncing = true;
        facebook.SyncFriends();
    }

    private void GUI_NO()
    {
        Services.LocalProfile.FacebookSettings = FacebookOption.OptOut;
        Deactivate();
    }

    private void GUI_OK()
    {
        Deactivate();
    }

    private void Update()
    {
        // A Result of zero is treated as still pending. Below zero is a failure, whose LatestError
        // is fetched as a text id. Above zero is a success.
        if (!syncing || facebook.Result == 0)
        {
            return;
        }
        // Cleared before the outcome is shown, so each sync's result is written to the label once.
        syncing = false;
        if (facebook.Result < 0)
        {
            _resultLabel.text = Services.TextFetcher.Fetch(facebook.LatestError);
            return;
        }
        _resultLabel.text = Services.TextFetcher.Fetch("facebook_friends_added", facebook.NumFriendsAdded);
        // The icon is lit only if one was given and at least one friend was added.
        if (newFriendIcon != null && facebook.NumFriendsAdded > 0)
        {
            newFriendIcon.SetActiveRecursively(true);
        }
    }
}
