using UnityEngine;

/// <summary>
/// Sets its sprite by name.
/// </summary>
public class ConfigSprite : MonoBehaviour
{
    public string Sprite
    {
        set
        {
            base.GetComponent<UISprite>().spriteName = value;
        }
    }
}
