/*
 * Pairs a set of elements with a damage amount; the parameterless constructor leaves them None and
 * zero, and Unity serializes both private fields.
 */
using System;
using UnityEngine;

/// <summary>
/// Damage of one or more elements.
/// </summary>
[Serializable]
public class ElementDamage
{
    [SerializeField]
    private Elements _elements;
    [SerializeField]
    private float _amount;

    public ElementDamage()
    {
    }

    public ElementDamage(Elements elements, float amount)
    {
        this._elements = elements;
        this._amount = amount;
    }

    public Elements Elements { get { return _elements; } }
    public float Amount { get { return _amount; } }
}
