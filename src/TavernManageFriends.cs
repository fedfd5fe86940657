/*
 * Manages the tavern's friend, blocked and recent user lists, whose items are dragged onto the
 * lists, a trash can and a toggle button. A single flag, showingBlacklist, decides three things:
 * whether the friend or the blocked list is visible, which list a drop lands in, and which handler
 * the toggle button's drop event runs. Each drop updates the on-screen list first, then the local
 * profile when the item carries a Buddy. IntroStarted resets the view to the friend list and
 * reloads all three lists from the profile; UpdateLists runs again whenever the FacebookWindowGUI
 * window closes.
 */
using UnityEngine;

public class TavernManageFriends : TavernScreen
{
    [SerializeField]
    private TavernUserList _friendList;

    [SerializeField]
    private TavernUserList _blackList;

    [SerializeField]
    private TavernUserList _recentList;

    [SerializeField]
    private UISlicedSprite _blockedIcon;

    [SerializeField]
    private TavernDropButton _blockedDropButton;

    [SerializeField]
    private UILabel _blockedLabel;

    [SerializeField]
    private TavernDropButton _trashCanDropButton;

    [SerializeField]
    private GUIRoot.Anchor _facebookWindowAnchor = GUIRoot.Anchor.Center;

    [SerializeField]
    private FacebookWindowGUI _facebookWindowPrefab;

    private FacebookWindowGUI facebookWindow;

    public override TavernState StateType
    {
        get
        {
            return TavernState.ManageFriends;
        }
    }

    private void Awake()
    {
        // Both visible lists share one drop handler because only one of them is active at a time;
        // DropOnFriends routes each drop by showingBlacklist.
        _friendList.OnItemDropped += DropOnFriends;
        _blackList.OnItemDropped += DropOnFriends;
        _trashCanDropButton.OnItemDropped += RemoveUser;
        // The blocked button starts on MoveToBlacklist to match the friend view; GUI_Blocked swaps
        // it to MoveToFriendlist and back.
        _blockedDropButton.OnItemDropped += MoveToBlacklist;
        Hide();
    }

    private void DropOnFriends(TavernUserListItem item)
    {
        // The item is added to whichever list is on screen even when it has no Buddy; only the
        // profile update below is skipped for such items.
        if (showingBlacklist)
        {
            _blackList.AddItem(item);
        }
        else
        {
            _friendList.AddItem(item);
        }
        if (item.Buddy != null)
        {
            if (showingBlacklist)
            {
                Services.LocalProfile.AddToBlacklist(item.Buddy);
            }
            else
            {
                Services.LocalProfile.AddToFriends(item.Buddy);
            }
        }
    }

    private void RemoveUser(TavernUserListItem item)
    {
        // Nothing happens for items whose Buddy is flagged FacebookFriend; all other dropped items
        // are removed from the UI and the profile.
        if (item.Buddy == null || !item.Buddy.FacebookFriend)
        {
            GuiClickHoverScale hoverScale = _trashCanDropButton.gameObject.GetComponentInChildren<GuiClickHoverScale>();
            if (hoverScale != null)
            {
                hoverScale.DoScale();
            }
            // RemoveItem is called on the type rather than on one of the list fields, so no
            // particular list is named here.
            TavernUserList.RemoveItem(item);
            Services.LocalProfile.RemoveBuddy(item.Buddy);
        }
    }

    private void MoveToFriendlist(TavernUserListItem item)
    {
        GuiClickHoverScale hoverScale = _blockedDropButton.gameObject.GetComponentInChildren<GuiClickHoverScale>();
        if (hoverScale != null)
        {
            hoverScale.DoScale();
        }
        _friendList.AddItem(item);
        if (item.Buddy != null)
        {
            Services.LocalProfile.AddToFriends(item.Buddy);
        }
    }

    private void MoveToBlacklist(TavernUserListItem item)
    {
        GuiClickHoverScale hoverScale = _blockedDropButton.gameObject.GetComponentInChildren<GuiClickHoverScale>();
        if (hoverScale != null)
        {
            hoverScale.DoScale();
        }
        _blackList.AddItem(item);
        if (item.Buddy != null)
        {
            Services.LocalProfile.AddToBlacklist(item.Buddy);
        }
    }

