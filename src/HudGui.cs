/*
 * Registers itself as Services.HudGui on Awake so other code can reach the HUD and its use-item
 * panel.
 */
using UnityEngine;

/// <summary>
/// The in-level HUD.
/// </summary>
public class HudGui : MonoBehaviour
{
    [SerializeField]
    private UseItemGui _useItemGui;

    public UseItemGui UseItemGui { get { return _useItemGui; } }

    private void Awake()
    {
        Services.HudGui = this;
    }

    public void Deactivate()
    {
        NGUITools.SetActive(gameObject, false);
    }
}
