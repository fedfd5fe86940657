using System.Collections;
using UnityEngine;

public class LoadMainMenu : MonoBehaviour
{
    private IEnumerator Start()
    {
        // Loads the main menu scene asynchronously while the spinner turns.
        AsyncOperation loader = Application.LoadLevelAsync("MainMenu");
        float easedProgress = 0f;
        while (!loader.isDone)
        {
            // Eases toward the real progress, so the spinner lags behind and never overshoots it.
            easedProgress += (loader.progress - easedProgress) * 0.25f * Time.deltaTime;
            Quaternion rotation = this._rotator.localRotation;
            // Turns about z by the eased progress, where a full turn would be a finished load.
            rotation = Quaternion.Euler(rotation.eulerAngles.x, rotation.eulerAngles.y, easedProgress * 360f);
            this._rotator.localRotation = rotation;
            yield return null;
        }
    }

    [SerializeField]
    private Transform _rotator;
}
