using MagickaServerUtil.Data;
using UnityEngine;

/// <summary>
/// The first scene's object: creates and registers the services and lives across scene loads.
/// The GUI root, message handler and camera are its children in the scene, so they live on too.
/// </summary>
public class ServicesSetup : MonoBehaviour
{
    [SerializeField]
    private TextFetcher _textFetcher;
    [SerializeField]
    private GUIRoot _guiRoot;
    [SerializeField]
    private MessageHandler _messageHandler;
    [SerializeField]
    private Camera2D _camera;

    private Language language;

    private void Awake()
    {
        UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
        Services.GameSettings = new GameSettings();
        Services.LocalProfile = LocalProfile.Load();
        Services.StaticDatabase = new StaticDatabase();
        Services.LogicData = Resources.Load<LogicData>("LogicData");
        Services.Store = new AndroidStore();
        Services.NetworkManager = base.gameObject.AddComponent<NetworkManager>();
        Services.StatsOwner = new StatsOwner();
        Services.PlayerAccount = new PlayerAccount();
        Services.CoroutineManager = base.gameObject.AddComponent<Coroutines>();
        Services.SoundManager = new SoundManager();
        Services.InputManager = base.gameObject.AddComponent<InputManager>();
        Services.NetworkClient = new MagickaServer.Client.Implementation.Client();
        this.language = Services.GameSettings.Language;
        this._textFetcher.Load(this.language);
        Services.TextFetcher = this._textFetcher;
        Services.GuiRoot = this._guiRoot;
        Services.MessageHandler = this._messageHandler;
        Services.Camera = this._camera;
        Services.IsAvailable = true;
    }

    // The profile is kept when the game closes.
    private void OnApplicationQuit()
    {
        Services.LocalProfile.Save();
    }

    private void Update()
    {
        // The texts follow the settings' language, which the language select screen changes.
        if (Services.GameSettings.Language != this.language)
        {
            this.language = Services.GameSettings.Language;
            this._textFetcher.Load(this.language);
        }
        // Android's back button.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Services.InvokeBackAction();
        }
    }
}
