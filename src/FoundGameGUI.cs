/*
 * Shows itself and passes the player's YES or NO to the callback given to Activate as true or
 * false; hiding is left to Deactivate.
 */
using System;
using UnityEngine;

/// <summary>
/// Offers to rejoin the game last joined.
/// </summary>
public class FoundGameGUI : MonoBehaviour
{
    private Action<bool> callback;

    public void Activate(Action<bool> callback)
    {
        this.callback = callback;
        NGUITools.SetActive(gameObject, true);
    }

    public void Deactivate()
    {
        NGUITools.SetActive(gameObject, false);
    }

    private void GUI_YES()
    {
        callback(true);
    }

    private void GUI_NO()
    {
        callback(false);
    }
}
