using UnityEngine;

/// <summary>
/// The name of a loaded spell shown over the wizard.
/// </summary>
public class InfoObject : MonoBehaviour
{
    public void Stop()
    {
        Destroy(gameObject);
    }
}
