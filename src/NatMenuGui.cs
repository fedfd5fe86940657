/*
 * Shows a testing label, then checks the NetworkManager every frame until its connection test is
 * no longer running. It then passes the result to the owning TavernMultiplayer once and shows the
 * matching localised text.
 */
using UnityEngine;

/// <summary>
/// Shows the network test's result and reports it to the multiplayer screen's NAT symbol.
/// </summary>
public class NatMenuGui : MonoBehaviour
{
    [SerializeField]
    private UILabel _statusLabel;

    private TavernMultiplayer owner;

    private bool waiting;

    public bool Active
    {
        get
        {
            return gameObject.active;
        }
    }

    public void Activate(TavernMultiplayer owner)
    {
        this.owner = owner;
        waiting = true;
        _statusLabel.text = Services.TextFetcher.Fetch("Tavern_Nat_Testing");
        // Activate does not start a test itself; if none is running, the first Update reports the
        // NatHealth already stored.
        NGUITools.SetActive(gameObject, true);
    }

    public void Deactivate()
    {
        NGUITools.SetActive(gameObject, false);
    }

    private void Update()
    {
        if (waiting && !Services.NetworkManager.TestingConnection)
        {
            waiting = false;
            NATHealth health = Services.NetworkManager.NatHealth;
            owner.NatHealth(health);
            // The text key is built from the enum name; for example, Limited gives
            // "Tavern_Nat_Limited".
            _statusLabel.text = Services.TextFetcher.Fetch("Tavern_Nat_" + health);
        }
    }

    private void GUI_Close()
    {
        Deactivate();
    }
}
