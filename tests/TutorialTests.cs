/*
 * These tests drive a tutorial level in the Host harness. The constructor sets up a GUI root,
 * stats, the tutorial scene, a two-entry text fetcher, a camera and an inactive level object whose
 * counter target is 3, then adds three GUI prefabs. It wires the prefabs and the counter into a
 * TutorialObject and takes one Step so everything starts. The tests check that tutorial items
 * change the disabled elements and that the last item logs the level clear and destroys the
 * tutorial and its GUIs. They also check that text, list and pointer show and hide, that the back
 * button fires a level event, and that BackToBasic only loads a level when one is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class TutorialTests
{
    private TutorialObject tutorial;
    private LevelData level;
    private LevelCounter counter;

    // A tutorial level: GUI root, level data, and the tutorial object with its three GUI prefabs.
    public TutorialTests()
    {
        Host.Reset();
        Services.GuiRoot = new GameObject("root").AddComponent<GUIRoot>();
        Services.StatsOwner = new StatsOwner();
        Services.CurrentScene = Resources.Load<SceneId>("Scenes/Tutorial");
        TextFetcher texts = new GameObject("texts").AddComponent<TextFetcher>();
        Host.SetField(texts, "texts", new Dictionary<string, string> { { "step_title", "Step" }, { "step", "Go" } });
        Services.TextFetcher = texts;
        Services.Camera = new GameObject("camera").AddComponent<Camera2D>();
        GameObject levelObject = new GameObject("level");
        // The level object stays inactive until the counter target and the manager's level data
        // are set, so both start already filled.
        levelObject.active = false;
        level = levelObject.AddComponent<LevelData>();
        counter = levelObject.AddComponent<LevelCounter>();
        Host.SetField(counter, "_target", 3);
        Host.SetField(levelObject.AddComponent<LevelManager>(), "_levelData", level);
        levelObject.active = true;

        TutorialGui panel = Host.CreatePrefab("gui").AddComponent<TutorialGui>();
        foreach (string field in new[] { "_title", "_text", "_backButton", "_quitButton" })
        {
            GameObject child = new GameObject(field);
            child.transform.parent = panel.transform;
            // Fields whose names end in "Button" get the bare GameObject, and the others get a
            // UILabel on it.
            Host.SetField(panel, field, field.EndsWith("Button") ? child : child.AddComponent<UILabel>());
        }
        TutorialListGui list = Host.CreatePrefab("list").AddComponent<TutorialListGui>();
        Host.SetField(list, "_counterLabel", list.gameObject.AddComponent<UILabel>());
        TutorialPointerGui hand = Host.CreatePrefab("hand").AddComponent<TutorialPointerGui>();
        Host.SetField(hand, "_hand", hand.gameObject.AddComponent<UISprite>());
        tutorial = new GameObject("tutorial").AddComponent<TutorialObject>();
        Host.SetField(tutorial, "_tutorialGuiPrefab", panel);
        Host.SetField(tutorial, "_tutorialListPrefab", list);
        Host.SetField(tutorial, "_listCounter", counter);
        Host.SetField(tutorial, "_pointHandPrefab", hand);
        Host.Step();
    }

    [Fact]
    public void ItemFiresItsEventsAndTheLastEndsTheTutorial()
    {
        Host.SetField(level, "_disabledElements", Elements.Fire | Elements.Water | Elements.Cold);
        TutorialItem item = Resources.Load<TutorialItem>("Tutorial/tutorial_elements");
        item.Activate(tutorial);
        // Activating the elements item clears Fire and Water from Fire|Water|Cold, leaving only
        // Cold disabled.
        Assert.Equal(Elements.Cold, level.GetDisabledElements());

        tutorial.ShowText("step_title", "step");
        tutorial.ShowList();
        tutorial.ShowPointer(Vector3.zero, false, TutorialPointerGui.PointMode.Tap);
        Component[] guis = { Object.FindObjectOfType<TutorialGui>(), Object.FindObjectOfType<TutorialListGui>(), Object.FindObjectOfType<TutorialPointerGui>() };
        StringWriter log = new StringWriter();
        TextWriter console = Console.Out;
        // Console output is caught only while the next item runs, to read its "clear_level
        // level=Tutorial" line, and is restored before the Step.
        Console.SetOut(log);
        item.Next.Activate(tutorial);
        Console.SetOut(console);
        Host.Step();
        Assert.Contains("clear_level level=Tutorial", log.ToString());
        Assert.True(tutorial == null);
        // The casts to object show the references are still set, while Unity's overloaded ==
        // reports the objects destroyed after the Step.
        Assert.All(guis, gui => Assert.True((object)gui != null && gui == null));
    }

    [Fact]
    public void ShowsAndHidesTextListAndPointerAndBackFiresTheLevelEvent()
    {
        List<int> events = new List<int>();
        level.OnRawEvent += (id, args) => events.Add(id);
        tutorial.ShowText("step_title", "step");
        TutorialGui panel = Object.FindObjectOfType<TutorialGui>();
        Assert.Equal("Step", ((UILabel)Host.GetField(panel, "_title")).text);
        Assert.Equal("Go", ((UILabel)Host.GetField(panel, "_text")).text);
        GameObject back = (GameObject)Host.GetField(panel, "_backButton");
        // The back button starts hidden and appears only after ShowBackButton. Clicking it raises
        // the single raw level event 3000.
        Assert.False(back.active);
        tutorial.ShowBackButton();
        Assert.True(back.active);
        back.SendMessage("OnClick");
        Assert.Equal(new[] { 3000 }, events);
        tutorial.HideText();
        Assert.False(panel.gameObject.active);

        // The list follows the counter until its update is cancelled.
        tutorial.ShowList();
        TutorialListGui list = Object.FindObjectOfType<TutorialListGui>();
        UILabel label = list.GetComponent<UILabel>();
        // The label reads count/target. It shows 0/3, then 1/3 after one increment and a Step, and
        // stays 1/3 after CancelListUpdate even though the counter is now 2.
        Assert.Equal("0/3", label.text);
        counter.Increment();
        Host.Step();
        Assert.Equal("1/3", label.text);
        tutorial.CancelListUpdate();
        counter.Increment();
        Host.Step();
        Assert.Equal("1/3", label.text);
        // HideList only deactivates the list, so ShowList can make the same object active again.
        tutorial.HideList();
        Assert.False(list.gameObject.active);
        tutorial.ShowList();
        Assert.True(list.gameObject.active);

        // A pointer that stays in the world moves as the camera scrolls (48 pixels a unit).
        tutorial.ShowPointer(new Vector3(2, 1, 0), true, TutorialPointerGui.PointMode.Drag);
        TutorialPointerGui pointer = Object.FindObjectOfType<TutorialPointerGui>();
        // At 48 pixels a unit, world (2, 1) maps to (96, 48). When the camera scrolls to X = 1 the
        // x becomes (2 − 1) × 48 = 48.
        Assert.Equal(new Vector3(96, 48, 0), pointer.transform.localPosition);
        Services.Camera.X = 1;
        Host.Step();
        Assert.Equal(new Vector3(48, 48, 0), pointer.transform.localPosition);
        tutorial.HidePointer();
        Assert.False(pointer.gameObject.active);
    }

    [Fact]
    public void BackToBasicLoadsTheBasicTutorialWhenThereIsOne()
    {
        // With no basic tutorial set, nothing is loaded and the level name stays empty.
        tutorial.BackToBasic();
        Host.Step();
        Assert.Equal("", Application.loadedLevelName);

        Host.SetField(tutorial, "_basicTutorial", Resources.Load<SceneId>("Scenes/BasicTutorial"));
        tutorial.BackToBasic();
        Host.Step();
        // Once a basic tutorial is set, the load changes both the loaded level and
        // Services.CurrentScene to "BasicTutorial".
        Assert.Equal("BasicTutorial", Application.loadedLevelName);
        Assert.Equal("BasicTutorial", Services.CurrentScene.name);
    }
}
