using UnityEngine;

/// <summary>
/// Once the level starts, scrolls the camera forward with the local wizard; it never scrolls back.
/// </summary>
public class CameraFollow : MonoBehaviour
{
    [SerializeField]
    private float _offset = 2.0f;

    private bool following;

    public void DoStart()
    {
        following = true;
    }

    private void LateUpdate()
    {
        IWizard wizard = Services.GetLocalWizard();
        if (following && wizard != null)
        {
            Services.Camera.X = Mathf.Max(Services.Camera.X, wizard.Position.X + _offset);
        }
    }
}
