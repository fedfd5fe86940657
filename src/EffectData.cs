using UnityEngine;

/// <summary>
/// Where effects on an entity attach.
/// </summary>
public class EffectData
{
    public EffectData(Transform root)
    {
        this.Root = root;
    }

    public Transform Root { get; private set; }
}
