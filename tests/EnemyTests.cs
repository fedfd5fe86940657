using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class EnemyTests
{
    private GameObject enemy;
    private BehaviorableBase behavior;

    public EnemyTests()
    {
        Host.Reset();
        Services.NetworkManager = new GameObject("network").AddComponent<NetworkManager>();
        enemy = new GameObject("enemy");
        // Inactive until Spawn, so every part is on the object before any of them starts.
        enemy.active = false;
    }

    // Idle actions tell themselves apart by their clip variation.
    private EnemyIdleAction Action(int variation, float preference = 1, float duration = 10, int group = 0)
    {
        EnemyIdleAction action = enemy.AddComponent<EnemyIdleAction>();
        Host.SetField(action, "_variation", variation);
        Host.SetField(action, "_preference", preference);
        Host.SetField(action, "_duration", duration);
        Host.SetField(action, "_group", group);
        return action;
    }

    // The enemy prefab's parts; actions are added first. Starts it with one step.
    private void Spawn(bool mine = true)
    {
        foreach (System.Type part in new[] { typeof(Rigidbody), typeof(StatusableBase), typeof(Positionable), typeof(MoveableBase) })
        {
            enemy.AddComponent(part);
        }
        Host.SetField(enemy.AddComponent<EnemyBase>(), "_graphics", enemy.AddComponent<BaseGraphics>());
        behavior = enemy.AddComponent<BehaviorableBase>();
        // Ownership is set before activation, which decides whether the enemy acts or only
        // follows.
        enemy.networkView.isMine = mine;
        enemy.active = true;
        Host.Step();
    }

    private string Clip => (string)Host.GetField(enemy.GetComponent<BaseGraphics>(), "currentClip");

    private object Current => Host.GetField(behavior, "currentAction");

    [Fact]
    public void EnemyRunsItsActionsOneAfterAnother()
    {
        Action(1, duration: 0.1f);
        Action(2, duration: 0.1f);
        Spawn();
        HashSet<string> clips = new HashSet<string>();
        for (int i = 0; i < 200; i++)
        {
            Host.Step();
            // Never empty between actions: the next one is picked in the same step the last one
            // ends.
            Assert.NotNull(Current);
            clips.Add(Clip);
        }
        // Clip names are "Idle" plus the variation.
        Assert.Equal(new HashSet<string> { "Idle1", "Idle2" }, clips);
    }

    [Fact]
    public void PicksByPreferenceWithinTheCurrentGroup()
    {
        // One-step actions, so each step is a new pick; group 1 is never picked from group 0.
        Action(1, preference: 1, duration: 0.02f);
        Action(3, preference: 3, duration: 0.02f);
        Action(9, preference: 100, duration: 0.02f, group: 1);
        Spawn();
        int[] counts = new int[10];
        for (int i = 0; i < 400; i++)
        {
            Host.Step();
            // Clip[4] is the variation digit after "Idle".
            counts[Clip[4] - '0']++;
        }
        // Preferences 1 and 3 give action 1 a quarter of the picks: about 100 of 400.
        Assert.InRange(counts[1], 60, 140);
        Assert.Equal(0, counts[9]);
    }

    [Fact]
    public void HigherPriorityOverridingActionInterruptsAStoppableOne()
    {
        EnemyIdleAction low = Action(1);
        EnemyIdleAction high = Action(2);
        Host.SetField(high, "_priority", 1);
        Host.SetField(high, "_shouldOverride", true);
        high.enabled = false;
        Host.SetField(low, "_canBeStopped", false);
        Spawn();
        Assert.Same(low, Current);

        high.enabled = true;
        // Not stoppable, so the higher priority action must wait.
        Host.Step();
        Assert.Same(low, Current);
        Host.SetField(low, "_canBeStopped", true);
        Host.Step();
        Assert.Same(high, Current);
        Assert.Equal("Idle2", Clip);
    }

    [Fact]
    public void FinishedActionChainsToItsNextAndItsGroup()
    {
        EnemyIdleAction first = Action(1, duration: 0.1f);
        EnemyIdleAction next = Action(2, group: 1);
        Host.SetField(first, "_nextAction", next);
        Spawn();
        // Once the first action runs out, its next action starts and the behaviour moves to that
        // action's group.
        Host.Run(0.1f);
        Assert.Same(next, Current);
        Assert.Equal(1, behavior.CurrentGroup);
    }

    [Fact]
    public void TriesAgainAfterOneSecondWhenNoActionCanStart()
    {
        EnemyIdleAction action = Action(1);
        action.enabled = false;
        Spawn();
        Assert.Null(Current);
        action.enabled = true;
        // The retry comes one second after the failed pick at spawn, not earlier.
        Host.Run(0.9f);
        Assert.Null(Current);
        Host.Run(0.1f);
        Assert.Same(action, Current);
    }

    [Fact]
    public void NullifyRestartsOnlyANullifiableAction()
    {
        EnemyIdleAction action = Action(1, duration: 1);
        Spawn();
        Host.Run(0.5f);
        Host.SetField(action, "_canBeNullified", false);
        behavior.Nullify();
        // 0.48, not 0.5, because the spawning step already counted 0.02 s; not nullifiable, so
        // Nullify leaves it alone.
        Assert.Equal(0.48f, (float)Host.GetField(action, "timeLeft"), 3);
        Host.SetField(action, "_canBeNullified", true);
        behavior.Nullify();
        Assert.Equal(1f, (float)Host.GetField(action, "timeLeft"));
    }

    [Fact]
    public void DieCallsBackStopsActingAndDiesOffline()
    {
        Action(1);
        Spawn();
        int calls = 0;
        behavior.AddOnDieCallback(() => calls++);
        behavior.Die();
        // No network is running, so the enemy dies locally; the callback runs once, even 2 s
        // later.
        Host.Run(2);
        Assert.Equal(1, calls);
        Assert.Null(Current);
        Assert.True(enemy.GetComponent<EnemyBase>().IsDead);
        Assert.Equal("Die0", Clip);
    }

    [Fact]
    public void OwnerSyncsPositionVelocityDirectionAndDeathInOrder()
    {
        Services.NetworkManager.SendMessage("OnServerInitialized");
        Action(1);
        Spawn();
        enemy.transform.position = new Vector3(1, 2, 5);
        enemy.GetComponent<Rigidbody>().velocity = new Vector3(3, 4, 0);
        behavior.TurnTo(-1);
        Assert.Contains(Host.SentRpcs, rpc => rpc.Name == "RPC_BehaviorableBase_TurnTo" && rpc.Mode == RPCMode.Others);
        behavior.Die();
        BitStream stream = new BitStream(false);
        Host.DeliverSerialization(enemy.networkView, stream);
        // The order is position x, y, velocity x, y, direction, dead flag; z is not sent.
        Assert.Equal(new object[] { 1f, 2f, 3f, 4f, -1f, 1 }, stream.Values);

        // A remote copy reads the same order and snaps to it.
        enemy = new GameObject("remote");
        enemy.active = false;
        Action(1);
        Spawn(false);
        Host.DeliverSerialization(enemy.networkView, new BitStream(true, 3f, 4f, 1f, 0f, -1f, 1));
        Assert.Equal(new Vector3(3, 4, 0), enemy.transform.position);
        Assert.Equal(new Vector3(1, 0, 0), enemy.GetComponent<Rigidbody>().velocity);
        // A negative direction mirrors the enemy; a dead remote copy loses its MoveableBase.
        Assert.True(enemy.transform.localScale.x < 0);
        Assert.True(enemy.GetComponent<EnemyBase>().IsDead);
        Assert.Null(enemy.GetComponent<MoveableBase>());
    }
}
