/*
 * These xUnit tests drive WizardInput through a scripted host. The constructor resets Host and the
 * global Services, keeps the service objects alive across level loads, and registers BuildLevel as
 * the scene builder. Each Application.LoadLevel then builds a synthetic level: four element
 * buttons, a LevelData with Cold disabled, and a player carrying WizardInput with one spell
 * cooldown. The helpers turn world points into touches and step the host one frame per touch set.
 * Tests load elements by tapping buttons, cast by tapping the world, and then assert on the stack,
 * the casting spell, the wizard's state, the buttons, items, RPCs and reloads.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class WizardInputTests
{
    private static readonly Elements[] ButtonTypes = { Elements.Fire, Elements.Cold, Elements.Water, Elements.Physical };

    /// <summary>
    /// Each scene build overwrites these entries, so after a reload they point at the newest
    /// scene's buttons.
    /// </summary>
    private readonly Dictionary<Elements, GUIButton> buttons = new Dictionary<Elements, GUIButton>();
    /// <summary>
    /// Records every scene name BuildLevel receives, in order; the death test asserts against it.
    /// </summary>
    private readonly List<string> loads = new List<string>();
    /// <summary>
    /// Like data, this is reassigned on every build and so always refers to the most recently
    /// loaded level.
    /// </summary>
    private WizardInput input;
    private LevelData data;

    // The services of ServicesSetup (kept across loads) and a level scene the host builds on load.
    public WizardInputTests()
    {
        Host.Reset();
        PauseableBehaviour.Paused = false;
        Services.IsAvailable = true;
        // Only the encounter test changes this, setting it to 1 before loading.
        Services.StartAtEncounter = -1;
        Services.LogicData = Resources.Load<LogicData>("LogicData");
        Services.LocalProfile = LocalProfile.Load();
        Services.LocalProfile.Clear();
        GameObject root = new GameObject("services");
        Object.DontDestroyOnLoad(root);
        Services.NetworkManager = root.AddComponent<NetworkManager>();
        Services.InputManager = root.AddComponent<InputManager>();
        Services.Camera = new GameObject("camera").AddComponent<Camera2D>();
        Services.Camera.transform.parent = root.transform;
        // From here on, every LoadLevel call invokes BuildLevel with the level name.
        Host.SceneBuilder = BuildLevel;
    }

    private void BuildLevel(string name)
    {
        loads.Add(name);
        GameObject scene = new GameObject("level");
        scene.AddComponent<Factory>();
        // The flash prefab is the effect that the tap-move test counts with
        // FindObjectsOfType<BaseQuickEffect>.
        Host.SetField(scene.AddComponent<PrefabManager>(), "_worldClickFlash", Host.CreatePrefab("flash").AddComponent<BaseQuickEffect>());
        data = scene.AddComponent<LevelData>();
        Host.SetField(data, "_disableBack", true);
        // Cold starts disabled, so tests that need it first call ActivateElement with Activate.
        Host.SetField(data, "_disabledElements", Elements.Cold);
        Host.SetField(scene.AddComponent<LevelManager>(), "_levelData", data);
        Host.SetField(scene.AddComponent<HudGui>(), "_useItemGui", scene.AddComponent<UseItemGui>());
        var list = new List<MagicButtons.ButtonData>();
        for (int i = 0; i < ButtonTypes.Length; ++i)
        {
            GameObject go = new GameObject(ButtonTypes[i].ToString());
            go.transform.parent = scene.transform;
            go.transform.localPosition = new Vector3(-3 + 2 * i, -4, 0);
            GameObject off = new GameObject("off");
            off.transform.parent = scene.transform;
            // This inactive object becomes the button's _disabled object.
            off.active = false;
            GUIButton button = go.AddComponent<GUIButton>();
            Host.SetField(button, "_fadeObject", go.AddComponent<UISprite>());
            Host.SetField(button, "_disabled", off);
            var entry = new MagicButtons.ButtonData();
            Host.SetField(entry, "_button", button);
            Host.SetField(entry, "_type", ButtonTypes[i]);
            list.Add(entry);
            buttons[ButtonTypes[i]] = button;
        }
        // The ButtonData array keeps the ButtonTypes order.
        Host.SetField(scene.AddComponent<MagicButtons>(), "_buttons", list.ToArray());
        GameObject player = new GameObject("player");
        player.AddComponent<CameraFollow>();
        input = player.AddComponent<WizardInput>();
        Host.SetField(input, "_multiplayerStartOffsets", new Vector2[4]);
        Host.SetField(input, "_spawnPosition", new Vector2(1, 0));
        Host.SetField(input, "_introMoveTo", new Vector2(1, 0));
        // This is the only cooldown: Fireball waits 2 seconds. In the first test a recast after
        // 1.1s is refused, and another after 2.1s in total succeeds.
        var cooldown = new WizardInput.SpellCooldown();
        Host.SetField(cooldown, "_spell", Resources.Load<IMagicInfo>("Magics/FireballInfo"));
        Host.SetField(cooldown, "_cooldown", 2f);
        Host.SetField(input, "_spellCooldowns", new[] { cooldown });
    }

    private Wizard Play()
    {
        // One simulated second lets the level start before the local wizard is fetched.
        Application.LoadLevel("Village");
        Host.Run(1);
        return (Wizard)Services.GetLocalWizard();
    }

    private static Touch At(int finger, Vector3 world, TouchPhase phase)
    {
        // Converts world to screen to pixels through the shared camera, so the touch lands where
        // that world point currently renders.
        return new Touch(finger, ScreenPosition.ToPixelPosition(Services.Camera.ToScreenPosition(world)), phase);
    }

    private static void Touches(params Touch[] touches)
    {
        // Each call is exactly one frame: set the touches, then step once.
        Host.SetTouches(touches);
        Host.Step();
    }

    private static void Tap(Vector3 world)
    {
        Touches(At(0, world, TouchPhase.Began));
        Touches(At(0, world, TouchPhase.Ended));
        // Clears the touches without stepping, so the next frame starts with no fingers down.
        Host.SetTouches();
    }

    private void Load(params Elements[] types)
    {
        // Taps happen in argument order, which matters: Fire then Physical casts Fireball, while
        // Physical then Fire casts Boulder.
        foreach (var type in types)
        {
            Tap(buttons[type].transform.position);
        }
    }

    private void Cast(params Elements[] types)
    {
        Load(types);
        // Taps an open world point as the cast target, unlike the self-cast taps on
        // wizard.Position.
        Tap(new Vector3(6, 0, 0));
    }

    private static IMagic Magic(string name)
    {
        // Tests compare the result with wizard.Casting by reference.
        return Resources.Load<IMagic>("Magics/" + name);
    }

    [Fact]
    public void LevelHostLoadsTwoElementsAndCastsTheirComboOncePerCooldown()
    {
        Wizard wizard = Play();
        Load(Elements.Fire, Elements.Physical);
        // Index 1 holds the second element loaded, so the stack keeps load order.
        Assert.Equal(Elements.Physical, input.CurrentStack[1].ElementType);
        Tap(new Vector3(6, 0, 0));
        Assert.Same(Magic("Fireball"), wizard.Casting);
        Assert.True(Services.LocalProfile.IsUnlocked(Resources.Load<ItemIdMagic>("Items/MagicFireball")));
        Host.Run(1.1f);
        Assert.Null(wizard.Casting);
        Cast(Elements.Fire, Elements.Physical);
        Assert.Null(wizard.Casting);
        Host.Run(1);
        Cast(Elements.Fire, Elements.Physical);
        Assert.Same(Magic("Fireball"), wizard.Casting);
    }

    [Fact]
    public void SpawnsAtTheEncounterWithTheCameraAhead()
    {
        Services.StartAtEncounter = 1;
        // Two areas are created before BuildLevel runs: id 0 starts at x 20 and id 1 at x 30.
        Host.SceneBuilder = name =>
        {
            for (int id = 0; id < 2; ++id)
            {
                var area = new GameObject("area" + id).AddComponent<EncounterArea>();
                Host.SetField(area, "_id", id);
                Host.SetField(area, "_startPos", new Vector2(20 + id * 10, 0));
            }
            BuildLevel(name);
        };
        Wizard wizard = Play();
        Assert.Equal(24f, wizard.Position.X, 2);
        Assert.Equal(32f, Services.Camera.X, 2);
        // After spawning at encounter 1, the area with id 0 no longer exists.
        Assert.Null(GameObject.Find("area0"));
    }

    [Fact]
    public void TapMovesWithAFlashAndDragKeepsMoving()
    {
        Wizard wizard = Play();
        Touches(At(0, new Vector3(5, 1, 0), TouchPhase.Began));
        // The Began touch alone spawns exactly one flash.
        Assert.Single(Object.FindObjectsOfType<BaseQuickEffect>());
        Touches(At(0, new Vector3(5, -2, 0), TouchPhase.Moved));
        // Set without a Step, so Host.Run steps with the finger held at the dragged point. The
        // wizard ends there rather than at the first touch.
        Host.SetTouches(At(0, new Vector3(5, -2, 0), TouchPhase.Stationary));
        Host.Run(2);
        Assert.Equal(5f, wizard.Position.X, 1);
        Assert.Equal(-2f, wizard.Position.Y, 1);
    }

    [Fact]
    public void OpposingElementsCancelAndTheStackIsCapped()
    {
        Play();
        data.ActivateElement(Elements.Cold, LevelData.ElementActivateMode.Activate);
        // Fire and Cold cancel each other, leaving an empty stack.
        Load(Elements.Fire, Elements.Cold);
        Assert.Empty(input.CurrentStack);
        Load(Elements.Fire, Elements.Fire, Elements.Water, Elements.Physical, Elements.Physical);
        // Five taps leave four entries.
        Assert.Equal(4, input.CurrentStack.Count);
    }

    [Fact]
    public void FireAndWaterGiveSteamAndColdAndWaterGiveIce()
    {
        Wizard wizard = Play();
        data.ActivateElement(Elements.Cold, LevelData.ElementActivateMode.Activate);
        Cast(Elements.Fire, Elements.Water);
        Assert.Same(Magic("SteamCloud"), wizard.Casting);
        Host.Run(2.1f);
        Cast(Elements.Cold, Elements.Water);
        Assert.Same(Magic("IceShard"), wizard.Casting);
    }

    [Fact]
    public void ExactComboComesBeforeSelfCastAndArchetype()
    {
        Wizard wizard = Play();
        Load(Elements.Fire, Elements.Physical);
        // Tapping the wizard itself with Fire and Physical loaded still casts the Fireball combo.
        Tap(wizard.Position);
        Assert.Same(Magic("Fireball"), wizard.Casting);
        Host.Run(1.1f);
        Cast(Elements.Physical, Elements.Fire);
        Assert.Same(Magic("Boulder"), wizard.Casting);
        Host.Run(1.1f);
        // A lone Water tapped on the wizard casts nothing and only sets the wizard's Status.
        Load(Elements.Water);
        Tap(wizard.Position);
        Assert.Null(wizard.Casting);
        Assert.Equal(Elements.Water, wizard.Status);
    }

    [Fact]
    public void LoadingAnElementInDangerHurtsTheWizard()
    {
        Wizard wizard = Play();
        data.ActivateElement(Elements.Cold, LevelData.ElementActivateMode.Activate);
        // With Status Water, loading Cold adds nothing to the stack and health reads 90
        // afterwards.
        wizard.Status = Elements.Water;
        Load(Elements.Cold);
        Assert.Empty(input.CurrentStack);
        Assert.Equal(90f, wizard.KillableBase.Health);
    }

    [Fact]
    public void LevelDisablesAndReenablesElementButtons()
    {
        Play();
        Assert.True(buttons[Elements.Cold].Disable);
        // A tap on the disabled Cold button loads nothing.
        Load(Elements.Cold);
        Assert.Empty(input.CurrentStack);
        data.ActivateElement(Elements.Cold, LevelData.ElementActivateMode.Activate);
        Assert.False(buttons[Elements.Cold].Disable);
        // Set mode with Fire leaves Water disabled, unlike Activate.
        data.ActivateElement(Elements.Fire, LevelData.ElementActivateMode.Set);
        Assert.True(buttons[Elements.Water].Disable);
    }

    [Fact]
    public void GrabHoldsAnObjectAndAHeldElementQuickspells()
    {
        Wizard wizard = Play();
        GameObject rock = new GameObject("rock");
        rock.AddComponent<Rigidbody>();
        rock.transform.position = new Vector3(5, 0, 0);
        Vector3 hold = new Vector3(6, 1, 0), fire = buttons[Elements.Fire].transform.position;
        // Finger 0 grabs the rock at (5,0) and drags it to (6,1). Finger 1 is pressed on the Fire
        // button and held for one more frame, which casts Burst; releasing it ends the cast.
        Touches(At(0, rock.transform.position, TouchPhase.Began));
        Touches(At(0, hold, TouchPhase.Moved));
        Touches(At(0, hold, TouchPhase.Stationary), At(1, fire, TouchPhase.Began));
        Touches(At(0, hold, TouchPhase.Stationary), At(1, fire, TouchPhase.Stationary));
        Assert.Equal(6f, rock.transform.position.x, 2);
        Assert.Same(Magic("Burst"), wizard.Casting);
        Touches(At(0, hold, TouchPhase.Stationary), At(1, fire, TouchPhase.Ended));
        Assert.Null(wizard.Casting);
        Touches(At(0, hold, TouchPhase.Ended));
        // After finger 0 lets go, a tap at (8,0) and 0.2 seconds leave the rock at x 6.
        Tap(new Vector3(8, 0, 0));
        Host.Run(0.2f);
        Assert.Equal(6f, rock.transform.position.x, 2);
    }

    [Fact]
    public void UsedItemIsConsumedAndTheLastLeavesTheMenu()
    {
        var potion = Resources.Load<ItemIdUse>("Items/Potion");
        // Two potions are in stock. The first use leaves one, sets Status to Water and closes the
        // menu; the second use spends the last one.
        Services.LocalProfile.AddConsumable(potion, 2);
        Services.LocalProfile.ActivateUseItem(potion);
        Wizard wizard = Play();
        UseItemGui items = Services.HudGui.UseItemGui;
        items.Open();
        items.Use(potion);
        Assert.Equal(1, Services.LocalProfile.GetConsumeCount(potion));
        Assert.Equal(Elements.Water, wizard.Status);
        Assert.False(items.IsOpen);
        items.Open();
        items.Use(potion);
        // Status is reset so the final Use can show it has no effect once the potion is gone: Open
        // leaves the menu closed and Status stays None.
        wizard.Status = Elements.None;
        items.Open();
        Assert.False(items.IsOpen);
        items.Use(potion);
        Assert.Equal(Elements.None, wizard.Status);
    }

    [Fact]
    public void ServerAnswersMultiWaitRequestWithTheWizardsProgress()
    {
        GameObject root = Services.NetworkManager.gameObject;
        root.AddComponent<NetworkView>();
        // Runs before Play, so the level loads with the network root already initialized as a
        // server.
        root.SendMessage("OnServerInitialized");
        Play();
        Host.DeliverRpc(root.networkView, "SimpleEvent", "multiWaitRequest", "");
        // The reply is the last RPC sent. Its payload is checked byte by byte: bytes 0 and 1, a
        // single-precision float read from offset 2, then byte 6.
        var sent = Host.SentRpcs[Host.SentRpcs.Count - 1];
        Assert.Equal("multiWaitStatus", sent.Args[0]);
        byte[] status = (byte[])sent.Args[1];
        Assert.Equal(new byte[] { 1, 0 }, new[] { status[0], status[1] });
        Assert.Equal(0.02f, System.BitConverter.ToSingle(status, 2), 3);
        Assert.Equal(0, status[6]);
    }

    [Fact]
    public void DeathReloadsTheLevelOrEndsItAfterTheDeathTime()
    {
        Kill(Play());
        // 2.5 seconds after death only the first load has happened; one more second brings a
        // second Village load.
        Host.Run(2.5f);
        Assert.Single(loads);
        Host.Run(1);
        Assert.Equal(new[] { "Village", "Village" }, loads);
        Host.Run(1);
        // data now refers to the reloaded scene's LevelData. With this flag set, the next death
        // loads WorldMap within 3.5 seconds.
        Host.SetField(data, "_completeLevelOnDeath", true);
        Kill((Wizard)Services.GetLocalWizard());
        Host.Run(3.5f);
        Assert.Equal("WorldMap", loads[2]);
    }

    private static void Kill(Wizard wizard)
    {
        // A hit of 500 Fire damage, dealt by the wizard to itself, kills it.
        wizard.DoHit(wizard, new HitData(wizard, wizard.Position, new ElementDamage(Elements.Fire, 500), HitData.HitMode.Normal, 0, null));
        Assert.True(wizard.IsDead);
    }

    [Fact]
    public void ScriptedMovementHidesTheButtonsUntilTheIntroEnds()
    {
        Application.LoadLevel("Village");
        // Unlike Play, only 0.04 seconds pass, so the intro is still running: the wizard is
        // invincible, the buttons are hidden and taps load nothing. One more second ends the intro
        // with the wizard at x 2.
        Host.Run(0.04f);
        Wizard wizard = (Wizard)Services.GetLocalWizard();
        Assert.True(wizard.KillableBase.Invincible);
        Assert.False(buttons[Elements.Fire].Visible);
        Load(Elements.Fire);
        Assert.Empty(input.CurrentStack);
        Host.Run(1);
        Assert.Equal(2f, wizard.Position.X, 2);
        Assert.True(buttons[Elements.Fire].Visible);
        Assert.False(wizard.KillableBase.Invincible);
    }
}
