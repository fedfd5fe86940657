/*
 * Defines tutorial actions stored as assets, which a tutorial item fires against its
 * TutorialObject: one ends the tutorial and one enables a set of elements in the current level.
 */
using UnityEngine;

#region TutorialEvents
public abstract class TutorialEvent : ScriptableObject
{
    public abstract void Fire(TutorialObject owner);
}

[PersistentScriptableObjectAttribute]
public class TutorialEventEnd : TutorialEvent
{
    public override void Fire(TutorialObject owner)
    {
        owner.EndTutorial();
    }
}

[PersistentScriptableObjectAttribute]
public class TutorialEventActivateElement : TutorialEvent
{
    [SerializeField]
    private Elements[] _elements;

    public override void Fire(TutorialObject owner)
    {
        LevelData data = Services.LevelManager.LevelData;
        if(data != null)
        {
            Elements chosen = Elements.None;
            foreach(var e in _elements)
            {
                // All configured flags are combined and activated in a single call; an empty array
                // passes Elements.None.
                chosen |= e;
            }
            data.ActivateElement(chosen, LevelData.ElementActivateMode.Activate);
        }
    }
}
#endregion
