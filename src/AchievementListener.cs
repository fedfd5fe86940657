using UnityEngine;

/// <summary>
/// Keeps the player's achievement progress in PlayerPrefs.
/// </summary>
public static class AchievementListener
{
    private const string ProgressKey = "Achievements";

    /// <summary>Forgets all achievement progress.</summary>
    public static void Clear()
    {
        PlayerPrefs.DeleteKey(ProgressKey);
        PlayerPrefs.Save();
    }
}
