/*
 * Drives the tavern's multiplayer main screen. It shows the player's nick, the game version and a
 * clickable wizard preview, and turns button presses into tavern state changes, setting Type first
 * whenever the next state is JoinCreate. Entering the screen may open an enter-name prompt or the
 * FacebookWindowGUI window. It can also start a coroutine that looks for a game from the last
 * joined host and offers to rejoin it. Pop-up windows are attached through GuiRoot on first use
 * and reused; OutroStarted closes any that are active and OnDestroy destroys them.
 */
using System.Collections;
using MagickaServer.Client;
using MagickaServer.Client.Interfaces;
using UnityEngine;

public class TavernMultiplayer : TavernScreen
{
    public enum MultiplayerType
    {
        QuickPlay,
        CreateServer,
        Previously
    }

    [SerializeField]
    private GUIRoot.Anchor _enterNameAnchor = GUIRoot.Anchor.Center;

    [SerializeField]
    private UILabel _loggedInAsLabel;

    [SerializeField]
    private FoundGameGUI _foundGamePrefab;

    [SerializeField]
    private Vector3 _previewPosition = new Vector3(174f, 263f, 0f);

    [SerializeField]
    private EnterNameGui _enterNamePrefab;

    [SerializeField]
    private TavernLobbyPreview _previewPrefab;

    [SerializeField]
    private ItemShop _shopPrefab;

    [SerializeField]
    private GUIRoot.Anchor _natMenuAnchor = GUIRoot.Anchor.Center;

    [SerializeField]
    private NatMenuGui _natMenuPrefab;

    [SerializeField]
    private UISlicedSprite _natSymbol;

    [SerializeField]
    private GUIRoot.Anchor _facebookWindowAnchor = GUIRoot.Anchor.Center;

    [SerializeField]
    private FacebookWindowGUI _facebookWindowPrefab;

    [SerializeField]
    private GameObject _facebookNewFriendIcon;

    [SerializeField]
    private GameObject _newVersionExists;

    [SerializeField]
    private UILabel _newVersionLabel;

    private ItemShop shop;

    private TavernLobbyPreview preview;

    private FoundGameGUI foundGameGUI;

    private EnterNameGui enterName;

    private FacebookWindowGUI facebookWindow;

    private NatMenuGui natMenu;

    /// <summary>
    /// Set only by OutroStarted, so that deactivating the enter-name prompt while leaving does not
    /// open the FacebookWindowGUI window; OnEnterNameDeactivate clears it after each run.
    /// </summary>
    private bool donotshowfacebookwindow;

    /// <summary>
    /// Handle of the FindPreviousGame coroutine, used to stop an earlier search before a new one
    /// starts.
    /// </summary>
    private Coroutines.ICoroutineID findPreviousCoroutine;

    /// <summary>
    /// Set by FindPreviousGame to the first game found for the last joined host, or null when the
    /// search yields none.
    /// </summary>
    private IMagickaHostData lastJoinedGame;

    private NATHealth natHealth;

    public IMagickaHostData LastJoinedGame
    {
        get
        {
            return lastJoinedGame;
        }
    }

    public override TavernState StateType
    {
        get
        {
            return TavernState.Multiplayer;
        }
    }

    /// <summary>
    /// Set just before each change to JoinCreate: QuickPlay, CreateServer, or Previously when the
    /// player accepts rejoining a found game.
    /// </summary>
    public MultiplayerType Type
    {
        get;
        private set;
    }

    public override void Back()
    {
        Tavern.Close();
    }

    private void preview_Clicked(int index)
    {
        // The back button stays disabled while the shop is open; shop_OnDeactivate turns it on
        // again.
        Tavern.BackButtonHardEnabled = false;
        shop = ItemShop.GetShop(_shopPrefab);
        shop.Activate(Services.LocalProfile.GetTotalShopInfo(), null);
        shop.OnDeactivate += shop_OnDeactivate;
    }

    private void shop_OnDeactivate()
    {
        Tavern.BackButtonHardEnabled = true;
        preview.ShowPreview();
        // The handler removes itself, so a later click, which subscribes again, does not leave two
        // handlers on the same shop.
        shop.OnDeactivate -= shop_OnDeactivate;
    }

    private void OnDestroy()
    {
        if (shop != null)
        {
            shop.OnDeactivate -= shop_OnDeactivate;
        }
        if (natMenu != null)
        {
            // These windows are attached through GuiRoot rather than created under this screen, so
            // they are destroyed here along with it; the shop is only unsubscribed.
            Object.Destroy(natMenu.gameObject);
        }
        if (enterName != null)
        {
            Object.Destroy(enterName.gameObject);
        }
        if (facebookWindow != null)
        {
            Object.Destroy(facebookWindow.gameObject);
        }
        if (foundGameGUI != null)
        {
            Object.Destroy(foundGameGUI.gameObject);
        }
    }

