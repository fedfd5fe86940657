/*
 * Shows the waiting room for a client that has joined a game. It holds one wizard preview per user
 * slot, a chat panel, and a stage strip along which each player's wizard walks according to that
 * player's progress. While the screen is active, FixedUpdate sends a multiWaitRequest every
 * _pollTime seconds. Each multiWaitStatus reply sets per-slot targets and dead or alive states,
 * which FixedUpdate then uses to move, turn and animate the wizards. IntroStarted subscribes to
 * the network events and enables the component; OutroStarted, Back and OnDestroy remove those
 * subscriptions again.
 */
using System.IO;
using UnityEngine;

public class TavernMultiplayerWaiting : TavernScreen
{
    private enum WizardState
    {
        Idle,
        Moving,
        Dead
    }

    [SerializeField]
    private TavernLobbyPreview _tavernLobbyPreviewPrefab;

    [SerializeField]
    private Vector2[] _playerPreviewPositions;

    [SerializeField]
    private TavernLobbyChat _chat;

    [SerializeField]
    private Transform _stagePreviewStart;

    [SerializeField]
    private Transform _stagePreviewEnd;

    [SerializeField]
    private float _pollTime = 1f;

    /// <summary>
    /// The four per-player arrays are indexed by user slot and all sized to NetworkManager.MaxUsers
    /// in Awake.
    /// </summary>
    private TavernLobbyPreview[] playerPreviews;

    private Vector3[] playerTargets;

    private WizardState[] wizardStates;

    /// <summary>
    /// True while a slot has a target its wizard has not reached yet; set by each status entry and
    /// cleared on arrival.
    /// </summary>
    private bool[] hasTarget;

    private float updatePollTimer;

    /// <summary>
    /// True from IntroStarted until the first status reply, which places the wizards directly on
    /// their targets instead of walking them there.
    /// </summary>
    private bool firstUpdate;

    public override TavernState StateType
    {
        get
        {
            return TavernState.MultiplayerWaiting;
        }
    }

    private void Awake()
    {
        playerPreviews = new TavernLobbyPreview[NetworkManager.MaxUsers];
        playerTargets = new Vector3[playerPreviews.Length];
        hasTarget = new bool[playerPreviews.Length];
        wizardStates = new WizardState[playerPreviews.Length];
        for (int i = 0; i < playerPreviews.Length; i++)
        {
            TavernLobbyPreview tavernLobbyPreview = (TavernLobbyPreview)UnityEngine.Object.Instantiate(_tavernLobbyPreviewPrefab);
            tavernLobbyPreview.transform.parent = Root;
            // _playerPreviewPositions needs at least MaxUsers entries, one per slot.
            tavernLobbyPreview.transform.localPosition = _playerPreviewPositions[i];
            tavernLobbyPreview.transform.localScale = _tavernLobbyPreviewPrefab.transform.localScale;
            tavernLobbyPreview.Index = i;
            tavernLobbyPreview.HidePreview();
            playerPreviews[i] = tavernLobbyPreview;
            hasTarget[i] = false;
        }
        _chat.Hide();
        Hide();
        // The component stays disabled until IntroStarted, so FixedUpdate neither polls nor moves
        // wizards while the screen is hidden.
        base.enabled = false;
    }

