using UnityEngine;

/// <summary>
/// Marks an object whose movement is simulated locally; remote copies drop it and follow the
/// synced position instead.
/// </summary>
public class MoveableBase : MonoBehaviour
{
}