    private void ShowEnterName()
    {
        if (enterName == null)
        {
            enterName = Services.GuiRoot.AttachPrefab(_enterNamePrefab, _enterNameAnchor);
        }
        enterName.Activate(OnEnterNameDeactivate);
    }

    private void ShowFacebookWindow(bool goDirectlyToFunction = false)
    {
        if (facebookWindow == null)
        {
            facebookWindow = Services.GuiRoot.AttachPrefab(_facebookWindowPrefab, _facebookWindowAnchor);
        }
        // _facebookNewFriendIcon is handed to the window; IntroStarted hides it on each entry to
        // the screen.
        facebookWindow.Activate(_facebookNewFriendIcon, null);
        if (goDirectlyToFunction)
        {
            facebookWindow.GUI_YES();
        }
    }

    private void OnEnterNameDeactivate()
    {
        // The nick is read again because the prompt may have just changed it.
        _loggedInAsLabel.text = Services.LocalProfile.Buddy.Nick;
        if (!donotshowfacebookwindow)
        {
            // With no choice yet (None) the window opens and asks; with OptIn it goes straight to
            // GUI_YES; any other setting opens nothing.
            if (Services.LocalProfile.FacebookSettings == FacebookOption.None)
            {
                ShowFacebookWindow();
            }
            else if (Services.LocalProfile.FacebookSettings == FacebookOption.OptIn)
            {
                ShowFacebookWindow(true);
            }
        }
        // Cleared every time, so the suppression covers only the one deactivation started in
        // OutroStarted.
        donotshowfacebookwindow = false;
    }

    protected override void IntroStarted(TavernScreen previousState)
    {
        _loggedInAsLabel.text = Services.LocalProfile.Buddy.Nick;
        Services.NetworkManager.TestNetworkConnection();
        Show();
        _facebookNewFriendIcon.SetActiveRecursively(false);
        // NewVersionExists changes only the label's text and colour; _newVersionExists is shown in
        // both cases.
        if (Tavern.NewVersionExists)
        {
            _newVersionLabel.text = string.Format("!! Version {0} !!", Services.GameVersion);
            _newVersionLabel.color = Color.red;
        }
        else
        {
            _newVersionLabel.text = string.Format("Version {0}", Services.GameVersion);
            _newVersionLabel.color = Color.white;
        }
        _newVersionExists.SetActiveRecursively(true);
        // Coming back from the lobby or the waiting screen skips the search; any other previous
        // screen restarts it, stopping the earlier run first.
        if (previousState != null && previousState.StateType != TavernState.Lobby && previousState.StateType != TavernState.MultiplayerWaiting)
        {
            Services.CoroutineManager.StopCoroutine(findPreviousCoroutine);
            findPreviousCoroutine = Services.CoroutineManager.StartCoroutine(FindPreviousGame());
        }
        // A missing nick takes priority: the enter-name prompt opens, and its deactivation decides
        // about the FacebookWindowGUI window instead.
        if (Services.LocalProfile == null || string.IsNullOrEmpty(Services.LocalProfile.LastUsedNick))
        {
            ShowEnterName();
        }
        else if (Services.LocalProfile.FacebookSettings == FacebookOption.None)
        {
            ShowFacebookWindow();
        }
        if (preview == null)
        {
            // The preview is built once and kept; later entries only show it again with its name
            // hidden.
            preview = (TavernLobbyPreview)Object.Instantiate(_previewPrefab);
            // The wizard is lowered 8 local units inside the preview. This happens only at
            // creation, so the offset does not add up over later entries.
            preview.Wizard.transform.localPosition += new Vector3(0f, -8f, 0f);
            preview.transform.parent = Root;
            preview.transform.localPosition = _previewPosition;
            preview.transform.localScale = new Vector3(1f, 1f, 1f);
            preview.Index = 0;
            preview.Clicked += preview_Clicked;
        }
        preview.ShowPreview();
        preview.ShowName(false);
    }

