using UnityEngine;

/// <summary>
/// The tutorial's goal list: shows a level counter's progress until the update is cancelled.
/// </summary>
public class TutorialListGui : MonoBehaviour
{
    [SerializeField]
    private UILabel _counterLabel;

    private LevelCounter counter;
    private bool updateList;

    public void Activate(TutorialObject owner, LevelCounter counter)
    {
        this.counter = counter;
        updateList = counter != null;
        Show();
    }

    public void Show()
    {
        NGUITools.SetActive(gameObject, true);
        UpdateList();
    }

    public void Hide()
    {
        NGUITools.SetActive(gameObject, false);
    }

    /// <summary>
    /// Freezes the list at its current value.
    /// </summary>
    public void CancelListUpdate()
    {
        updateList = false;
    }

    private void Update()
    {
        UpdateList();
    }

    private void UpdateList()
    {
        if (updateList)
        {
            _counterLabel.text = counter.Count + "/" + counter.Target;
        }
    }
}
