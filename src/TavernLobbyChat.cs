using UnityEngine;

/// <summary>
/// The chat panel of the waiting room; while it is up the chat keeps its lines.
/// </summary>
public class TavernLobbyChat : MonoBehaviour
{
    [SerializeField]
    private WorldChatGui _chat;

    public void Show()
    {
        NGUITools.SetActive(gameObject, true);
        _chat.HasLobbyUp = true;
    }

    public void Hide()
    {
        _chat.HasLobbyUp = false;
        NGUITools.SetActive(gameObject, false);
    }
}
