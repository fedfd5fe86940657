/*
 * Holds a level's display texts, size and rewards as a data asset, and packs a level's progress
 * into one ItemState value. CreateState writes each field at its shift constant. The ForState
 * readers mask with the matching enum member and shift back through Field. The shift constants and
 * the enum masks describe the same bits, so a change to one needs the same change to the other.
 */
using System;
using UnityEngine;

/// <summary>
/// A playable level; its asset name is the level name that Services.LoadScene loads.
/// </summary>
public class SceneId : ScriptableObject
{
    // ItemState bit layout: clear flag, 3 bits of normal stars, 3 of hard stars,
    // 8 of clear count, 16 of survival count.
    private const int StarsNormalShift = 1;
    private const int StarsHardShift = 4;
    private const int ClearCountShift = 7;
    /// <summary>
    /// The survival count takes bits 15 to 30, which keeps the sign bit clear so the packed int
    /// stays non-negative.
    /// </summary>
    private const int SurvivalCountShift = 15;

    [SerializeField]
    private string _levelName;

    [SerializeField]
    private string _levelDesc;

    [SerializeField]
    private string _levelQuest;

    [SerializeField]
    private bool _hideDifficulty;

    [SerializeField]
    private LevelSize _size;

    [SerializeField]
    private LevelRewads.Reward _rewards;

    public string DisplayLevelName
    {
        get { return this._levelName; }
    }

    public string DisplayLevelDesc
    {
        get { return this._levelDesc; }
    }

    public string DisplayLevelQuest
    {
        get { return this._levelQuest; }
    }

    public bool HideDifficulty
    {
        get { return this._hideDifficulty; }
    }

    public LevelSize Size
    {
        get { return this._size; }
    }

    public LevelRewads.Reward Rewards
    {
        get { return this._rewards; }
    }

    /// <summary>Packs a level's progress; counts are clamped to their bit widths.</summary>
    public static SceneId.ItemState CreateState(bool clear, int starsNormal, int starsHard, int clearCount, int survivalCount)
    {
        // Example: CreateState(true, 3, 0, 2, 0) gives 1 | 3<<1 | 2<<7 = 1 + 6 + 256 = 263. Values
        // outside a field's range are clamped first, so one field never spills into the next.
        int state = clear ? (int)SceneId.ItemState.Clear : 0;
        state |= Mathf.Clamp(starsNormal, 0, 7) << StarsNormalShift;
        state |= Mathf.Clamp(starsHard, 0, 7) << StarsHardShift;
        state |= Mathf.Clamp(clearCount, 0, 255) << ClearCountShift;
        state |= Mathf.Clamp(survivalCount, 0, 65535) << SurvivalCountShift;
        return (SceneId.ItemState)state;
    }

    public static int StarNumberForState(SceneId.ItemState state, bool hard)
    {
        return hard ? Field(state, SceneId.ItemState.StarsHard, StarsHardShift) : Field(state, SceneId.ItemState.StarsNormal, StarsNormalShift);
    }

    public static int ClearCountForState(SceneId.ItemState state)
    {
        return Field(state, SceneId.ItemState.ClearCount, ClearCountShift);
    }

    public static int SurvivalCountForState(SceneId.ItemState state)
    {
        return Field(state, SceneId.ItemState.SurvivalCount, SurvivalCountShift);
    }

    private static int Field(SceneId.ItemState state, SceneId.ItemState mask, int shift)
    {
        // Masks first, then shifts down: for 263 and StarsNormal (14), 263 & 14 = 6, and 6 >> 1 =
        // 3 stars.
        return (int)(state & mask) >> shift;
    }

    [Flags]
    public enum ItemState
    {
        None = 0,
        Clear = 1,
        /// <summary>
        /// Each mask is the field's largest value shifted by the same amount as its shift constant.
        /// </summary>
        StarsNormal = 7 << 1,
        StarsHard = 7 << 4,
        ClearCount = 255 << 7,
        SurvivalCount = 65535 << 15
    }
}
