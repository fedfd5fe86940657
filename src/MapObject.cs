using UnityEngine;

/// <summary>
/// One map of the world map; its name is the episode it belongs to.
/// </summary>
public class MapObject : MonoBehaviour
{
    public bool Visible
    {
        get
        {
            return base.gameObject.active;
        }
        set
        {
            base.gameObject.SetActiveRecursively(value);
        }
    }
}
