/*
 * Each frame, Update collects all touches and records the first touch's position and whether any
 * touch is still down. It then offers the list to bindings whose layers overlap _activeLayers, in
 * priority order. A handler that returns true stops the rest. Handlers may Bind or Unbind during
 * dispatch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Feeds each frame's touches to the bound handlers, highest priority first, until one takes them.
/// </summary>
public class InputManager : MonoBehaviour
{
    private class Binding
    {
        public Func<IList<TouchData>, bool> Handler;
        public InputProirity Priority;
        public InputLayers Layers;
    }

    [SerializeField]
    private InputLayers _activeLayers = InputLayers.Player;

    private readonly List<Binding> bindings = new List<Binding>();
    private ScreenPosition touchPosition;
    private bool touchDown;

    public ScreenPosition TouchPosition { get { return touchPosition; } }
    public bool TouchDown { get { return touchDown; } }

    public void Bind(Func<IList<TouchData>, bool> handler, InputProirity priority, InputLayers layers)
    {
        // Inserts after the last binding with an equal or lower priority value, so Gui (0) comes
        // before Wizard (1) and equal priorities keep their bind order. On an empty list
        // FindLastIndex gives -1, so the index is 0.
        int index = bindings.FindLastIndex(b => b.Priority <= priority) + 1;
        bindings.Insert(index, new Binding { Handler = handler, Priority = priority, Layers = layers });
    }

    public void Unbind(Func<IList<TouchData>, bool> handler)
    {
        // Removes every binding of that handler, whatever priority or layers it was bound with.
        bindings.RemoveAll(b => b.Handler == handler);
    }

    private void Update()
    {
        var touches = new List<TouchData>();
        touchDown = false;
        for (int index = 0; index < Input.touchCount; ++index)
        {
            var touch = new TouchData(Input.GetTouch(index));
            touches.Add(touch);
            // A touch that is ending or cancelled still goes to the handlers but does not count as
            // down.
            if (touch.Phase != TouchPhase.Ended && touch.Phase != TouchPhase.Canceled)
            {
                touchDown = true;
            }
        }
        if (touches.Count == 0)
        {
            // With no touches no handler runs, and TouchPosition keeps its last value.
            return;
        }
        touchPosition = touches[0].Position;

        // Iterates over a copy so handlers can change the list. The Contains check skips a binding
        // removed earlier in the same frame.
        foreach (var binding in bindings.ToArray())
        {
            if ((binding.Layers & _activeLayers) != 0 && bindings.Contains(binding) && binding.Handler(touches))
            {
                break;
            }
        }
    }
}
