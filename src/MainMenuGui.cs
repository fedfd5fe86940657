/*
 * Drives the main menu: starting play, opening a lazily created tavern, shop and options, debug
 * profile tools, Photon server switching, and start-up stats. Awake shows the menu and sends
 * stats, then opens the tavern directly when the static Mode asks for it and resets Mode. Opening
 * the tavern enables the component so that FixedUpdate hides the menu two fixed steps later;
 * closing the tavern calls ShowGui again. ShowGui and HideGui also own the ambient sound handle.
 */
using System;
using UnityEngine;

public class MainMenuGui : MonoBehaviour
{
    public static MainMenuGui.ShowMode Mode { get; set; }

    /// <summary>
    /// True when no start level is stored or it is still the start or tutorial scene, i.e. the
    /// player has not moved past the opening.
    /// </summary>
    private bool FirstGame
    {
        get
        {
            return !(Services.LocalProfile.StartLevel != null && Services.LocalProfile.StartLevel != this._startSceneId && Services.LocalProfile.StartLevel != this._tutorialSceneId);
        }
    }

    private void GUI_StartClicked()
    {
        // New players go to the tutorial, with a stat event; anyone else opens the world map.
        if (this.FirstGame)
        {
            Services.StatsOwner.SendData(new Stats.KeyValueData("start_tutorial", false));
            Services.LoadScene(this._tutorialSceneId, true);
        }
        else
        {
            Services.LoadWorldMapScene();
        }
    }

    private void GUI_QuitClicked()
    {
        Application.Quit();
    }

    private void GUI_TavernClicked()
    {
        // Created and subscribed only once, so repeated clicks just show the same tavern.
        if (this.tavern == null)
        {
            this.tavern = Services.GuiRoot.AttachPrefab<Tavern>(this._tavernPrefab, GUIRoot.Anchor.Bottom);
            this.tavern.OnCloseTavern += this.GUI_TavernClosed;
        }
        this.tavern.Show();
        // Starts the FixedUpdate countdown that hides the menu behind the tavern.
        base.enabled = true;
    }

    private void GUI_StoreClicked()
    {
        if (this.itemShop == null)
        {
            this.itemShop = ItemShop.GetShop(this._itemShopPrefab);
        }
        this.itemShop.Activate(Services.LocalProfile.GetTotalShopInfo(), null);
    }

    private void GUI_UnlockAllLevels()
    {
        Services.LocalProfile.UnlockAllLevels();
        // Moving the start level off the start and tutorial scenes makes FirstGame false
        // afterwards, unless the debug scene is one of them.
        if (this.FirstGame)
        {
            Services.LocalProfile.StartLevel = this._debugUnlockLevelsScene;
        }
    }

    private void GUI_ClearProfile()
    {
        Services.LocalProfile.Clear();
        Services.GameSettings.Delete();
        AchievementListener.Clear();
        // The stats user id is refreshed from the cleared profile.
        Services.StatsOwner.UpdateUserId(Services.LocalProfile.GetUserId());
    }

    private void GUI_SpecialClearProfile()
    {
        // Unlike the plain clear, game settings are kept except difficulty, which goes back to
        // Normal, and the profile is seeded with the configured money and unlocked scenes.
        Services.LocalProfile.Clear();
        AchievementListener.Clear();
        Services.GameSettings.Difficulty = DifficultySetting.Normal;
        Services.LocalProfile.Money = this._specialDebugMoney;
        foreach (SceneId sceneId in this._specialDebugScenes)
        {
            Services.LocalProfile.UnlockLevel(sceneId);
        }
    }

    private void GUI_OptionsClicked()
    {
        if (this.options == null)
        {
            this.options = Services.GuiRoot.AttachPrefab<OptionsScreen>(this._optionsPrefab, GUIRoot.Anchor.Center);
        }
        this.options.Show(OptionsScreen.State.MainMenu, null);
    }

    private void GUI_TavernClosed()
    {
        this.ShowGui();
    }

    private void GUI_ChangePhotonAddressLocalhost()
    {
        this.SetPhotonAddress("127.0.0.1");
    }

    private void GUI_ChangePhotonAddressSolvonor()
    {
        this.SetPhotonAddress("int.gamestudio.example");
    }

    private void GUI_PhotonCustomAddress()
    {
        this.SetPhotonAddress(this._photonCustomAddressInput.text);
    }

    private void GUI_DebugMenu()
    {
        // A fresh instance is attached on every click; unlike the tavern, options and shop, it is
        // not kept in a field.
        DebugMenu debugMenu = Services.GuiRoot.AttachPrefab<DebugMenu>(this._debugMenuPrefab, GUIRoot.Anchor.Bottom);
        debugMenu.Show();
    }

    private void SetPhotonAddress(string address)
    {
        // A fixed port is appended and the change is announced, and the input field is set to the
        // host so it shows the current choice.
        Services.ChangePhotonAddress(address + ":4530");
        Services.MessageHandler.ShowMessage("Changed Photon server to " + address, null);
        this._photonCustomAddressInput.text = address;
    }

