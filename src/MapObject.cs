using UnityEngine;

/// <summary>
/// One map of the world map; its name is the episode it belongs to.
/// </summary>
public class MapObject : MonoBehaviour
{
    public bool Visible
    {
        set
        {
            base.gameObject.SetActiveRecursively(value);
        }
    }
}
