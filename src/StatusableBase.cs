using UnityEngine;

/// <summary>
/// The enemy's status state; SpeedMultiplier scales how fast its actions run (1 = normal).
/// </summary>
public class StatusableBase : MonoBehaviour
{
    [SerializeField]
    private float _speedMultiplier = 1f;

    public float SpeedMultiplier
    {
        get { return _speedMultiplier; }
    }
}
