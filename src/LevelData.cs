/*
 * Holds per-level flags set in the inspector, plus a mask of disabled elements. ActivateElement
 * changes the mask at run time and announces each change through OnElementActivate. FireRawEvent
 * forwards an id and its arguments to OnRawEvent listeners without reading them.
 */
using System;
using UnityEngine;

/// <summary>
/// The level's settings and the element switches and raw events of its script.
/// </summary>
public class LevelData : MonoBehaviour
{
    public enum ElementActivateMode
    {
        Activate,
        Deactivate,
        Set
    }

    [SerializeField]
    private bool _disableBack;
    [SerializeField]
    private bool _hideHud;
    [SerializeField]
    private bool _completeLevelOnDeath;
    [SerializeField]
    private float _levelLength = 100.0f;
    /// <summary>
    /// A set bit means that element is disabled.
    /// </summary>
    [SerializeField]
    private Elements _disabledElements;

    public event Action<Elements, LevelData.ElementActivateMode> OnElementActivate;
    /// <summary>Raised with the id and arguments of each raw event the level's objects fire.</summary>
    public event Action<int, object[]> OnRawEvent;

    public bool DisableBack { get { return _disableBack; } }
    public bool HideHud { get { return _hideHud; } }
    public bool CompleteLevelOnDeath { get { return _completeLevelOnDeath; } }
    public float LevelLength { get { return _levelLength; } }

    public Elements GetDisabledElements()
    {
        return _disabledElements;
    }

    public void ActivateElement(Elements elements, LevelData.ElementActivateMode mode)
    {
        switch (mode)
        {
            case ElementActivateMode.Activate:
                // Clears the given bits, enabling those elements; all other bits are unchanged.
                _disabledElements &= ~elements;
                break;
            case ElementActivateMode.Deactivate:
                _disabledElements |= elements;
                break;
            case ElementActivateMode.Set:
                // Enables exactly the given elements and sets every other bit, including bits no
                // element uses.
                _disabledElements = ~elements;
                break;
        }
        // Listeners get the argument and mode, not the resulting mask, and only after the mask has
        // changed.
        if (OnElementActivate != null)
        {
            OnElementActivate(elements, mode);
        }
    }

    public void FireRawEvent(int eventId, params object[] args)
    {
        if (OnRawEvent != null)
        {
            OnRawEvent(eventId, args);
        }
    }
}