    protected override void IntroStarted(TavernScreen previousState)
    {
        Show();
        _chat.Show();
        // Slot 0 always shows the server's user; the other slots show a user only when GetUserId
        // returns one. Positions and scales are reset on every entry.
        playerPreviews[0].ShowPreview(Services.NetworkManager.ServerUserId);
        playerPreviews[0].transform.localPosition = _playerPreviewPositions[0];
        playerPreviews[0].transform.localScale = _tavernLobbyPreviewPrefab.transform.localScale;
        wizardStates[0] = WizardState.Idle;
        for (int i = 1; i < playerPreviews.Length; i++)
        {
            playerPreviews[i].transform.localPosition = _playerPreviewPositions[i];
            playerPreviews[i].transform.localScale = _tavernLobbyPreviewPrefab.transform.localScale;
            NetworkUserId userId = Services.NetworkManager.GetUserId(i);
            if (userId == null)
            {
                playerPreviews[i].HidePreview();
            }
            else
            {
                playerPreviews[i].ShowPreview(userId);
            }
            wizardStates[i] = WizardState.Idle;
        }
        Services.NetworkManager.DisconnectedFromServer += DisconnectedFromServer;
        Services.NetworkManager.UserConnected += UserConnected;
        Services.NetworkManager.UserDisconnected += UserDisconnected;
        Services.NetworkManager.RegisterDataEvent("multiWaitStatus", ReceivedStatusUpdate);
        Services.NetworkManager.SendChatMessage(Services.TextFetcher.Fetch("Tavern_MultiplayerWaiting_NewPlayerJoined"));
        base.enabled = true;
        firstUpdate = true;
    }

    protected override void OutroStarted(TavernScreen nextState)
    {
        Services.NetworkManager.UnregisterDataEvent("multiWaitStatus", ReceivedStatusUpdate);
        Services.NetworkManager.DisconnectedFromServer -= DisconnectedFromServer;
        Services.NetworkManager.UserConnected -= UserConnected;
        Services.NetworkManager.UserDisconnected -= UserDisconnected;
        base.enabled = false;
    }

    private void OnDestroy()
    {
        Services.NetworkManager.UnregisterDataEvent("multiWaitStatus", ReceivedStatusUpdate);
        Services.NetworkManager.DisconnectedFromServer -= DisconnectedFromServer;
        Services.NetworkManager.UserConnected -= UserConnected;
        Services.NetworkManager.UserDisconnected -= UserDisconnected;
    }

    private void ReceivedStatusUpdate(byte[] data, NetworkMessageInfo info)
    {
        using (MemoryStream input = new MemoryStream(data))
        {
            using (BinaryReader binaryReader = new BinaryReader(input))
            {
                // The message starts with a count byte. Each entry is a slot byte, a float
                // progress and a state byte, and the loop runs count times; for example, a count
                // of 2 is followed by two 6-byte entries.
                for (int i = binaryReader.ReadByte(); i-- > 0; )
                {
                    int playerIndex = binaryReader.ReadByte();
                    float progress = binaryReader.ReadSingle();
                    byte wizardState = binaryReader.ReadByte();
                    // All three fields are read before this check, so skipping an out-of-range
                    // slot leaves the reader at the start of the next entry.
                    if (playerIndex >= playerPreviews.Length)
                    {
                        continue;
                    }
                    WizardPreview wizard = playerPreviews[playerIndex].Wizard;
                    // Progress interpolates between the two stage markers: 0 gives the start, 1
                    // the end and 0.5 the midpoint, while the wizard keeps its own z.
                    Vector3 target = _stagePreviewStart.position + (_stagePreviewEnd.position - _stagePreviewStart.position) * progress;
                    target.z = wizard.transform.position.z;
                    if (firstUpdate)
                    {
                        // On the first reply after entry, each listed wizard is shrunk to a
                        // quarter of its scale and placed directly on its target.
                        Vector3 localScale = wizard.transform.localScale;
                        localScale *= 0.25f;
                        wizard.transform.localScale = localScale;
                        wizard.transform.position = target;
                    }
                    hasTarget[playerIndex] = true;
                    playerTargets[playerIndex] = target;
                    // State byte 1 marks the player dead and plays the die animation once, on the
                    // change. Any other value returns a dead wizard to Idle so FixedUpdate moves
                    // it again.
                    if (wizardState == 1)
                    {
                        if (wizardStates[playerIndex] != WizardState.Dead)
                        {
                            wizardStates[playerIndex] = WizardState.Dead;
                            wizard.PlayAnimation(BaseGraphics.AnimationType.Die, 0);
                        }
                    }
                    else if (wizardStates[playerIndex] == WizardState.Dead)
                    {
                        wizardStates[playerIndex] = WizardState.Idle;
                    }
                }
            }
        }
        // A reply restarts the poll timer, so the next request goes out a full _pollTime after the
        // last answer.
        updatePollTimer = _pollTime;
        firstUpdate = false;
    }

