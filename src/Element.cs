using UnityEngine;

/// <summary>
/// One element of the magic stack (an asset under Resources/Elements).
/// </summary>
public class Element : ScriptableObject
{
    [SerializeField]
    private Elements _type;
    [SerializeField]
    private Elements _baseTypes;
    [SerializeField]
    private Elements _opposites;
    [SerializeField]
    private Elements _dangerWhen;
    [SerializeField]
    private float _damageMultiplier = 1.0f;
    [SerializeField]
    private SoundClip _dangerSound;

    public Elements ElementType { get { return _type; } }
    public Elements BaseTypes { get { return _baseTypes; } }
    /// <summary>Statuses of the wizard that make loading this element hurt.</summary>
    public Elements DangerWhen { get { return _dangerWhen; } }
    public SoundClip DangerSound { get { return _dangerSound; } }

    public bool IsOpposite(Elements type)
    {
        return (_opposites & type) != 0;
    }

    public static ElementDamage Combine(ElementDamage baseDamage, Element element, ILogicModifier modifier)
    {
        return new ElementDamage(baseDamage.Elements | element._type, baseDamage.Amount * element._damageMultiplier);
    }
}
