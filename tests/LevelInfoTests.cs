using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static MenuTests;
using static ProfileShopTests;

public class LevelInfoTests
{
    private static ConfigText Text(string name, Transform parent) => Add<UILabel>(name, parent).gameObject.AddComponent<ConfigText>();

    private static string Label(object gui, string field) => ((Component)Host.GetField(gui, field)).GetComponent<UILabel>().text;

    private static GameObject Go(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        go.SetActive(parent != null);
        go.transform.parent = parent;
        return go;
    }

    private static LevelInfoGui Info(SceneId level, SceneId.ItemState state)
    {
        World();
        ((Dictionary<string, SceneId.ItemState>)Host.GetField(Services.LocalProfile, "levels"))[level.name] = state;
        Transform t = Go("Info", null).transform;
        UIGrid rewards = Add<UIGrid>("Rewards", t);
        LevelRewardGui proto = Add<LevelRewardGui>("Reward", rewards.transform);
        Host.SetField(proto, "_itemName", Text("Item", proto.transform));
        Host.SetField(proto, "_itemImage", Add<UISprite>("Image", proto.transform).gameObject.AddComponent<ConfigSprite>());
        LevelInfoGui.StarData[] stars = Enumerable.Range(0, 3).Select(i => new LevelInfoGui.StarData()).ToArray();
        foreach (LevelInfoGui.StarData star in stars)
        {
            Host.SetField(star, "_root", Go("Star", t));
            Host.SetField(star, "_text", Add<UILabel>("Score", t));
            Host.SetField(star, "_checkbox", Go("Check", t));
            Host.SetField(star, "_hardCheck", Go("Hard", t));
        }
        LevelInfoGui gui = Add<LevelInfoGui>("Gui", t, "_window", Add<AnimationActivator>("Window", t), "_levelNameText", Text("Name", t),
            "_levelInfoText", Text("Desc", t), "_questName", Text("Quest", t), "_survivalText", Add<UILabel>("Survival", t),
            "_survivalTextString", "level_survival_count", "_rewardsHolder", rewards, "_rewardPrototype", proto,
            "_okButton", Go("Ok", t), "_cancelButton", Go("Cancel", t), "_difficultyRoot", Go("Difficulty", t), "_moneyRewardText", Add<UILabel>("Money", t),
            "_stars", stars, "_secretRewardText", "level_secret_reward", "_difficultyButtonLabel", Add<UILabel>("Toggle", t),
            "_rewardContainer", Go("RewardBox", t), "_moneyContainer", Go("MoneyBox", t));
        gui.transform.parent.Find("MoneyBox").localPosition = new Vector3(100f, 0f, 0f);
        t.gameObject.SetActive(true);
        gui.Activate(level);
        return gui;
    }

    private static string[] Rewards(LevelInfoGui gui) => ((UIGrid)Host.GetField(gui, "_rewardsHolder")).GetComponentsInChildren<ConfigText>().Select(c => c.GetComponent<UILabel>().text).ToArray();

    private static float MoneyX(LevelInfoGui gui) => ((GameObject)Host.GetField(gui, "_moneyContainer")).transform.localPosition.x;

    [Fact]
    public void ActivateShowsTheLevelRewardsAndStars()
    {
        LevelInfoGui gui = Info(Scene("Forest"), SceneId.CreateState(true, 2, 1, 1, 0));
        Assert.True(gui.Active);
        Assert.Equal(new[] { "The Dark Forest", "The goblins fled into the forest.", "Find the goblin camp.", "150", "Hard" },
            new[] { "_levelNameText", "_levelInfoText", "_questName", "_moneyRewardText", "_difficultyButtonLabel" }.Select(f => Label(gui, f)));
        Assert.Equal(new[] { "Blue Robe", "Imp" }, Rewards(gui));
        Assert.False(((UILabel)Host.GetField(gui, "_survivalText")).gameObject.active);
        LevelInfoGui.StarData[] stars = (LevelInfoGui.StarData[])Host.GetField(gui, "_stars");
        Assert.Equal(new[] { "+150", "+300", "+600" }, stars.Select(s => ((UILabel)Host.GetField(s, "_text")).text));
        Assert.Equal(new[] { false, true, false }, stars.Select(s => ((GameObject)Host.GetField(s, "_checkbox")).active));
        Assert.Equal(new[] { true, false, false }, stars.Select(s => ((GameObject)Host.GetField(s, "_hardCheck")).active));
    }

