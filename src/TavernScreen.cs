/*
 * Base for a single tavern screen. Tavern calls Intro, which stores the tavern and then runs
 * IntroStarted. It calls Outro, which runs OutroStarted and then hides the root. Subclasses choose
 * when to call Show.
 */
using UnityEngine;

/// <summary>
/// One screen of the tavern; the Tavern runs its outro and intro when the state changes.
/// </summary>
public abstract class TavernScreen : MonoBehaviour
{
    [SerializeField]
    private Transform _root;

    [SerializeField]
    private string _headerTextId;

    public abstract TavernState StateType { get; }

    public string HeaderTextId
    {
        get
        {
            return _headerTextId;
        }
    }

    protected Tavern Tavern { get; private set; }

    protected Transform Root
    {
        get
        {
            return _root;
        }
    }

    public abstract void Back();

    protected abstract void IntroStarted(TavernScreen previousState);

    protected virtual void OutroStarted(TavernScreen nextState)
    {
    }

    protected void Show()
    {
        NGUITools.SetActive(_root.gameObject, true);
    }

    protected internal void Hide()
    {
        NGUITools.SetActive(_root.gameObject, false);
    }

    internal void Intro(Tavern tavern, TavernScreen previousState)
    {
        // Set before IntroStarted so the subclass can use Tavern inside it.
        Tavern = tavern;
        IntroStarted(previousState);
    }

    internal void Outro(TavernScreen nextState)
    {
        OutroStarted(nextState);
        // Hiding comes after OutroStarted, so that hook still runs with the screen shown.
        Hide();
    }
}
