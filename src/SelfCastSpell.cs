using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Casting onto the wizard itself (a tap on the wizard) puts the loaded elements on it.
/// </summary>
public class SelfCastSpell : IMagic
{
    [SerializeField]
    private float _radius = 0.5f;

    public override bool CanInvoke(IEntity caster, WorldPosition target, List<Element> elements)
    {
        Wizard wizard = caster as Wizard;
        return wizard != null && WorldPosition.DistanceSquared(wizard.Position, target) < _radius * _radius;
    }

    public override IMagic.InvokationData Invoke(IEntity caster, WorldPosition target, List<Element> elements)
    {
        Wizard wizard = (Wizard)caster;
        wizard.Status = Elements.None;
        foreach (var element in elements)
        {
            wizard.Status |= element.ElementType;
        }
        return new InvokationData { mode = MagicContinueMode.Succeeded };
    }
}