    [Fact]
    public void SecretRewardsHideUntilClearedAndMoneyShiftsByRewardsAndDigits()
    {
        LevelInfoGui gui = Info(Scene("Forest"), SceneId.ItemState.None);
        Assert.Equal(new[] { "Blue Robe", "Secret reward" }, Rewards(gui));
        Assert.Equal("300", Label(gui, "_moneyRewardText"));
        Assert.Equal(100f - 45 * 2 + 6 - 9 * 2, MoneyX(gui));
        LevelRewads.Reward money = new LevelRewads.Reward();
        Host.SetField(money, "_money", 1000);
        gui.SetupRewards(2, money, true);
        Assert.Equal("250", Label(gui, "_moneyRewardText"));
        Assert.Equal(82f, MoneyX(gui));
        gui.SetupRewards(0, money, true);
        Assert.Equal(73f, MoneyX(gui));
        Assert.Empty(Rewards(gui));
    }

    [Fact]
    public void SurvivalLevelShowsItsCountAndPaysWithoutReplayCut()
    {
        SceneId level = ScriptableObject.CreateInstance<SceneId>();
        Host.SetField(level, "_size", LevelSize.Survival);
        Host.SetField(level, "_rewards", Scene("Forest").Rewards);
        LevelInfoGui gui = Info(level, SceneId.CreateState(true, 0, 0, 2, 17));
        Assert.Equal("300", Label(gui, "_moneyRewardText"));
        Assert.Equal("Best survival: 17 waves", Label(gui, "_survivalText"));
    }

    [Fact]
    public void DifficultyToggleSwitchesTheSettingAndRedraws()
    {
        LevelInfoGui gui = Info(Scene("Village"), SceneId.ItemState.None);
        gui.SendMessage("GUI_SetHard");
        Assert.Equal(DifficultySetting.Hard, new GameSettings().Difficulty);
        Assert.Equal("Normal", Label(gui, "_difficultyButtonLabel"));
        gui.SendMessage("GUI_SetHard");
        Assert.Equal(DifficultySetting.Normal, Services.GameSettings.Difficulty);
        Assert.Equal("Hard", Label(gui, "_difficultyButtonLabel"));
    }

    [Fact]
    public void StartAndCancelRaiseTheirEventsAndBackCloses()
    {
        LevelInfoGui gui = Info(Scene("Village"), SceneId.ItemState.None);
        List<string> events = new List<string>();
        gui.OnStartClicked += () => events.Add("start");
        gui.OnCancelClicked += () => events.Add("cancel");
        gui.SendMessage("GUI_StartClicked");
        gui.SendMessage("GUI_CancelClicked");
        Assert.Equal(new[] { "start", "cancel" }, events);
        Services.InvokeBackAction();
        Assert.False(gui.Active);
    }

    [Fact]
    public void StatePacksEachFieldApart()
    {
        SceneId.ItemState state = SceneId.CreateState(true, 3, 2, 300, 1000);
        Assert.Equal(SceneId.ItemState.Clear, state & SceneId.ItemState.Clear);
        Assert.Equal(new[] { 3, 2, 255, 1000 }, new[] { SceneId.StarNumberForState(state, false), SceneId.StarNumberForState(state, true),
            SceneId.ClearCountForState(state), SceneId.SurvivalCountForState(state) });
        Assert.Equal(SceneId.ItemState.None, SceneId.CreateState(false, 0, 0, 0, 0));
    }

