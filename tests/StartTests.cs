/*
 * These tests drive the start-up screens through the Host harness. Setup builds the services
 * object inactive, sets its private fields, then activates it. The tests then check that services
 * are registered and that text follows the stored language across a level load. They also cover
 * the back-action stack answering Escape, the language select screen storing the checked language
 * and asking for a scene one step later, and the loading spinner turning until it asks for the
 * main menu. Every test begins with Host.Reset, and the scene tests record requested levels
 * through Host.SceneBuilder instead of loading them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MagickaServerUtil.Data;
using UnityEngine;
using Xunit;

public class StartTests
{
    /// <summary>
    /// The name is kept because later lookups go by it, such as FindChild("Image") in the language
    /// test.
    /// </summary>
    private static GameObject Child(string name, GameObject parent)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    // The first scene's services object, inactive until its fields are set.
    private static ServicesSetup Setup()
    {
        // Clearing Host and PlayerPrefs first stops services and a stored language left by an
        // earlier test from changing this one's results.
        Host.Reset();
        PlayerPrefs.DeleteAll();
        GameObject root = new GameObject("Services");
        root.SetActive(false);
        TextFetcher texts = Child("Texts", root).AddComponent<TextFetcher>();
        Host.SetField(texts, "_languages", new[] { Resources.Load<TextAsset>("Languages/English"), Resources.Load<TextAsset>("Languages/German") });
        ServicesSetup setup = root.AddComponent<ServicesSetup>();
        Host.SetField(setup, "_textFetcher", texts);
        Host.SetField(setup, "_guiRoot", Child("GUI", root).AddComponent<GUIRoot>());
        root.SetActive(true);
        return setup;
    }

    [Fact]
    public void ServicesSetupRegistersServicesAndFollowsTheLanguage()
    {
        // The first fetch of "main_start" gives "Start" with the English and German assets loaded.
        ServicesSetup setup = Setup();
        Assert.True(Services.IsAvailable);
        Assert.Same(setup.GetComponentInChildren<GUIRoot>(), Services.GuiRoot);
        Assert.IsType<AndroidStore>(Services.Store);
        Assert.All(new object[] { Services.LocalProfile, Services.StaticDatabase, Services.LogicData, Services.NetworkManager, Services.StatsOwner,
            Services.PlayerAccount, Services.CoroutineManager, Services.SoundManager, Services.InputManager, Services.NetworkClient }, Assert.NotNull);
        Assert.Equal("Start", Services.TextFetcher.Fetch("main_start"));
        // Storing German and loading a level with one Step changes the same key to "Spielen". The
        // non-null check relies on Unity's overloaded ==, so it shows the services object was not
        // destroyed by the load.
        GameSettings.DefaultLanguage = (int)Language.German;
        Application.LoadLevel("MainMenu");
        Host.Step();
        Assert.True(setup != null);
        Assert.Equal("Spielen", Services.TextFetcher.Fetch("main_start"));
    }

    [Fact]
    public void EscapeInvokesTheTopBackAction()
    {
        Setup();
        List<string> calls = new List<string>();
        Action first = () => calls.Add("first");
        // Pushing calls.Clear and then popping a new Action built from it removes that entry,
        // because delegates compare equal by target and method, not by instance; "first" is left
        // on top.
        Services.PushBackAction(first);
        Services.PushBackAction(new Action(calls.Clear));
        Services.PopBackAction(new Action(calls.Clear));
        // A step with no key pressed must not run any back action.
        Host.Step();
        Assert.Empty(calls);
        Host.PressKey(KeyCode.Escape);
        Host.Step();
        // The pop comes after the step, so the assertion sees the single call that Escape made on
        // the top action.
        Services.PopBackAction(first);
        Assert.Equal(new[] { "first" }, calls);
    }

    [Fact]
    public void LanguageSelectStoresTheCheckedLanguageAndLoadsTheMenu()
    {
        Host.Reset();
        PlayerPrefs.DeleteAll();
        List<string> loaded = new List<string>();
        // Requested level names go into loaded in order, so the tests can check both the name and
        // when it was asked for.
        Host.SceneBuilder = loaded.Add;
        GameObject select = new GameObject("Select");
        select.SetActive(false);
        GameObject grid = Child("Grid", select);
        GameObject entry = Child("Entry", grid);
        UICheckbox box = entry.AddComponent<UICheckbox>();
        // Every checkbox copied from this entry shares the grid as its radio root, so checking one
        // unchecks the others.
        box.radioButtonRoot = grid;
        box.eventReceiver = select;
        box.functionName = "OnCheck";
        Child("Label", entry).AddComponent<UILabel>();
        Child("Image", entry).AddComponent<UISprite>();
        LanguageSelectGui.LanguageName german = new LanguageSelectGui.LanguageName();
        Host.SetField(german, "_lang", Language.German);
        Host.SetField(german, "_name", "Deutsch");
        LanguageSelectGui gui = select.AddComponent<LanguageSelectGui>();
        Host.SetField(gui, "_grid", grid.AddComponent<UIGrid>());
        Host.SetField(gui, "_entryPrefab", entry);
        Host.SetField(gui, "_names", new[] { german });
        select.SetActive(true);
        // After one step the grid holds two checkboxes: English first and checked, then the
        // Deutsch entry from _names with a sprite named "German".
        Host.Step();

        UICheckbox[] boxes = grid.GetComponentsInChildren<UICheckbox>();
        Assert.Equal(new[] { "English", "Deutsch" }, boxes.Select(b => b.GetComponentInChildren<UILabel>().text));
        Assert.Equal("German", boxes[1].transform.FindChild("Image").GetComponent<UISprite>().spriteName);
        Assert.Equal(new[] { true, false }, boxes.Select(b => b.isChecked));
        boxes[1].SendMessage("OnClick");
        Assert.False(boxes[0].isChecked);
        // Pressing select stores the language at once, but "LoadMainMenu" is only requested on the
        // following Step.
        gui.SendMessage("GUI_SelectClicked");
        Assert.Equal((int)Language.German, GameSettings.DefaultLanguage);
        Assert.Empty(loaded);
        Host.Step();
        Assert.Equal(new[] { "LoadMainMenu" }, loaded);
    }

    [Fact]
    public void SpinnerTurnsUntilTheMainMenuLoads()
    {
        Host.Reset();
        List<string> loaded = new List<string>();
        Host.SceneBuilder = loaded.Add;
        GameObject loading = new GameObject("Loading");
        loading.SetActive(false);
        Transform spinner = Child("Spinner", loading).transform;
        // The spinner transform is set while the object is inactive, before LoadMainMenu starts.
        Host.SetField(loading.AddComponent<LoadMainMenu>(), "_rotator", spinner);
        loading.SetActive(true);
        Host.Run(0.04f);
        Assert.Empty(loaded);
        Quaternion r = spinner.localRotation;
        // After 0.04 s no scene has been asked for. The rotation has a non-zero z part and unit
        // length (x²+y²+z²+w² = 1 to four places), so the spinner has turned about z.
        Assert.NotEqual(0f, r.z);
        Assert.Equal(1f, r.x * r.x + r.y * r.y + r.z * r.z + r.w * r.w, 4);
        // By 0.14 s in total, "MainMenu" has been requested exactly once.
        Host.Run(0.1f);
        Assert.Equal(new[] { "MainMenu" }, loaded);
    }
}
