using MagickaServerUtil.Data;
using UnityEngine;

/// <summary>
/// Player settings kept in PlayerPrefs: the chosen language and the difficulty.
/// </summary>
public class GameSettings
{
    private const string LanguageKey = "DefaultLanguage";
    private const string DifficultyKey = "Difficulty";

    private DifficultySetting difficulty;

    public GameSettings()
    {
        this.difficulty = (DifficultySetting)PlayerPrefs.GetInt(DifficultyKey, (int)DifficultySetting.Normal);
    }

    /// <summary>The chosen language as its Language value.</summary>
    public static int DefaultLanguage
    {
        get
        {
            return PlayerPrefs.GetInt(LanguageKey, 0);
        }
        set
        {
            PlayerPrefs.SetInt(LanguageKey, value);
            PlayerPrefs.Save();
        }
    }

    public Language Language
    {
        get
        {
            return (Language)GameSettings.DefaultLanguage;
        }
    }

    public DifficultySetting Difficulty
    {
        get
        {
            return this.difficulty;
        }
        set
        {
            this.difficulty = value;
            PlayerPrefs.SetInt(DifficultyKey, (int)value);
            PlayerPrefs.Save();
        }
    }

    /// <summary>Forgets the stored settings; the language falls back to the first one.</summary>
    public void Delete()
    {
        PlayerPrefs.DeleteKey(LanguageKey);
        PlayerPrefs.DeleteKey(DifficultyKey);
        PlayerPrefs.Save();
        this.difficulty = DifficultySetting.Normal;
    }
}
