/*
 * Loads one language's text table from a CRLF-separated text asset and looks up entries by id,
 * replacing numbered %-placeholders with arguments. Load must run before any lookup; it rebuilds
 * the case-insensitive table from lines of the form id}text, skipping comments and blank lines.
 * Fetch finds the highest placeholder index to check the argument count, then rebuilds the string
 * piece by piece. RandomFetch picks one id from a list and then fetches it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class TextFetcher : MonoBehaviour
{
    /// <summary>
    /// Candidate language files; one is chosen when its asset name equals the language value's
    /// name.
    /// </summary>
    [SerializeField]
    private TextAsset[] _languages;

    /// <summary>
    /// Ids compare case-insensitively, so "Title" and "title" are the same entry.
    /// </summary>
    private Dictionary<string, string> texts;

    private const char VariableToken = '%';
    private const char Delimiter = '}';

    #region Protected
    private string FileNewLine
    {
        get { return "\r\n"; }
    }
    private string TextNewLineToken
    {
        get { return "|"; }
    }
    private string RenderingNewLine
    {
        get { return "\n"; }
    }
    #endregion

    internal void Load(MagickaServerUtil.Data.Language language)
    {
        // The table is replaced before the file lookup, so a missing language leaves it empty
        // rather than still holding the previous language.
        texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        TextAsset languageFile = null;
        string lang = language.ToString();
        foreach (TextAsset t in _languages)
        {
            if (lang == t.name)
            {
                languageFile = t;
                break;
            }
        }

        if (languageFile == null)
        {
            Debug.LogError("No resource file could be found for language " + lang);
            return;
        }

        // Only CRLF separates lines; a file with bare LF endings stays a single line.
        string[] lines = languageFile.text.Split(new string[] { FileNewLine }, StringSplitOptions.None);

        for (int i = 0; i < lines.Length; i++)
        {
            string str = lines[i];

            if (str.StartsWith("#", StringComparison.OrdinalIgnoreCase) || str.Trim().Length == 0)
            {
                continue;
            }

            // The first '}' splits the line, so the text may contain further '}' characters.
            // Example: "Greeting } Hello %0|Bye" gives id "Greeting" and text "Hello %0", a
            // newline, then "Bye".
            int delimeterIndex = str.IndexOf(Delimiter);
            if (delimeterIndex == -1)
            {
                Debug.LogError("Parse error at line " + (i+1).ToString(Services.DataCulture) + " in language " + lang + ": Expected a '" + Delimiter + "'");
                continue;
            }

            string textID = str.Substring(0, delimeterIndex).Trim();
            string fetchedText = str.Substring(delimeterIndex + 1).Trim();

            // For a duplicate id the first definition is kept and a warning is logged.
            if (texts.ContainsKey(textID))
            {
                Debug.LogWarning("Language: " + lang + " TextID: " + textID + " - Already exists!");
            }
            else
            {
                //format the text for newlines within a string
                fetchedText = fetchedText.Replace(TextNewLineToken, RenderingNewLine);

                //add the text to the table
                texts.Add(textID, fetchedText);
            }
        }
    }

    public bool Exists(string textId)
    {
        return texts.ContainsKey(textId);
    }

    /// <summary>
    /// Reads the run of leading digits: "12 apples" gives index 12 and charNum 2; with no leading
    /// digit it returns false with index 0 and charNum 0.
    /// </summary>
    private static bool TryGetIndex(string str, out int index, out int charNum)
    {
        string value = string.Empty;
        foreach (char c in str)
        {
            if (Char.IsDigit(c))
            {
                value += c;
            }
            else
            {
                break;
            }
        }

        charNum = value.Length;

        if (value.Length == 0)
        {
            index = 0;
            return false;
        }

        return Int32.TryParse(value, out index);
    }

    private static bool HasIndex(string str)
    {
        return str.Length > 0 && Char.IsDigit(str[0]);
    }

	/// <summary>
	/// Fetches and text with the id given in the file 
	/// </summary>
	/// <param name="textId">Id of the text to fetch</param>
    /// <param name="variables">The variables to replace in the text string</param>
	/// <returns>Returns the text with the id given. If the id cannot be found it will return the id string itself.</returns>
	public string Fetch(string textId, params object[] variables)
    {
        if (texts.ContainsKey(textId))
        {
            string text = texts[textId];
            // Every piece after the first began right after a '%'.
            string[] variableSplits = text.Split(VariableToken);
            int variableCount = -1;
            for (int i = 1; i < variableSplits.Length; i++)
            {
                string str = variableSplits[i];
                int index, numChars;
                if (TryGetIndex(str, out index, out numChars))
                {
                    if (index > variableCount)
                    {
                        variableCount = index;
                    }
                }
            }

            // The expected count is the highest index plus one, so "%0 and %2" expects three
            // arguments even though %1 is absent.
            if (variableCount + 1 != variables.Length)
            {
                Debug.LogWarning("Passed in the wrong number of variables for id " + textId + "; expected " + (variableCount + 1) + " got " + variables.Length);
            }

            // The capacity allows four extra characters for each expected argument.
            StringBuilder builder = new StringBuilder(text.Length + (variableCount + 1) * 4);

            int k = 0;
            foreach (var split in variableSplits)
            {
                int charCount = 0;
                if (k > 0)
                {
                    int index;
                    if (TryGetIndex(split, out index, out charCount))
                    {
                        if (index < variables.Length)
                        {
                            // Example: "Hit %0 for %1" with ("Bob", 5) splits into "Hit ", "0 for
                            // " and "1"; each digit run is replaced, giving "Hit Bob for 5".
                            builder.AppendFormat(Services.PresentationCulture, "{0}", variables[index]);
                        }
                        else
                        {
                            // An index with no matching value is written back with its digits.
                            builder.Append(VariableToken);
                            charCount = 0;
                        }
                    }
                    else
                    {
                        // A '%' not followed by digits, as in "100%", is written back unchanged.
                        builder.Append(VariableToken);
                    }
                }

                // charCount skips the digits that were replaced by a variable; it is zero when the
                // piece is copied whole.
                builder.Append(split.Substring(charCount));
                k++;
            }

            return builder.ToString();
        }

        Debug.LogWarning("Language: " + Services.GameSettings.Language + " TextID: " + textId + " - Could not be found.");

        return textId;
    }

    public string RandomFetch(string[] textIds, params object[] variables)
    {
        // The integer Random.Range excludes its upper bound, so each id is equally likely.
        string textId = textIds[UnityEngine.Random.Range(0, textIds.Length)];
        return Fetch(textId, variables);
    }
}
