using UnityEngine;

/// <summary>
/// Identifies the source of a spell; spells of one source share a cooldown.
/// </summary>
public class IMagicInfo : ScriptableObject
{
}
