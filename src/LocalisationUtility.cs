/*
 * Turns a game Language or a Unity SystemLanguage into a two-letter code by taking the enum
 * value's name and looking it up in one shared name table, so both overloads give the same code
 * for any name the two enums share.
 */
using System.Collections.Generic;
using MagickaServerUtil.Data;
using UnityEngine;

/// <summary>
/// Two-letter ISO 639-1 codes for the game's and the system's languages.
/// </summary>
public static class LocalisationUtility
{
    /// <summary>
    /// Keyed by enum member name, compared case-sensitively. Several names share a code: all three
    /// Chinese names give zh, and both Hugarian and Hungarian give hu.
    /// </summary>
    private static readonly Dictionary<string, string> Codes = new Dictionary<string, string>
    {
        { "Afrikaans", "af" }, { "Arabic", "ar" }, { "Basque", "eu" }, { "Belarusian", "be" },
        { "Bulgarian", "bg" }, { "Catalan", "ca" }, { "Chinese", "zh" }, { "ChineseSimplified", "zh" },
        { "ChineseTraditional", "zh" }, { "Czech", "cs" }, { "Danish", "da" }, { "Dutch", "nl" },
        { "English", "en" }, { "Estonian", "et" }, { "Faroese", "fo" }, { "Finnish", "fi" },
        { "French", "fr" }, { "German", "de" }, { "Greek", "el" }, { "Hebrew", "he" },
        { "Hugarian", "hu" }, { "Hungarian", "hu" }, { "Icelandic", "is" }, { "Indonesian", "id" },
        { "Italian", "it" }, { "Japanese", "ja" }, { "Korean", "ko" }, { "Latvian", "lv" },
        { "Lithuanian", "lt" }, { "Norwegian", "no" }, { "Polish", "pl" }, { "Portuguese", "pt" },
        { "Romanian", "ro" }, { "Russian", "ru" }, { "SerboCroatian", "sh" }, { "Slovak", "sk" },
        { "Slovenian", "sl" }, { "Spanish", "es" }, { "Swedish", "sv" }, { "Thai", "th" },
        { "Turkish", "tr" }, { "Ukrainian", "uk" }, { "Vietnamese", "vi" }
    };

    public static string ToISO639_1(Language language)
    {
        return LocalisationUtility.FromName(language.ToString());
    }

    public static string ToISO639_1(SystemLanguage language)
    {
        return LocalisationUtility.FromName(language.ToString());
    }

    private static string FromName(string name)
    {
        string code;
        // A name missing from the table yields the literal "unknown" rather than null or an
        // exception.
        return LocalisationUtility.Codes.TryGetValue(name, out code) ? code : "unknown";
    }
}
