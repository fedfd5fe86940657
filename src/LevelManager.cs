using System.Collections;
using UnityEngine;

/// <summary>
/// Runs a level scene: announces its setup, walks the wizard in and ends the level.
/// </summary>
public class LevelManager : MonoBehaviour
{
    [SerializeField]
    private LevelData _levelData;
    [SerializeField]
    private Bounds _levelBounds = new Bounds(new Vector3(50, 0, 0), new Vector3(120, 8, 10));

    public LevelData LevelData { get { return _levelData; } }
    public Bounds LevelBounds { get { return _levelBounds; } }

    private void Awake()
    {
        Services.LevelManager = this;
    }

    private void Start()
    {
        StartCoroutine(Intro());
    }

    /// <summary>After the first frame the wizard walks in; then the player takes over.</summary>
    private IEnumerator Intro()
    {
        yield return null;
        Services.FinishSceneSetup(Services.CurrentScene);
        WizardInput input = (WizardInput)FindObjectOfType(typeof(WizardInput));
        IWizard wizard = Services.GetLocalWizard();
        if (input == null || wizard == null)
        {
            yield break;
        }
        WorldPosition target = (Vector3)wizard.Position + (Vector3)input.IntroMoveTo;
        wizard.MoveTo(target);
        while (WorldPosition.DistanceSquared(wizard.Position, target) > 0.01f)
        {
            yield return null;
        }
        input.StopScriptedMovement();
    }

    /// <summary>Ends the level and goes back to the world map.</summary>
    public void SendLevelEnd()
    {
        Services.LoadWorldMapScene();
    }
}
