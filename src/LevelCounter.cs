using UnityEngine;

/// <summary>
/// Counts a level goal (e.g. enemies killed) towards its target.
/// </summary>
public class LevelCounter : MonoBehaviour
{
    [SerializeField]
    private int _target = 1;

    private int count;

    public int Count
    {
        get { return count; }
    }

    public int Target
    {
        get { return _target; }
    }

    public void Increment()
    {
        count++;
    }
}