    public override void Back()
    {
        Services.NetworkManager.SendChatMessage(Services.TextFetcher.Fetch("Tavern_MultiplayerWaiting_NewPlayerLeft"));
        Services.NetworkManager.DisconnectedFromServer -= DisconnectedFromServer;
        Services.NetworkManager.UserConnected -= UserConnected;
        Services.NetworkManager.UserDisconnected -= UserDisconnected;
        Services.NetworkManager.StopClient(MagickaServerUtil.Error.WarnHostButton);
        Tavern.ChangeTo(TavernState.Multiplayer);
        // Clearing the last joined host keeps TavernMultiplayer's FindPreviousGame from offering
        // this game again.
        Services.LocalProfile.LastJoinedHost = MagickaServerUtil.AccountId.Invalid;
    }

    private void DisconnectedFromServer(NetworkDisconnection disconnectReason)
    {
        // The text key is Network_ConnectionError_ followed by the converted disconnect reason.
        string message = Services.TextFetcher.Fetch("Network_ConnectionError_" + MagickaServer.Client.Utility.ConvertError(disconnectReason));
        Services.MessageHandler.ShowMessage(message);
        Tavern.ChangeTo(TavernState.Multiplayer);
    }

    private void UserConnected(NetworkUserId user)
    {
        // The user's Index picks the preview slot to show or hide.
        playerPreviews[user.Index].ShowPreview(user);
    }

    private void UserDisconnected(NetworkUserId user)
    {
        playerPreviews[user.Index].HidePreview();
    }

    private void FixedUpdate()
    {
        // Counts down by Time.deltaTime; below zero a request goes out and the timer restarts.
        // With the default _pollTime of 1, a request is sent about once a second while no replies
        // arrive.
        updatePollTimer -= Time.deltaTime;
        if (updatePollTimer < 0f)
        {
            Services.NetworkManager.SendSimpleEvent("multiWaitRequest", string.Empty);
            updatePollTimer = _pollTime;
        }
        for (int i = 0; i < hasTarget.Length; i++)
        {
            // Slots without a target and dead wizards are left where they are.
            if (!hasTarget[i] || wizardStates[i] == WizardState.Dead)
            {
                continue;
            }
            WizardPreview wizard = playerPreviews[i].Wizard;
            Vector3 direction = playerTargets[i] - wizard.transform.position;
            // 0.005625 is 0.075 squared, so a wizard within 0.075 units of its target counts as
            // arrived, plays the cast animation and goes Idle.
            if (direction.sqrMagnitude < 0.005625f)
            {
                wizard.PlayAnimation(BaseGraphics.AnimationType.Cast, 2);
                hasTarget[i] = false;
                wizardStates[i] = WizardState.Idle;
                continue;
            }
            if (wizardStates[i] != WizardState.Moving)
            {
                wizardStates[i] = WizardState.Moving;
                wizard.PlayAnimation(BaseGraphics.AnimationType.Move, 0);
            }
            // The x scale is kept opposite in sign to the movement direction: moving right with a
            // positive x scale flips it negative, and moving left flips a negative one positive.
            if (Mathf.Sign(direction.x) == Mathf.Sign(wizard.transform.localScale.x))
            {
                Vector3 localScale = wizard.transform.localScale;
                localScale.x = 0f - localScale.x;
                wizard.transform.localScale = localScale;
            }
            // Beyond 0.25 units the step is normalised to one unit per second; closer in, the raw
            // offset is kept, so the wizard slows near the target. For example, 2 units away moves
            // 1 × deltaTime and 0.1 away moves 0.1 × deltaTime.
            if (direction.magnitude > 0.25f)
            {
                direction.Normalize();
            }
            direction *= 1f * Time.deltaTime;
            wizard.transform.position += direction;
        }
    }
}
