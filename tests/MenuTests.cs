using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static ProfileShopTests;
using Object = UnityEngine.Object;

// The main menu in the first scene's world (ProfileShopTests.World); the store is tested there.
public class MenuTests
{
    internal static SceneId Scene(string name) => Resources.Load<SceneId>("Scenes/" + name);

    private static MainMenuGui Menu(string startLevel = null)
    {
        World();
        Services.LocalProfile.StartLevel = startLevel == null ? null : Scene(startLevel);
        SoundClip ambient = ScriptableObject.CreateInstance<SoundClip>();
        Host.SetField(ambient, "_clip", new AudioClip());
        MainMenuGui menu = Add<MainMenuGui>("Menu", null, "_startSceneId", Scene("BasicTutorial"), "_tutorialSceneId", Scene("Tutorial"),
            "_tavernPrefab", Add<Tavern>("Tavern", null, "_screens", new TavernScreen[0]), "_optionsPrefab", Add<OptionsScreen>("Options", null),
            "_debugMenuPrefab", Add<DebugMenu>("Debug", null), "_mainStuffObject", new GameObject("Buttons"), "_ambientSound", ambient,
            "_photonCustomAddressInput", Add<UIInput>("Address", null), "_debugUnlockLevelsScene", Scene("Village"),
            "_specialDebugScenes", new[] { Scene("Village"), Scene("Forest") });
        menu.gameObject.SetActive(true);
        return menu;
    }

    private static int Playing() => Object.FindObjectsOfType<AudioSource>().Count(s => s.isPlaying);

    private static Dictionary<string, SceneId.ItemState> Levels() => (Dictionary<string, SceneId.ItemState>)Host.GetField(Services.LocalProfile, "levels");

    [Theory]
    [InlineData(null, "Tutorial")]
    [InlineData("BasicTutorial", "Tutorial")]
    [InlineData("Tutorial", "Tutorial")]
    [InlineData("Village", "WorldMap")]
    public void StartLoadsTheTutorialOnTheFirstGameElseTheWorldMap(string startLevel, string loaded)
    {
        Menu(startLevel).SendMessage("GUI_StartClicked");
        Host.Step();
        Assert.Equal(loaded, Application.loadedLevelName);
    }

    [Fact]
    public void TavernHidesTheMenuAndItsAmbientLoopTwoStepsLaterUntilItCloses()
    {
        MainMenuGui menu = Menu();
        Assert.Equal(1, Playing());
        menu.SendMessage("GUI_TavernClicked");
        Assert.True(Object.FindObjectOfType<Tavern>().gameObject.activeSelf);
        Host.Step();
        Assert.True(menu.gameObject.activeSelf);
        Host.Step();
        Assert.False(menu.gameObject.activeSelf);
        Assert.Equal(0, Playing());
        Services.InvokeBackAction();
        Assert.True(menu.gameObject.activeSelf);
        Assert.Equal(1, Playing());
    }

    [Fact]
    public void OptionsAndDebugMenuOpenAndBackClosesThem()
    {
        MainMenuGui menu = Menu();
        menu.SendMessage("GUI_OptionsClicked");
        OptionsScreen options = Object.FindObjectOfType<OptionsScreen>();
        Assert.True(options.gameObject.activeSelf);
        Services.InvokeBackAction();
        Assert.False(options.gameObject.activeSelf);
        menu.SendMessage("GUI_DebugMenu");
        DebugMenu debug = Object.FindObjectOfType<DebugMenu>();
        Assert.True(debug.gameObject.activeSelf);
        Services.InvokeBackAction();
        Host.Step();
        Assert.True(debug == null);
    }

    [Fact]
    public void QuitEndsTheApplication()
    {
        Menu().SendMessage("GUI_QuitClicked");
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void DebugButtonsUnlockLevelsAndClearTheProfile()
    {
        MainMenuGui menu = Menu();
        menu.SendMessage("GUI_UnlockAllLevels");
        Assert.Equal(4, Levels().Count);
        Assert.Same(Scene("Village"), Services.LocalProfile.StartLevel);

        Services.GameSettings.Difficulty = DifficultySetting.Hard;
        PlayerPrefs.SetInt("Achievements", 3);
        menu.SendMessage("GUI_SpecialClearProfile");
        Assert.Equal(new[] { "Village", "Forest" }, Levels().Keys);
        Assert.Equal(10000, Services.LocalProfile.Money);
        Assert.Equal(DifficultySetting.Normal, Services.GameSettings.Difficulty);
        Assert.False(PlayerPrefs.HasKey("Achievements"));

        Services.GameSettings.Difficulty = DifficultySetting.Hard;
        menu.SendMessage("GUI_ClearProfile");
        Assert.Empty(Levels());
        Assert.Equal(DifficultySetting.Normal, new GameSettings().Difficulty);
        Assert.Equal(Services.LocalProfile.GetUserId(), Host.GetField(Services.StatsOwner, "userId"));
    }

    [Fact]
    public void ServerButtonsSetTheClientAddressAndTellThePlayer()
    {
        MainMenuGui menu = Menu();
        UIInput input = (UIInput)Host.GetField(menu, "_photonCustomAddressInput");
        menu.SendMessage("GUI_ChangePhotonAddressLocalhost");
        Assert.Equal("127.0.0.1:4530", Services.NetworkClient.Address);
        Assert.Equal("127.0.0.1", input.text);
        Assert.Equal("Changed Photon server to 127.0.0.1", ((UILabel)Host.GetField(Object.FindObjectOfType<MessageGui>(), "_text")).text);
        menu.SendMessage("GUI_ChangePhotonAddressSolvonor");
        Assert.Equal("int.gamestudio.example:4530", Services.NetworkClient.Address);
        input.text = "localhost";
        menu.SendMessage("GUI_PhotonCustomAddress");
        Assert.Equal("localhost:4530", Services.NetworkClient.Address);
    }

    [Fact]
    public void StatsRecordFirstStartEachTimeAndGameStartOncePerProcess()
    {
        typeof(MainMenuGui).GetField("FirstTime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
        TextWriter console = System.Console.Out;
        StringWriter log = new StringWriter();
        System.Console.SetOut(log);
        try
        {
            Menu();
            Add<MainMenuGui>("Again", null).gameObject.SetActive(true);
        }
        finally
        {
            System.Console.SetOut(console);
        }
        string text = log.ToString();
        Assert.Equal(2, text.Split("first_startup selected_language=en").Length - 1);
        Assert.Equal(1, text.Split("start_game").Length - 1);
        Assert.Contains("meta os-language=en", text);
    }
}
