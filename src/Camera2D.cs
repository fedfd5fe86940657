using UnityEngine;

/// <summary>
/// The side-scrolling camera: maps screen positions to the level and back, and shows the death flash.
/// </summary>
public class Camera2D : MonoBehaviour
{
    [SerializeField]
    private GameObject _deathFlash;

    public float X
    {
        get
        {
            return transform.position.x;
        }
        set
        {
            Vector3 position = transform.position;
            position.x = value;
            transform.position = position;
        }
    }

    public WorldPosition ToWorldPosition(ScreenPosition position)
    {
        Vector3 camera = transform.position;
        return new WorldPosition(new Vector2(camera.x + position.X, camera.y + position.Y));
    }

    public ScreenPosition ToScreenPosition(WorldPosition position)
    {
        Vector3 camera = transform.position;
        return new ScreenPosition(position.X - camera.x, position.Y - camera.y);
    }

    /// <summary>Shows the flash when the wizard dies; fadeOut hides it again.</summary>
    public void ShowDeathFlash(bool fadeOut)
    {
        if (_deathFlash != null)
        {
            NGUITools.SetActive(_deathFlash, !fadeOut);
        }
    }
}
