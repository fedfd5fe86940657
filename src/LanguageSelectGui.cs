/*
 * Shows one checkbox entry per Language enum value and, on select, stores the checked language as
 * the default and loads the main menu loading scene. Start builds the entries, OnCheck tracks the
 * checked entry by its label text through _names, and GUI_SelectClicked leads to Deactivate and
 * the LoadLevel coroutine.
 */
using MagickaServerUtil.Data;
using System;
using System.Collections;
using UnityEngine;

public class LanguageSelectGui : MonoBehaviour
{
    /// <summary>
    /// Inspector mapping from a language to its display name and an optional font.
    /// </summary>
    [Serializable]
    public class LanguageName
    {
        [SerializeField]
        private Language _lang;
        [SerializeField]
        private string _name;
        [SerializeField]
        private UIFont _font;
        public Language Lang
        {
            get
            {
                return this._lang;
            }
        }

        public string Name
        {
            get
            {
                return this._name;
            }
        }

        public UIFont Font
        {
            get
            {
                return this._font;
            }
        }

    }

    [SerializeField]
    private UIGrid _grid;
    [SerializeField]
    private GameObject _entryPrefab;
    [SerializeField]
    private LanguageSelectGui.LanguageName[] _names;
    private int currentLanguage;
    /// <summary>
    /// Falls back to the enum value's name when no entry is configured.
    /// </summary>
    private string GetNameForLang(Language lang)
    {
        foreach (LanguageSelectGui.LanguageName languageName in this._names)
        {
            if (languageName.Lang == lang)
            {
                return languageName.Name;
            }
        }
        return lang.ToString();
    }

    /// <summary>
    /// Reverse lookup by display name; an unmatched name yields enum value 0, so a label showing
    /// the enum-name fallback also maps to 0.
    /// </summary>
    private Language GetLangForName(string name)
    {
        foreach (LanguageSelectGui.LanguageName languageName in this._names)
        {
            if (languageName.Name == name)
            {
                return languageName.Lang;
            }
        }
        return (Language)0;
    }

    private UIFont GetFontForLang(Language lang)
    {
        foreach (LanguageSelectGui.LanguageName languageName in this._names)
        {
            if (languageName.Lang == lang)
            {
                return languageName.Font;
            }
        }
        return null;
    }

    /// <summary>
    /// The first enum value reuses the prefab object itself as its entry and is checked; the others
    /// are clones given the prefab's position, parent and scale. Each entry's Image sprite is named
    /// after the enum value, and the grid then lays out all entries.
    /// </summary>
    private void Start()
    {
        base.gameObject.SetActiveRecursively(true);
        int index = 0;
        foreach (Language lang in Enum.GetValues(typeof(Language)))
        {
            GameObject entry = null;
            if (index == 0)
            {
                entry = this._entryPrefab;
            }
            else
            {
                entry = (GameObject)UnityEngine.Object.Instantiate(this._entryPrefab);
            }
            entry.transform.position = this._entryPrefab.transform.position;
            entry.transform.parent = this._entryPrefab.transform.parent;
            entry.transform.localScale = this._entryPrefab.transform.localScale;
            UILabel label = entry.GetComponentInChildren<UILabel>();
            label.text = this.GetNameForLang(lang);
            UIFont font = this.GetFontForLang(lang);
            if (font != null)
            {
                label.font = font;
            }
            ((UISprite)entry.transform.FindChild("Image").GetComponent(typeof(UISprite))).spriteName = lang.ToString();
            if (index == 0)
            {
                entry.GetComponent<UICheckbox>().isChecked = true;
            }
            index++;
        }
        this._grid.Reposition();
    }

    /// <summary>
    /// Hides all children, then re-enables this object so the coroutine started on it can run.
    /// </summary>
    private void Deactivate()
    {
        base.gameObject.SetActiveRecursively(false);
        base.gameObject.active = true;
        GameSettings.DefaultLanguage = this.currentLanguage;
        base.StartCoroutine(this.LoadLevel());
    }

    /// <summary>
    /// Waits one frame before loading the scene.
    /// </summary>
    private IEnumerator LoadLevel()
    {
        yield return null;
        Application.LoadLevel("LoadMainMenu");
    }

    private void GUI_SelectClicked()
    {
        this.Deactivate();
    }

    /// <summary>
    /// UICheckbox.current is the checkbox raising this event; its label text is mapped back to a
    /// language.
    /// </summary>
    private void OnCheck()
    {
        this.currentLanguage = (int)this.GetLangForName(UICheckbox.current.GetComponentInChildren<UILabel>().text);
    }
}
