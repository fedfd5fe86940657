/*
 * Tests the level info window, the episode map list, the message queue and the load screen, using
 * World, Add and Scene from the other test classes. Info builds the world, writes a level state
 * into the profile's levels dictionary through reflection, and builds a hierarchy with a reward
 * prototype and two star rows. It wires that hierarchy into a LevelInfoGui and activates it for
 * the level. GameObject.Find only returns active objects, so a null Find is how the tests check
 * that something is hidden.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static MenuTests;
using static ProfileShopTests;

public class LevelInfoTests
{
    /// <summary>
    /// A label carrying a ConfigText, the component the info window writes its texts through.
    /// </summary>
    private static ConfigText Text(string name, Transform parent) => Add<UILabel>(name, parent).gameObject.AddComponent<ConfigText>();

    private static GameObject Go(string name, Transform parent) => new GameObject(name) { transform = { parent = parent } };

    private static string Label(string name) => GameObject.Find(name).GetComponent<UILabel>().text;

    /// <summary>
    /// GetComponentsInChildren skips inactive objects by default, so only the reward rows currently
    /// shown are returned.
    /// </summary>
    private static string[] Rewards() => GameObject.Find("Rewards").GetComponentsInChildren<UILabel>().Select(l => l.text).ToArray();

    private static LevelInfoGui Info(SceneId level, SceneId.ItemState state)
    {
        World();
        ((Dictionary<string, SceneId.ItemState>)Host.GetField(Services.LocalProfile, "levels"))[level.name] = state;
        var t = Add<UIPanel>("Info", null).transform;
        var rewards = Add<UIGrid>("Rewards", t);
        var proto = Text("Reward", rewards.transform).gameObject.AddComponent<LevelRewardGui>();
        Host.SetField(proto, "_itemName", proto.GetComponent<ConfigText>());
        Host.SetField(proto, "_itemImage", proto.gameObject.AddComponent<UISprite>().gameObject.AddComponent<ConfigSprite>());
        var stars = new[] { new LevelInfoGui.StarData(), new LevelInfoGui.StarData() };
        for (int i = 0; i < 2; i++)
        {
            Host.SetField(stars[i], "_root", Go("Star" + i, t));
            Host.SetField(stars[i], "_text", Add<UILabel>("Score" + i, t));
            Host.SetField(stars[i], "_checkbox", Go("Check" + i, t));
            Host.SetField(stars[i], "_hardCheck", Go("Hard" + i, t));
        }
        var gui = Add<LevelInfoGui>("Gui", t, "_window", Add<AnimationActivator>("Window", t), "_levelNameText", Text("LvName", t), "_levelInfoText", Text("LvDesc", t),
            "_questName", Text("LvQuest", t), "_survivalText", Add<UILabel>("LvSurvival", t), "_survivalTextString", "level_survival_count", "_rewardsHolder", rewards,
            "_rewardPrototype", proto, "_difficultyRoot", Go("Difficulty", t), "_moneyRewardText", Add<UILabel>("LvMoney", t), "_stars", stars,
            "_secretRewardText", "level_secret_reward", "_difficultyButtonLabel", Add<UILabel>("LvToggle", t), "_rewardContainer", Go("RewardBox", t),
            "_moneyContainer", Go("MoneyBox", t));
        // MoneyBox starts at x 100 so the test can measure how far the rewards shift it.
        t.Find("MoneyBox").localPosition = new Vector3(100f, 0f, 0f);
        // The root was created inactive by Add because it has no parent. Activating it here wakes
        // every wired component at once.
        t.gameObject.SetActive(true);
        gui.Activate(level);
        return gui;
    }

    [Fact]
    public void ActivateShowsLevelThenRowHidesSecretsScalesAndShiftsMoney()
    {
        // A copy is edited so the shared loaded asset keeps its original size for other tests.
        var level = (SceneId)Object.Instantiate(Scene("Forest"));
        Host.SetField(level, "_size", LevelSize.Survival);
        // The state is: cleared, 2 normal stars, 1 hard star, clear count 1, and 17 survival
        // waves, which shows as "Best survival: 17 waves".
        var gui = Info(level, SceneId.CreateState(true, 2, 1, 1, 17));
        Assert.Equal(new[] { "The Dark Forest", "The goblins fled into the forest.", "Find the goblin camp.", "300", "Hard", "Best survival: 17 waves",
            "+150", "+300" }, new[] { "LvName", "LvDesc", "LvQuest", "LvMoney", "LvToggle", "LvSurvival", "Score0", "Score1" }.Select(Label));
        Assert.Equal(new[] { "Blue Robe", "Imp" }, Rewards());
        // Star 0 shows its hard check and star 1 its normal check, while the other two stay
        // hidden.
        Assert.Equal(new[] { "Hard0", "Check1" }, new[] { "Check0", "Hard0", "Check1", "Hard1" }.Where(n => GameObject.Find(n) != null));
        // With the secret flag, every reward after the first reads "Secret reward", and the money
        // reward drops from 300 to 75.
        gui.SetupRewards(2, level.Rewards, true);
        Assert.Equal(new[] { "Blue Robe", "Secret reward", "75" }, Rewards().Append(Label("LvMoney")));
        // MoneyBox ends at 100 - 45 * 2 + 6 - 9 = 7.
        Assert.Equal(100f - 45 * 2 + 6 - 9, GameObject.Find("MoneyBox").transform.localPosition.x);
    }

    [Fact]
    public void ButtonsToggleDifficultyRaiseEventsAndBackCloses()
    {
        var gui = Info(Scene("Village"), SceneId.ItemState.None);
        // Choosing hard stores it in GameSettings, and the toggle label then names the other
        // choice, "Normal".
        gui.SendMessage("GUI_SetHard");
        Assert.Equal(DifficultySetting.Hard, Services.GameSettings.Difficulty);
        Assert.Equal("Normal", Label("LvToggle"));
        string events = "";
        gui.OnStartClicked += () => events += "start ";
        gui.OnCancelClicked += () => events += "cancel";
        gui.SendMessage("GUI_StartClicked");
        gui.SendMessage("GUI_CancelClicked");
        Assert.Equal("start cancel", events);
        // The back action closes the window.
        Services.InvokeBackAction();
        Assert.False(gui.Active);
        // After a level that hides difficulty and a star's score, the next level shows both again.
        var odd = (SceneId)Object.Instantiate(Scene("Village"));
        Host.SetField(odd, "_hideDifficulty", true);
        Host.SetField(odd.Rewards, "_starScores", new[] { 0, 250 });
        gui.Activate(odd);
        // The ?? makes the assertion pass only if both the star score and the difficulty root are
        // hidden.
        Assert.Null(GameObject.Find("Score0") ?? GameObject.Find("Difficulty"));
        gui.Deactivate();
        // A normal level after the odd one shows both again, so Activate restores whatever a
        // previous level hid.
        gui.Activate(Scene("Village"));
        Assert.Equal("+100", Label("Score0"));
        Assert.NotNull(GameObject.Find("Difficulty"));
    }

    [Fact]
    public void StatePacksEachFieldApart()
    {
        // A clear count of 300 comes back as 255, while the 1000 survival waves and both star
        // counts come back unchanged.
        var s = SceneId.CreateState(true, 3, 2, 300, 1000);
        Assert.Equal(new[] { 3, 2, 255, 1000 }, new[] { SceneId.StarNumberForState(s, false), SceneId.StarNumberForState(s, true), SceneId.ClearCountForState(s), SceneId.SurvivalCountForState(s) });
        Assert.Equal(SceneId.ItemState.Clear, s & SceneId.ItemState.Clear);
        // The Clear bit is set only when the first argument is true.
        Assert.Equal(SceneId.ItemState.None, SceneId.CreateState(false, 3, 3, 1, 1) & SceneId.ItemState.Clear);
    }

    [Fact]
    public void SetMapsListsUnlockedEpisodesAndAClickActivatesTheMap()
    {
        World();
        ((List<string>)Host.GetField(Services.LocalProfile, "episodes")).Add("Episode2");
        var window = Add<AnimationActivator>("Maps", null);
        var entry = Text("Entry", window.transform).gameObject;
        entry.AddComponent<UISprite>().gameObject.AddComponent<ConfigSprite>();
        var view = Add<MapViewGui>("View", window.transform, "_window", window, "_mapNamesTable", Add<UIGrid>("Table", window.transform), "_mapNamePrototype", entry);
        var maps = new[] { "Episode1", "Locked", "Episode2" }.Select(n => Add<MapObject>(n, new GameObject().transform)).ToArray();
        window.gameObject.SetActive(true);
        var events = new List<object>();
        view.OnActivateMap += events.Add;
        view.OnSwitchToMap += () => events.Add("switch");
        // The map list is filled for these maps, and the Deactivate/Activate pair runs before the
        // labels are read.
        view.SetMaps(maps, maps[0]);
        view.Deactivate();
        view.Activate();
        // Only the unlocked maps are listed.
        Assert.Equal(new[] { "Episode 1", "Episode2" }, window.GetComponentsInChildren<UILabel>().Select(l => l.text));
        // The prototype serves as the first row, so the single clone is the second row, Episode2.
        // Clicking it raises OnActivateMap with that map and then OnSwitchToMap.
        GameObject.Find("Entry(Clone)").SendMessage("OnClick");
        Assert.Equal(new object[] { maps[2], "switch" }, events);
    }

    [Fact]
    public void MessagesShowOneAtATimeInOrderAndALinkOpensItsUrl()
    {
        Host.Reset();
        var handler = Add<MessageHandler>("Handler", null);
        var t = handler.transform;
        var window = Add<MessageGui>("Window", t, "_text", Add<UILabel>("Text", t), "_linkRoot", Go("Link", t), "_linkText", Add<UILabel>("LinkText", t));
        window.gameObject.AddComponent<Animation>().AddClip(new AnimationClip(), "Pop");
        Host.SetField(handler, "_messageWindow", window);
        t.gameObject.SetActive(true);
        // One frame lets the handler start before any message is queued.
        Host.Step();
        string done = "";
        // Two messages are queued. Only the first is shown until it is closed.
        handler.ShowMessage("one", () => done = "one");
        handler.ShowMessage("two", "Read", "https://example.com");
        Host.Run(1.1f);
        // Closing the first runs its callback, and its text remains until the second message
        // appears after the next run.
        Services.InvokeBackAction();
        Assert.Equal("one one", done + " " + Label("Text"));
        Host.Run(1.1f);
        Assert.Equal("two", Label("Text"));
        window.SendMessage("GUI_LinkClicked");
        // The link button opens the second message's URL exactly once.
        Assert.Single(Host.OpenedUrls, "https://example.com");
        window.SendMessage("GUI_OkClicked");
        Host.Run(1.1f);
        // After OK with nothing left queued, the window ends inactive in both its own flag and its
        // GameObject.
        Assert.False(window.Active || window.gameObject.active);
    }

    [Fact]
    public void LoadScreenShowsAndHidesWithAndWithoutAnimation()
    {
        Host.Reset();
        var clip = new AnimationClip { name = "In" };
        var screen = Add<LoadScreenGui>("Load", null, "_animate", true, "_inClip", clip);
        screen.gameObject.AddComponent<Animation>().AddClip(clip, "In");
        screen.gameObject.SetActive(true);
        Host.Step();
        // Unanimated, with no listener: shown and hidden at once.
        screen.Activate(true);
        Assert.True(screen.Active && screen.gameObject.active);
        screen.Deactivate();
        Assert.False(screen.Active || screen.gameObject.active);
        var done = new List<bool>();
        screen.OnAnimationDone = done.Add;
        // With a listener, each show reports true and each hide reports false, whether or not the
        // show is animated. The two runs of 1.1 s let the animated show and hide finish.
        screen.Activate(true);
        screen.Deactivate();
        screen.Activate();
        Host.Run(1.1f);
        screen.Deactivate();
        Host.Run(1.1f);
        Assert.Equal(new[] { true, false, true, false }, done);
        Assert.False(screen.Active || screen.gameObject.active);
    }
}
