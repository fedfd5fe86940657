using UnityEngine;

/// <summary>
/// A tutorial item that can be used to mark the tutorial level
/// with its progress
/// </summary>
[PersistentScriptableObjectAttribute]
public class TutorialItem : ScriptableObject
{
    [SerializeField]
    private TutorialItem _next;
    [SerializeField]
    private TutorialItem _previous;

    [SerializeField]
    private TutorialEvent[] _onShow;

    /// <summary>
    /// The title of the tutorial
    /// </summary>
    public string Title
    {
        // Text key made of the asset name plus "_title".
        get { return name + "_title"; }
    }

    /// <summary>
    /// The text of the tutorial item
    /// </summary>
    public string Text
    {
        get { return name; }
    }

    public TutorialItem Next
    {
        get { return _next; }
    }

    public TutorialItem Previous
    {
        get { return _previous; }
    }

    /// <summary>
    /// Fires the show events in order; _onShow must not be empty of entries, since a null entry
    /// would throw.
    /// </summary>
    public void Activate(TutorialObject owner)
    {
        foreach(TutorialEvent e in _onShow)
        {
            e.Fire(owner);
        }
    }
}