    [Fact]
    public void SetMapsListsUnlockedEpisodesAndAClickActivatesTheMap()
    {
        World();
        Transform t = Go("Maps", null).transform;
        UIGrid table = Add<UIGrid>("Table", t);
        GameObject entry = Add<UICheckbox>("Entry", table.transform).gameObject;
        Text("Name", entry.transform);
        Add<UISprite>("Image", entry.transform).gameObject.AddComponent<ConfigSprite>();
        MapViewGui view = Add<MapViewGui>("View", t, "_window", t.gameObject.AddComponent<AnimationActivator>(), "_mapNamesTable", table, "_mapNamePrototype", entry);
        Transform world = new GameObject("World").transform;
        MapObject[] maps = new[] { "Locked", "Episode1" }.Select(n => Add<MapObject>(n, world)).ToArray();
        t.gameObject.SetActive(true);
        List<object> events = new List<object>();
        view.OnActivateMap += events.Add;
        view.OnSwitchToMap += () => events.Add("switch");
        view.SetMaps(maps, maps[1]);
        view.Activate();
        Assert.Equal(new[] { "Episode1" }, table.GetComponentsInChildren<UILabel>().Select(l => l.text));
        Assert.True(entry.GetComponent<UICheckbox>().isChecked);
        Assert.Equal(new[] { true, false }, maps.Select(m => m.gameObject.active));
        entry.SendMessage("OnClick");
        Assert.Equal(new object[] { maps[1], "switch" }, events);
    }

    [Fact]
    public void MessagesShowOneAtATimeInOrderAndALinkOpensItsUrl()
    {
        Host.Reset();
        Transform t = Go("Messages", null).transform;
        MessageGui window = Add<MessageGui>("Window", t, "_text", Add<UILabel>("Text", t), "_linkRoot", Go("Link", t), "_linkText", Add<UILabel>("LinkText", t));
        window.gameObject.AddComponent<Animation>().AddClip(new AnimationClip(), "Pop");
        MessageHandler handler = Add<MessageHandler>("Handler", t, "_messageWindow", window);
        t.gameObject.SetActive(true);
        Host.Step();
        List<string> done = new List<string>();
        handler.ShowMessage("one", () => done.Add("one"));
        handler.ShowMessage("two", "Read", "https://example.com/news");
        Assert.Equal("one", Label(window, "_text"));
        Assert.False(((GameObject)Host.GetField(window, "_linkRoot")).active);
        Host.Run(1.1f);
        Services.InvokeBackAction();
        Assert.Equal(new[] { "one" }, done);
        Assert.Equal("one", Label(window, "_text"));
        Host.Run(1.1f);
        Assert.Equal("two", Label(window, "_text"));
        Assert.Equal("Read", Label(window, "_linkText"));
        window.SendMessage("GUI_LinkClicked");
        Assert.Equal(new[] { "https://example.com/news" }, Host.OpenedUrls);
        window.SendMessage("GUI_OkClicked");
        Host.Run(1.1f);
        Assert.False(window.Active);
        Assert.False(window.gameObject.active);
    }

    [Fact]
    public void LoadScreenShowsAndHidesWithAndWithoutAnimation()
    {
        Host.Reset();
        AnimationClip clip = new AnimationClip { name = "In" };
        LoadScreenGui screen = Add<LoadScreenGui>("Load", null, "_animate", true, "_inClip", clip);
        screen.gameObject.AddComponent<Animation>().AddClip(clip, "In");
        List<bool> done = new List<bool>();
        screen.OnAnimationDone = done.Add;
        screen.gameObject.SetActive(true);
        Host.Step();
        Assert.False(screen.gameObject.active);
        screen.Activate(true);
        Assert.True(screen.Active && screen.gameObject.active);
        screen.Deactivate();
        Assert.False(screen.gameObject.active);
        screen.Activate();
        Assert.Equal(new[] { true, false }, done);
        Host.Run(1.1f);
        Assert.Equal(new[] { true, false, true }, done);
        screen.Deactivate();
        Assert.True(screen.Active);
        Host.Run(1.1f);
        Assert.Equal(new[] { true, false, true, false }, done);
        Assert.False(screen.Active || screen.gameObject.active);
    }
}
