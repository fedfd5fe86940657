// Stands in for NGUI's UICamera (with the game's IsObjectAtPosition). Widgets are placed in pixels.
using UnityEngine;

public class UICamera : MonoBehaviour
{
    // True when an active widget with an enabled BoxCollider covers the pixel (position +- size / 2).
    public static bool IsObjectAtPosition(Vector2 pixelPosition)
    {
        foreach (UIWidget widget in Object.FindObjectsOfType<UIWidget>())
        {
            BoxCollider box = widget.GetComponent<BoxCollider>();
            if (box == null || !box.enabled)
            {
                continue;
            }
            Vector3 pos = widget.transform.position;
            if (Mathf.Abs(pixelPosition.x - pos.x) <= box.size.x / 2f && Mathf.Abs(pixelPosition.y - pos.y) <= box.size.y / 2f)
            {
                return true;
            }
        }
        return false;
    }
}
