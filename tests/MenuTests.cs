/*
 * Tests the main menu's button handlers. Menu builds the world, sets the profile's start level,
 * and builds a MainMenuGui with stub prefabs, an ambient sound, an address input and debug scenes,
 * then activates it. Tests send GUI_ messages with SendMessage and check the loaded level, the
 * number of playing audio sources, the profile's levels and money, the client address, the quit
 * flag, and lines written to the console.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static ProfileShopTests;
using Object = UnityEngine.Object;

public class MenuTests
{
    /// <summary>
    /// Loads a scene asset by name. Other test classes reach it through using static.
    /// </summary>
    internal static SceneId Scene(string name) => Resources.Load<SceneId>("Scenes/" + name);

    private static MainMenuGui Menu(string start = null)
    {
        World();
        // A null start leaves the profile without a start level, as on a first game.
        Services.LocalProfile.StartLevel = start == null ? null : Scene(start);
        var sound = ScriptableObject.CreateInstance<SoundClip>();
        Host.SetField(sound, "_clip", new AudioClip());
        var menu = Add<MainMenuGui>("Menu", null, "_startSceneId", Scene("BasicTutorial"), "_tutorialSceneId", Scene("Tutorial"),
            "_tavernPrefab", Add<Tavern>("T", null, "_screens", new TavernScreen[0]), "_optionsPrefab", Add<OptionsScreen>("O", null),
            "_debugMenuPrefab", Add<DebugMenu>("D", null), "_ambientSound", sound, "_photonCustomAddressInput", Add<UIInput>("A", null),
            "_debugUnlockLevelsScene", Scene("Village"), "_specialDebugScenes", new[] { Scene("Village"), Scene("Forest") });
        menu.gameObject.SetActive(true);
        return menu;
    }

    /// <summary>
    /// The count of playing sources stands for whether the ambient sound is on.
    /// </summary>
    private static int Playing() => Object.FindObjectsOfType<AudioSource>().Count(s => s.isPlaying);

    private static ICollection<string> Levels() => ((Dictionary<string, SceneId.ItemState>)Host.GetField(Services.LocalProfile, "levels")).Keys;

    /// <summary>
    /// No start level, or either tutorial as the start, loads Tutorial. Any other start goes to
    /// WorldMap.
    /// </summary>
    [Theory]
    [InlineData(null, "Tutorial")]
    [InlineData("BasicTutorial", "Tutorial")]
    [InlineData("Tutorial", "Tutorial")]
    [InlineData("Village", "WorldMap")]
    public void StartLoadsTheTutorialOnTheFirstGameElseTheWorldMap(string start, string loaded)
    {
        Menu(start).SendMessage("GUI_StartClicked");
        // The level load takes effect on the next step.
        Host.Step();
        Assert.Equal(loaded, Application.loadedLevelName);
    }

    [Fact]
    public void TavernHidesMenuAndAmbientTwoStepsLaterUntilClosedOptionsAndDebugMenu()
    {
        var menu = Menu();
        // Ambient keeps playing for one step after the tavern opens and stops on the second. The
        // back action closing the tavern starts it again.
        menu.SendMessage("GUI_TavernClicked");
        Host.Step();
        Assert.Equal(1, Playing());
        Host.Step();
        Assert.Equal(0, Playing());
        Services.InvokeBackAction();
        Assert.Equal(1, Playing());
        menu.SendMessage("GUI_OptionsClicked");
        menu.SendMessage("GUI_DebugMenu");
        Assert.True(Object.FindObjectOfType<OptionsScreen>() && Object.FindObjectOfType<DebugMenu>());
        // One back action per open screen, then a step, leaves no options or debug menu.
        Services.InvokeBackAction();
        Services.InvokeBackAction();
        Host.Step();
        Assert.False(Object.FindObjectOfType<OptionsScreen>() || Object.FindObjectOfType<DebugMenu>());
    }

    [Fact]
    public void DebugButtonsUnlockLevelsAndClearTheProfile()
    {
        var menu = Menu();
        menu.SendMessage("GUI_UnlockAllLevels");
        // Unlocking all levels gives four entries and sets _debugUnlockLevelsScene, Village, as
        // the start level.
        Assert.Equal(4, Levels().Count);
        Assert.Same(Scene("Village"), Services.LocalProfile.StartLevel);
        menu.SendMessage("GUI_SpecialClearProfile");
        // The special clear keeps exactly the special debug scenes, in order, and sets money to
        // 10000.
        Assert.Equal(new[] { "Village", "Forest" }, Levels());
        Assert.Equal(10000, Services.LocalProfile.Money);
        Services.GameSettings.Difficulty = DifficultySetting.Hard;
        menu.SendMessage("GUI_ClearProfile");
        Assert.Empty(Levels());
        // After the full clear, a fresh GameSettings reads Normal even though the setting was just
        // changed to Hard.
        Assert.Equal(DifficultySetting.Normal, new GameSettings().Difficulty);
    }

    [Fact]
    public void ServerButtonsSetTheClientAddressAndTellThePlayerQuitEnds()
    {
        var menu = Menu();
        menu.SendMessage("GUI_ChangePhotonAddressLocalhost");
        // "M" is the message window's label that World creates.
        Assert.Equal("Changed Photon server to 127.0.0.1", GameObject.Find("M").GetComponent<UILabel>().text);
        ((UIInput)Host.GetField(menu, "_photonCustomAddressInput")).text = "localhost";
        menu.SendMessage("GUI_PhotonCustomAddress");
        // A custom address with no port gets 4530 added.
        Assert.Equal("localhost:4530", Services.NetworkClient.Address);
        menu.SendMessage("GUI_QuitClicked");
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void StatsRecordFirstStartEachTimeAndGameStartOncePerProcess()
    {
        // The static first-start flag is reset, so this test sees a first start whatever ran
        // before it.
        typeof(MainMenuGui).GetField("FirstTime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
        var console = System.Console.Out;
        var log = new StringWriter();
        System.Console.SetOut(log);
        Menu();
        Add<MainMenuGui>("Again", null).gameObject.SetActive(true);
        System.Console.SetOut(console);
        // Split yields one more piece than there are matches. The first-start line is logged
        // twice, once for each menu, while start_game and the language meta line are logged once.
        Assert.Equal(new[] { 3, 2, 2 }, new[] { "first_startup selected_language=en", "start_game", "meta os-language=en" }.Select(s => log.ToString().Split(s).Length));
    }
}
