using UnityEngine;

/// <summary>
/// The object's place in the level plane; setting it keeps the depth.
/// </summary>
public class Positionable : MonoBehaviour
{
    public WorldPosition Position
    {
        get { return transform.position; }
        set
        {
            Vector3 position = value;
            position.z = transform.position.z;
            transform.position = position;
        }
    }
}