    private void GUI_Blocked()
    {
        // Each call flips the view; the sprite, header, label and drop handler are then set to
        // match the view now shown.
        showingBlacklist = !showingBlacklist;
        if (showingBlacklist)
        {
            _blockedIcon.spriteName = "friendFriend";
            Tavern.OverrideHeaderText(Services.TextFetcher.Fetch("Tavern_Blocklist_Header"));
            NGUITools.SetActive(_blackList.gameObject, true);
            NGUITools.SetActive(_friendList.gameObject, false);
            _blockedLabel.text = Services.TextFetcher.Fetch("Tavern_ManageFriends_FriendList");
            // Removing before adding keeps a single one of the two move handlers attached to the
            // blocked button.
            _blockedDropButton.OnItemDropped -= MoveToBlacklist;
            _blockedDropButton.OnItemDropped += MoveToFriendlist;
        }
        else
        {
            _blockedIcon.spriteName = "blockFriend";
            Tavern.OverrideHeaderText(Services.TextFetcher.Fetch("Tavern_Preferences_Header"));
            NGUITools.SetActive(_blackList.gameObject, false);
            NGUITools.SetActive(_friendList.gameObject, true);
            _blockedLabel.text = Services.TextFetcher.Fetch("Tavern_ManageFriends_BlockedList");
            _blockedDropButton.OnItemDropped -= MoveToFriendlist;
            _blockedDropButton.OnItemDropped += MoveToBlacklist;
        }
        // Without the include-inactive argument this finds only drag panels under active objects,
        // so the list just deactivated is not pressed.
        foreach (UIDragPanelContents dragPanel in base.gameObject.GetComponentsInChildren<UIDragPanelContents>())
        {
            dragPanel.OnPress(true);
        }
    }

    private void OnFacebookButton()
    {
        Services.LocalProfile.FacebookSettings = FacebookOption.OptIn;
        ShowFacebookWindow();
    }

    private void ShowFacebookWindow()
    {
        if (facebookWindow == null)
        {
            facebookWindow = Services.GuiRoot.AttachPrefab(_facebookWindowPrefab, _facebookWindowAnchor);
        }
        // The window is attached once and reused; closing it calls OnDeactivateFacebookWindow,
        // which reloads the lists. GUI_YES runs right after activation, since OnFacebookButton has
        // already set the profile to OptIn.
        facebookWindow.Activate(null, OnDeactivateFacebookWindow);
        facebookWindow.GUI_YES();
    }

    private void OnDeactivateFacebookWindow()
    {
        UpdateLists();
    }

    private void UpdateLists()
    {
        // The second argument is true until the profile is set to OptIn, and OnFacebookButton is
        // handed over as the friend list's callback; the other two lists get false and no
        // callback.
        _friendList.UpdateList(Services.LocalProfile.GetFriendlyBuddies(), Services.LocalProfile.FacebookSettings != FacebookOption.OptIn, OnFacebookButton);
        _blackList.UpdateList(Services.LocalProfile.GetBlacklistedBuddies(), false, null);
        _recentList.UpdateList(Services.LocalProfile.GetSavedBuddies(), false, null);
    }

    private bool showingBlacklist;
    private TavernState returnState;

    protected override void IntroStarted(TavernScreen previousState)
    {
        // Every visit starts on the friend view, with the blocked button wired to match; the
        // blacklist object is deactivated again after Show.
        if (showingBlacklist)
        {
            GUI_Blocked();
        }
        UpdateLists();
        // The previous screen's state is kept so Back returns to it, whichever screen opened this
        // one.
        returnState = previousState.StateType;
        _blockedLabel.text = Services.TextFetcher.Fetch("Tavern_ManageFriends_BlockedList");
        // The true argument includes inactive children, so the hidden list's panels are bounded as
        // well as the visible one's.
        foreach (UIDragPanelContents dragPanel in base.gameObject.GetComponentsInChildren<UIDragPanelContents>(true))
        {
            UIDragPanelContents.DragEffect dragEffect = dragPanel.dragEffect;
            // dragEffect is set to None only for the RestrictWithinBounds call and then restored,
            // so the panels are bounded without their usual drag effect.
            dragPanel.dragEffect = UIDragPanelContents.DragEffect.None;
            dragPanel.RestrictWithinBounds();
            dragPanel.dragEffect = dragEffect;
        }
        Show();
        NGUITools.SetActive(_blackList.gameObject, false);
    }

    public override void Back()
    {
        Tavern.ChangeTo(returnState);
    }
}
