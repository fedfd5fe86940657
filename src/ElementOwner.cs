using System;
using UnityEngine;

/// <summary>
/// The game's elements and the base damage of an element that backfires.
/// </summary>
[Serializable]
public class ElementOwner
{
    [SerializeField]
    private Element[] _elements;
    [SerializeField]
    private ElementDamage _dangerBaseDamage;

    public ElementDamage DangerBaseDamage { get { return _dangerBaseDamage; } }

    public Element GetElementForType(Elements type)
    {
        return Array.Find(_elements, e => e.ElementType == type);
    }
}
