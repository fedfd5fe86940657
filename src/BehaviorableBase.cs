/*
 * Runs an enemy's AI by picking among the EnemyActionBase components on the same object, weighted
 * by each action's Preference and limited to the current group. Each fixed update it advances the
 * current action, lets a higher-priority overriding action take over, and moves on to the action's
 * NextAction or a fresh random pick. In networked play only the peer that owns the NetworkView
 * runs the AI; it sends position, velocity, facing and death through OnSerializeNetworkView and
 * sends turns and animations by RPC. Other peers apply what they receive and snap back when they
 * drift too far. Awake gathers components and builds the RPC wrappers before Start enables the
 * actions and picks the first one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(NetworkView))]
public class BehaviorableBase : PauseableUpdateBehaviour
{
    /// <summary>
    /// Callbacks registered through AddOnDieCallback run, in registration order, at the start of
    /// Die, before the current action is cancelled.
    /// </summary>
    public delegate void OnDieFunc();

    [SerializeField]
    private float _maxDistanceDifference = 0.5f;

    [SerializeField]
    private EnemyActionBase _startAction;

    [SerializeField]
    private Vector3 _castingTextOffset = Vector3.zero;

    private EnemyActionBase[] allActions;
    private EnemyEventBase[] allEvents;

    /// <summary>
    /// Group that random picks are drawn from; SelectAction replaces it with the chosen action's
    /// Group.
    /// </summary>
    private int currentGroup;
    private float totalWeightSum;
    private EnemyActionBase currentAction;

    private StatusableBase statusable;
    private Positionable positionable;
    private MoveableBase movable;
    private BaseEntity baseEntity;
    private EnemyBase enemy;

    private OnDieFunc onDie;

    /// <summary>
    /// Set when no action in the current group could be enabled; DoFixedUpdate counts tryAgainTimer
    /// down and retries the pick.
    /// </summary>
    private float tryAgainTimer = 0;
    private bool shouldTryAgain = false;

    /// <summary>
    /// Created only in Awake on the owning peer in networked play; TurnTo and PlayAnimation check
    /// it before sending to other peers.
    /// </summary>
    private RpcWrapper<int, int> playAnimationRpc;
    private RpcWrapper<float> turnToRpc;

    /// <summary>
    /// Filled from the network stream on peers that do not own the view, and used to correct their
    /// position.
    /// </summary>
    private Vector2 lastKnownPosition, lastKnownVelocity;
    private float lastDirection;
    private float currentTime;

    public Vector3 CastingTextOffset
    {
        get
        {
            return _castingTextOffset;
        }
    }

    public float CurrentTime
    {
        get
        {
            return this.currentTime;
        }
    }

    public int CurrentGroup
    {
        get
        {
            return currentGroup;
        }
        set
        {
            currentGroup = value;
        }
    }

    public BaseGraphics Graphics
    {
        get
        {
            return enemy.Graphics;
        }
    }

    public IEntity Entity
    {
        get
        {
            return baseEntity.Entity;
        }
    }

    /// <summary>
    /// True offline; in networked play, true only on the peer that owns this NetworkView. It
    /// decides which side of the AI and of the state sync runs here.
    /// </summary>
    private bool InControl
    {
        get
        {
            if (Services.NetworkManager.NetworkInUse)
            {
                return this.networkView.isMine;
            }
            else
            {
                return true;
            }
        }
    }

    /// <summary>
    /// The direction is also stored so the next state sync carries it to peers that missed the RPC.
    /// </summary>
    public void TurnTo(float direction)
    {
        lastDirection = direction;
        Graphics.TurnTo(direction);

        if (turnToRpc)
        {
            turnToRpc.Call(RPCMode.Others, direction);
        }
    }

    public void PlayAnimation(BaseGraphics.AnimationType animationType, int variation)
    {
        Graphics.PlayAnimation(animationType, variation, null);

        if (playAnimationRpc)
        {
            playAnimationRpc.Call(RPCMode.Others, (int)animationType, variation);
        }
    }

    /// <summary>
    /// currentAction is cleared before Stop(true) runs, so any code reached from Stop sees no
    /// current action. Any pending retry is dropped too.
    /// </summary>
    public void Cancel()
    {
        if (currentAction != null)
        {
            EnemyActionBase prevAction = currentAction;
            currentAction = null;
            prevAction.Stop(true);
        }

        shouldTryAgain = false;
    }

    /// <summary>
    /// Turns on reliable delta-compressed sync if this peer controls a disabled view, then draws a
    /// new action; on non-owning peers SelectNewAction does nothing.
    /// </summary>
    public void Resume()
    {
        if (!this.networkView.enabled && InControl)
        {
            this.networkView.stateSynchronization = NetworkStateSynchronization.ReliableDeltaCompressed;
            this.networkView.enabled = true;
        }

        SelectNewAction();
    }

    /// <summary>
    /// Restarts the AI only when the current action allows it to be nullified.
    /// </summary>
    public void Nullify()
    {
        if (currentAction != null && currentAction.CanBeNullified)
        {
            Cancel();
            Resume();
        }
    }

    public void Die()
    {
        if (onDie != null)
        {
            onDie();
        }

        Cancel();

        // Offline the death runs at once; in networked play the owner's state sync reports it
        // through the dead flag.
        if (!Services.NetworkManager.NetworkInUse)
        {
            enemy.RPC_Enemy_Died();
        }
    }

    public void AddOnDieCallback(OnDieFunc func)
    {
        if (onDie == null)
        {
            onDie = func;
        }
        else
        {
            onDie += func;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        networkView.group = 4;
        allActions = GetComponents<EnemyActionBase>();
        allEvents = GetComponents<EnemyEventBase>();
        // Orders actions by ascending Preference, comparing the integer part of each difference.
        Array.Sort(allActions, (a, b) => (int)(a.Preference - b.Preference));
        totalWeightSum = 0;

        foreach (EnemyActionBase action in allActions)
        {
            totalWeightSum += action.Preference;
        }

        statusable = GetComponent<StatusableBase>();
        enemy = GetComponent<EnemyBase>();
        baseEntity = GetComponent<BaseEntity>();

        // The owner keeps its movement and can send RPCs; other peers keep only Positionable for
        // corrections and remove their MoveableBase, so received state is what moves them.
        if (Services.NetworkManager.NetworkInUse)
        {
            movable = GetComponent<MoveableBase>();
            if (InControl)
            {
                turnToRpc = new RpcWrapper<float>(networkView, RPC_BehaviorableBase_TurnTo);
                playAnimationRpc = new RpcWrapper<int, int>(networkView, RPC_BehaviorableBase_PlayAnimation);
            }
            else
            {
                positionable = GetComponent<Positionable>();
                Destroy(movable);
            }
        }
    }

    private void Start()
    {
        // Only the controlling peer wires up actions and events and starts choosing.
        if (InControl)
        {
            foreach (EnemyActionBase action in allActions)
            {
                action.Enable(this);
            }

            foreach (EnemyEventBase evt in allEvents)
            {
                evt.Init(this);
            }

            if (_startAction != null)
            {
                SelectAction(_startAction);
            }
            else
            {
                currentGroup = 0;
                SelectNewAction();
            }
        }
    }

    /// <summary>
    /// Weighted roulette pick over a non-empty list. With preferences 1 and 3 (total 4), a roll of
    /// 0.5 falls below 1 and returns the first; a roll of 2.7 passes 1 and falls below 4, so it
    /// returns the second. Unity's float Random.Range can return exactly totalWeight, and then no
    /// entry matches and the first is returned.
    /// </summary>
    private EnemyActionBase GetRandomAction(IList<EnemyActionBase> array, float totalWeight)
    {
        float weightIndex = UnityEngine.Random.Range(0, totalWeight);
        float iteratedWeight = 0;
        foreach (EnemyActionBase action in array)
        {
            iteratedWeight += action.Preference;
            if (weightIndex < iteratedWeight)
            {
                return action;
            }
        }

        return array[0];
    }

    /// <summary>
    /// The previous action is stopped with Stop(false), unlike Cancel's Stop(true). The current
    /// group then follows the new action.
    /// </summary>
    private void SelectAction(EnemyActionBase action)
    {
        if (currentAction != null)
        {
            EnemyActionBase prevAction = currentAction;
            currentAction = null;
            prevAction.Stop(false);
        }

        currentGroup = action.Group;

        currentAction = action;
        currentAction.StartAction();
    }

    /// <summary>
    /// Candidates are actions in the current group (or every action when ignoreGroup is set) that
    /// can enable right now, weighted by Preference. With none, another attempt is scheduled one
    /// second later.
    /// </summary>
    private void SelectNewAction(bool ignoreGroup = false)
    {
        if (!InControl)
        {
            return;
        }

        List<EnemyActionBase> candidates = new List<EnemyActionBase>();
        float weightSum = 0.0f;
        foreach (EnemyActionBase action in allActions)
        {
            if (ignoreGroup || action.Group == currentGroup)
            {
                if (action.CanEnable)
                {
                    candidates.Add(action);
                    weightSum += action.Preference;
                }
            }
        }

        if (candidates.Count > 0)
        {
            shouldTryAgain = false;
            SelectAction(GetRandomAction(candidates, weightSum));
        }
        else
        {
            tryAgainTimer = 1.0f;
            shouldTryAgain = true;
        }

    }

    protected override void DoFixedUpdate()
    {
        // Advances on every peer, owner or not.
        currentTime += Time.deltaTime;

        if (InControl && currentAction != null)
        {
            // Preemption: among actions in the same group with strictly higher Priority that ask
            // to override and can enable, one is drawn by weight and replaces the current action.
            if (currentAction.CanBeStopped)
            {
                int currentPriority = currentAction.Priority;
                List<EnemyActionBase> foundPriorities = null;
                float totalWeight = 0;
                foreach (EnemyActionBase action in allActions)
                {
                    if (action.Group == currentGroup
                        && action.Priority > currentPriority
                        && action.ShouldOverride
                        && action.CanEnable)
                    {
                        if (foundPriorities == null)
                        {
                            foundPriorities = new List<EnemyActionBase>();
                        }

                        foundPriorities.Add(action);
                        totalWeight += action.Preference;
                    }
                }

                if (foundPriorities != null)
                {
                    SelectAction(GetRandomAction(foundPriorities, totalWeight));
                    foundPriorities = null;
                }
            }

            // The action's time step is scaled by the status speed multiplier; for example, a 0.02
            // s step at multiplier 0.5 gives 0.01. A false return ends the action, and its
            // NextAction chains on if set, otherwise a new pick is made.
            if (!currentAction.UpdateAction(Time.deltaTime * statusable.SpeedMultiplier))
            {
                EnemyActionBase prevAction = currentAction;
                EnemyActionBase nextAction = currentAction.NextAction;
                currentAction = null;
                prevAction.Stop(false);

                if (nextAction != null)
                {
                    SelectAction(nextAction);
                }
                else
                {
                    SelectNewAction();
                }
            }
        }
        else if (!InControl)
        {
            // Non-owning peers pull the object back whenever it strays past the allowed distance
            // from the latest received position.
            if (WorldPosition.Distance(lastKnownPosition, positionable.Position) > _maxDistanceDifference)
            {
                positionable.Position = lastKnownPosition;
            }
        }
        else
        {
            if (shouldTryAgain)
            {
                // Owner with no action: retries the pick once the one-second wait runs out.
                tryAgainTimer -= Time.deltaTime;
                if (tryAgainTimer <= 0)
                {
                    SelectNewAction();
                }
            }
        }
    }

    /// <summary>
    /// The writer and reader must serialize the same fields in the same order: position x and y,
    /// velocity x and y, facing, then a 1/0 dead flag.
    /// </summary>
    private void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
    {
        if (InControl)
        {
            float posX = base.transform.position.x;
            float posY = base.transform.position.y;

            stream.Serialize(ref posX);
            stream.Serialize(ref posY);

            float velX = base.rigidbody.velocity.x;
            float velY = base.rigidbody.velocity.y;

            stream.Serialize(ref velX);
            stream.Serialize(ref velY);

            stream.Serialize(ref lastDirection);
            int dead = enemy.IsDead ? 1 : 0;
            stream.Serialize(ref dead);

            if (dead == 1)
            {
                enemy.RPC_Enemy_Died();
            }
        }
        else
        {
            // Age of this update: local network time minus the time the sender stamped on it.
            float dt = (float)(Network.time - info.timestamp);

            stream.Serialize(ref lastKnownPosition.x);
            stream.Serialize(ref lastKnownPosition.y);

            stream.Serialize(ref lastKnownVelocity.x);
            stream.Serialize(ref lastKnownVelocity.y);

            stream.Serialize(ref lastDirection);

            int dead = 0;
            stream.Serialize(ref dead);

            base.rigidbody.velocity = lastKnownVelocity;

            // Compared squared to skip a square root; a limit of 0.5 becomes 0.25. After a snap,
            // the target moves on by velocity times message age, e.g. velocity (2,0) with dt 0.1
            // shifts it 0.2, which the check in DoFixedUpdate then follows.
            if (WorldPosition.DistanceSquared(lastKnownPosition, positionable.Position) > _maxDistanceDifference * _maxDistanceDifference)
            {
                positionable.Position = lastKnownPosition;
                lastKnownPosition += lastKnownVelocity * dt;
            }

            Graphics.TurnTo(lastDirection);

            if (dead == 1)
            {
                enemy.RPC_Enemy_Died();
            }
        }
    }

    [RPC]
    private void RPC_BehaviorableBase_TurnTo(float direction)
    {
        // Turns and animations that arrive after death are ignored.
        if (!enemy.IsDead)
        {
            Graphics.TurnTo(direction);
        }
    }

    [RPC]
    private void RPC_BehaviorableBase_PlayAnimation(int animationType, int variation)
    {
        if (!enemy.IsDead)
        {
            Graphics.PlayAnimation((BaseGraphics.AnimationType)animationType, variation, null);
        }
    }
}
