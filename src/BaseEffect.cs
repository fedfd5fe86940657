using UnityEngine;

/// <summary>
/// An effect prefab that stays on its entity until stopped.
/// </summary>
public class BaseEffect : MonoBehaviour, IBaseEffect
{
    public void StopEffect()
    {
        Destroy(gameObject);
    }
}
