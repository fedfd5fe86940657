using UnityEngine;

/// <summary>
/// A behaviour that stands still while the game is paused.
/// </summary>
public class PauseableBehaviour : MonoBehaviour
{
    public static bool Paused { get; set; }
}