    protected override void OutroStarted(TavernScreen nextState)
    {
        if (facebookWindow != null && facebookWindow.Active)
        {
            facebookWindow.Deactivate();
        }
        if (enterName != null && enterName.Active)
        {
            // Set before Deactivate so OnEnterNameDeactivate, if that call runs it, opens no
            // window while the screen is leaving.
            donotshowfacebookwindow = true;
            enterName.Deactivate();
        }
        if (natMenu != null && natMenu.Active)
        {
            natMenu.Deactivate();
        }
        if (shop != null)
        {
            // Unsubscribed so that closing the shop after leaving does not re-enable the back
            // button or reshow this screen's preview.
            shop.OnDeactivate -= shop_OnDeactivate;
        }
        base.OutroStarted(nextState);
    }

    private IEnumerator FindPreviousGame()
    {
        // Runs only when the profile holds a valid last joined host; otherwise the coroutine ends
        // at once.
        if (Services.LocalProfile.LastJoinedHost != MagickaServerUtil.AccountId.Invalid)
        {
            IClient client = Services.NetworkClient;
            // Aborting first clears any client operation in progress. The search then asks for
            // games by that host with the current game version.
            client.Abort();
            client.SearchForGames(Services.LocalProfile.LastJoinedHost, Services.GameVersion);
            // Polls once per frame until the client reports Finished.
            while (client.Status != ClientStatus.Finished)
            {
                yield return null;
            }
            // Cleared before the result is read, so aborted and failed searches also leave it
            // null.
            lastJoinedGame = null;
            switch (client.Result)
            {
                case Result.Succeeded:
                    {
                        if (client.Games.Count <= 0)
                        {
                            break;
                        }
                        // Only the first game in the result is offered; an empty list or a null
                        // entry ends the search without a popup.
                        lastJoinedGame = client.Games[0];
                        if (lastJoinedGame == null)
                        {
                            break;
                        }
                        if (foundGameGUI == null)
                        {
                            foundGameGUI = Services.GuiRoot.AttachPrefab(_foundGamePrefab, GUIRoot.Anchor.Center);
                        }
                        foundGameGUI.Activate(FoundGameCallback);
                        break;
                    }
                case Result.Aborted:
                    {
                        // An aborted search ends quietly, with no message.
                        yield break;
                    }
                default:
                    {
                        // MissingLicense and BadToken also log the player out and switch to Login.
                        // Every failing result then shows a message whose text key is
                        // Network_Error_ followed by the error's name, with its numeric code
                        // passed to Fetch.
                        if (client.Error == Error.MissingLicense || client.Error == Error.BadToken)
                        {
                            Services.PlayerAccount.Logout();
                            Tavern.ChangeTo(TavernState.Login);
                        }
                        string message = Services.TextFetcher.Fetch("Network_Error_" + client.Error, (int)client.Error);
                        Services.MessageHandler.ShowMessage(message);
                        yield break;
                    }
            }
        }
    }

    private void FoundGameCallback(bool yes)
    {
        if (yes)
        {
            Type = MultiplayerType.Previously;
            Tavern.ChangeTo(TavernState.JoinCreate);
        }
        // The popup is closed for both answers; a no keeps the player on this screen.
        foundGameGUI.Deactivate();
    }

    public void GUI_Logout()
    {
        Services.PlayerAccount.Logout();
        Tavern.ChangeTo(TavernState.Login);
    }

    private void GUI_Nat()
    {
        if (natMenu == null)
        {
            natMenu = Services.GuiRoot.AttachPrefab(_natMenuPrefab, _natMenuAnchor);
        }
        natMenu.Activate(this);
    }

    private void GUI_Facebook()
    {
        ShowFacebookWindow(true);
    }

    private void GUI_QuickPlay()
    {
        Type = MultiplayerType.QuickPlay;
        Tavern.ChangeTo(TavernState.JoinCreate);
    }

    private void GUI_PlayWithFriends()
    {
        Tavern.ChangeTo(TavernState.PlayWithFriends);
    }

    private void GUI_ManageFriends()
    {
        Tavern.ChangeTo(TavernState.ManageFriends);
    }

    private void GUI_DEBUG_ForceServer()
    {
        // Same effect as GUI_CreateGame.
        Type = MultiplayerType.CreateServer;
        Tavern.ChangeTo(TavernState.JoinCreate);
    }

    private void GUI_CreateGame()
    {
        Type = MultiplayerType.CreateServer;
        Tavern.ChangeTo(TavernState.JoinCreate);
    }

    private void GUI_Update()
    {
        Application.OpenURL("market://details?q=pname:com.ixreno.imagicka/");
    }

    public void NatHealth(NATHealth health)
    {
        natHealth = health;
        // The sprite name is NATstatus followed by the enum value's name, so each NATHealth value
        // selects its own sprite.
        _natSymbol.spriteName = "NATstatus" + health;
    }

    public NATHealth GetNATHealth()
    {
        return natHealth;
    }
}
