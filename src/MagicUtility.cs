/// <summary>
/// Helpers for spells and elements.
/// </summary>
public static class MagicUtility
{
    public static PrefabManager.EffectGroup GetEffectsForElement(Elements type)
    {
        // Scans the groups in order and returns the first one for this element, or null when none
        // matches.
        foreach (var group in Services.PrefabManager.EffectGroups)
        {
            if (group.Element == type)
            {
                return group;
            }
        }
        return null;
    }
}