    /// <summary>
    /// Destroys the tavern, options and shop panels this menu created and stops its ambient sound,
    /// so none of them outlive the menu.
    /// </summary>
    private void OnDestroy()
    {
        if (this.tavern != null)
        {
            this.tavern.OnCloseTavern -= this.GUI_TavernClosed;
            UnityEngine.Object.Destroy(this.tavern.gameObject);
        }
        if (this.options != null)
        {
            UnityEngine.Object.Destroy(this.options.gameObject);
        }
        if (this.itemShop != null)
        {
            UnityEngine.Object.Destroy(this.itemShop.gameObject);
        }
        if (this.ambientSound != null)
        {
            this.ambientSound.Stop();
        }
    }

    private void Awake()
    {
        this.SetupGui();
        // first_startup is sent on every Awake while FirstGame holds, not just once.
        if (this.FirstGame)
        {
            Stats.KeyValueData startupData = new Stats.KeyValueData("first_startup", false);
            startupData.AddValue("selected_language", LocalisationUtility.ToISO639_1(Services.GameSettings.Language));
            Services.StatsOwner.SendData(startupData);
        }
        // FirstTime is static, so the start_game and OS stats go out once per run even when the
        // menu scene loads again.
        if (MainMenuGui.FirstTime)
        {
            Services.StatsOwner.SendData(new Stats.KeyValueData("start_game", false));
            Services.StatsOwner.SendData(new Stats.MetaData("os-language", LocalisationUtility.ToISO639_1(Application.systemLanguage), false));
            Services.StatsOwner.SendData(new Stats.MetaData("os-version", SystemInfo.operatingSystem, true));
            MainMenuGui.FirstTime = false;
        }
        // Disabled so that FixedUpdate stays idle until the tavern is opened.
        base.enabled = false;
        if (MainMenuGui.Mode == MainMenuGui.ShowMode.Tavern)
        {
            this.GUI_TavernClicked();
        }
        // Reset so that only the load right after Mode was set opens the tavern.
        MainMenuGui.Mode = MainMenuGui.ShowMode.Normal;
    }

    private void FixedUpdate()
    {
        // The first step after enabling only arms the flag; the second hides the menu, disables
        // the component and disarms the flag, so each enable gives a one-step delay.
        if (!this.disableOnNextUpdate)
        {
            this.disableOnNextUpdate = true;
        }
        else
        {
            this.HideGui();
            base.enabled = false;
            this.disableOnNextUpdate = false;
        }
    }

    private void ShowGui()
    {
        NGUITools.SetActive(base.gameObject, true);
        NGUITools.SetActive(this._mainStuffObject, true);
        // On a first game some controls are hidden and others are shown, moved to x 0 and made
        // clickable through their BoxCollider, which each of them must have.
        if (this.FirstGame)
        {
            if (this._hideOnFirst != null)
            {
                foreach (GameObject go in this._hideOnFirst)
                {
                    NGUITools.SetActive(go, false);
                }
            }
            if (this._showOnFirst != null)
            {
                foreach (GameObject go in this._showOnFirst)
                {
                    NGUITools.SetActive(go, true);
                    Vector3 localPosition = go.transform.localPosition;
                    localPosition.x = 0f;
                    go.transform.localPosition = localPosition;
                    go.GetComponent<BoxCollider>().enabled = true;
                }
            }
        }
        if (this._debugRoot != null)
        {
            // Debug controls appear only when the inspector flag is set and the build is not a
            // release build.
            NGUITools.SetActive(this._debugRoot, this._showDebug && !Services.ReleaseBuild);
        }
        // Stopping the previous sound first keeps a re-shown menu from playing two ambient sounds.
        if (this.ambientSound != null)
        {
            this.ambientSound.Stop();
        }
        this.ambientSound = Services.SoundManager.CreateSound(this._ambientSound, true);
    }

    private void HideGui()
    {
        NGUITools.SetActive(base.gameObject, false);
        if (this.ambientSound != null)
        {
            this.ambientSound.Stop();
            // Cleared so that ShowGui and OnDestroy do not stop it again.
            this.ambientSound = null;
        }
    }

    private void SetupGui()
    {
        this.ShowGui();
    }

    [SerializeField]
    private SceneId _startSceneId;

    [SerializeField]
    private SceneId _tutorialSceneId;

    [SerializeField]
    private Tavern _tavernPrefab;

    [SerializeField]
    private ItemShop _itemShopPrefab;

    [SerializeField]
    private OptionsScreen _optionsPrefab;

    [SerializeField]
    private GameObject _mainStuffObject;

    [SerializeField]
    private SoundClip _ambientSound;

    [SerializeField]
    private GameObject _debugRoot;

    [SerializeField]
    private GameObject[] _hideOnFirst;

    [SerializeField]
    private GameObject[] _showOnFirst;

    [SerializeField]
    private UIInput _photonCustomAddressInput;

    [SerializeField]
    private DebugMenu _debugMenuPrefab;

    [SerializeField]
    private SceneId _debugUnlockLevelsScene;

    [SerializeField]
    private SceneId[] _specialDebugScenes;

    private Tavern tavern;

    private ItemShop itemShop;

    private OptionsScreen options;

    private ISound ambientSound;

    private bool disableOnNextUpdate;

    [SerializeField]
    private bool _showDebug = true;

    [SerializeField]
    private int _specialDebugMoney = 10000;

    private static bool FirstTime = true;

    public enum ShowMode
    {
        Normal,
        Tavern
    }
}
