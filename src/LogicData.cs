using UnityEngine;

/// <summary>
/// The game's rules data (Resources/LogicData): elements, spells and the score multipliers.
/// </summary>
public class LogicData : ScriptableObject
{
    [SerializeField]
    private ElementOwner _elements;
    [SerializeField]
    private MagicOwner _magics;
    [SerializeField]
    private float[] _levelScoreMultipliers;

    public ElementOwner Elements { get { return _elements; } }
    public MagicOwner Magics { get { return _magics; } }

    /// <summary>Replays pay less: the multiplier for a level cleared clearCount times before.</summary>
    public float GetLevelScoreMultipler(int clearCount)
    {
        return _levelScoreMultipliers[Mathf.Clamp(clearCount, 0, _levelScoreMultipliers.Length - 1)];
    }
}
