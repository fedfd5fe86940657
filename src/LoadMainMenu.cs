using System.Collections;
using UnityEngine;

public class LoadMainMenu : MonoBehaviour
{
    private IEnumerator Start()
    {
        // Loads the main menu scene asynchronously while the spinner turns.
        AsyncOperation loader = Application.LoadLevelAsync("MainMenu");
        float target = 0f;
        while (!loader.isDone)
        {
            // Eases toward the real progress, so the spinner lags behind and never overshoots it.
            target += (loader.progress - target) * 0.25f * Time.deltaTime;
            Quaternion r = this._rotator.localRotation;
            // Turns about z by the eased progress, where a full turn would be a finished load.
            r = Quaternion.Euler(r.eulerAngles.x, r.eulerAngles.y, target * 360f);
            this._rotator.localRotation = r;
            yield return null;
        }
        yield break;
    }

    [SerializeField]
    private Transform _rotator;
}
