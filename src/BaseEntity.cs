using UnityEngine;

/// <summary>
/// Makes its object an entity in the level.
/// </summary>
public class BaseEntity : MonoBehaviour, IEntity
{
    public IEntity Entity
    {
        get { return this; }
    }
}
