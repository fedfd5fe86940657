using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An item used from the HUD: it casts its magic with its elements.
/// </summary>
public class ItemIdUse : ItemId
{
    [SerializeField]
    private IMagic _magic;
    [SerializeField]
    private Element[] _elements;

    /// <summary>
    /// False when the item was used; true when its magic cannot be cast there.
    /// </summary>
    public bool Invoke(IEntity user, WorldPosition position)
    {
        List<Element> elements = new List<Element>(this._elements);
        if (!this._magic.CanInvoke(user, position, elements))
        {
            return true;
        }
        this._magic.Invoke(user, position, elements);
        return false;
    }
}
