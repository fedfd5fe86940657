/*
 * Static locator holding service references, a stack of back actions, wizards by slot, and
 * scene-loading helpers. The service properties are plain setters with no checks, so each getter
 * returns null until its owner assigns it. LoadScene records CurrentScene before loading so the
 * new scene can read it. The level then calls FinishSceneSetup to notify SceneFinishedSetup
 * subscribers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using MagickaServer.Client.Interfaces;
using UnityEngine;

/// <summary>
/// The game's static locator. ServicesSetup creates and registers the services at start;
/// scene objects (level manager, HUD, magic buttons, factory, prefabs) register themselves.
/// </summary>
public static class Services
{
    /// <summary>
    /// Used as a stack: the last pushed action is the one the back button runs.
    /// </summary>
    private static readonly List<Action> backActions = new List<Action>();
    private static readonly List<IWizard> wizards = new List<IWizard>();

    public static event Action<SceneId> SceneFinishedSetup;

    #region Properties
    public static bool IsAvailable { get; set; }
    public static bool ReleaseBuild { get { return false; } }
    public static string GameVersion { get { return "1.0"; } }
    public static CultureInfo DataCulture { get { return CultureInfo.InvariantCulture; } }
    public static CultureInfo PresentationCulture { get { return CultureInfo.InvariantCulture; } }
    public static int LocalWizardIndex { get; set; }
    /// <summary>
    /// -1 is the starting value, and LoadScene restores it when resetEncounter is true.
    /// </summary>
    public static int StartAtEncounter { get; set; } = -1;
    public static SceneId CurrentScene { get; set; }

    public static Camera2D Camera { get; set; }
    public static InputManager InputManager { get; set; }
    public static GUIRoot GuiRoot { get; set; }
    public static HudGui HudGui { get; set; }
    public static MagicButtons MagicButtons { get; set; }
    public static LocalProfile LocalProfile { get; set; }
    public static NetworkManager NetworkManager { get; set; }
    public static IClient NetworkClient { get; set; }
    public static PlayerAccount PlayerAccount { get; set; }
    public static GameSettings GameSettings { get; set; }
    public static TextFetcher TextFetcher { get; set; }
    public static MessageHandler MessageHandler { get; set; }
    public static SoundManager SoundManager { get; set; }
    public static StatsOwner StatsOwner { get; set; }
    public static StaticDatabase StaticDatabase { get; set; }
    public static LevelManager LevelManager { get; set; }
    public static LogicData LogicData { get; set; }
    public static Factory Factory { get; set; }
    public static PrefabManager PrefabManager { get; set; }
    public static Coroutines CoroutineManager { get; set; }
    public static IStore Store { get; set; }
    #endregion

    #region Back actions
    public static void PushBackAction(Action action)
    {
        backActions.Add(action);
    }

    public static void PopBackAction(Action action)
    {
        // LastIndexOf removes only the most recent push of an equal delegate, so an action pushed
        // twice needs two pops. An action that is not present is ignored.
        int index = backActions.LastIndexOf(action);
        if (index >= 0)
        {
            backActions.RemoveAt(index);
        }
    }

    /// <summary>Invokes the top back action (Android's back button); false when there is none.</summary>
    public static bool InvokeBackAction()
    {
        if (backActions.Count == 0)
        {
            return false;
        }
        // The action runs but stays on the stack; it leaves only when its owner calls
        // PopBackAction, as Tavern.Close does.
        backActions[backActions.Count - 1]();
        return true;
    }
    #endregion

    #region Scenes
    public static void LoadScene(SceneId scene, bool resetEncounter)
    {
        if (resetEncounter)
        {
            StartAtEncounter = -1;
        }
        CurrentScene = scene;
        // CurrentScene is set before the load so objects in the new scene can read it. The scene
        // asset's name serves as the level name.
        Application.LoadLevel(scene.name);
    }

    public static void LoadWorldMapScene()
    {
        // A null CurrentScene marks the world map.
        CurrentScene = null;
        Application.LoadLevel("WorldMap");
    }

    public static void ReloadCurrentScene()
    {
        // Reloads by the loaded level's name and leaves CurrentScene and StartAtEncounter as they
        // are.
        Application.LoadLevel(Application.loadedLevelName);
    }

    /// <summary>Raised by the level once its scene is set up.</summary>
    public static void FinishSceneSetup(SceneId scene)
    {
        // An event with no subscribers is null, hence the check.
        if (SceneFinishedSetup != null)
        {
            SceneFinishedSetup(scene);
        }
    }

    public static void ChangePhotonAddress(string address)
    {
        // Needs NetworkClient to be set; ServicesSetup sets it in Awake.
        NetworkClient.Address = address;
    }
    #endregion

    #region Wizards
    public static void SetWizard(int index, IWizard wizard)
    {
        // Pads the list with nulls so any slot can be set: SetWizard(3, w) on an empty list adds
        // four nulls, then fills slot 3.
        while (wizards.Count <= index)
        {
            wizards.Add(null);
        }
        wizards[index] = wizard;
    }

    public static IWizard GetWizard(int index)
    {
        // An out-of-range index or an unset slot gives null rather than throwing.
        return index >= 0 && index < wizards.Count ? wizards[index] : null;
    }

    public static IWizard GetLocalWizard()
    {
        return GetWizard(LocalWizardIndex);
    }
    #endregion
}
