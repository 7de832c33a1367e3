/*
 * Picks the active localization language once per run, and the font that goes with it. On the
 * first Awake it loads every table from the Localization resource and activates the system
 * language if a table exists for it, or en otherwise. It then sets the Japanese, Chinese and
 * Korean flags and looks up the font named by the localized FontFamily string. All results live in
 * static fields, and the properties only expose them.
 */
using System.Linq;
using UnityEngine;

public class LocalizationManager : MonoBehaviour
{
    /// <summary>
    /// Candidate fonts set in the Inspector; only the array of the instance that loads first is
    /// searched.
    /// </summary>
    public Font [] fonts;

    private static Font _selectFonts;
    private static bool _isJapan;
    private static bool _isChinese;
    private static bool _isKorean;

    public Font selectFonts
    {
        get { return _selectFonts; }
    }

    public bool isJapan
    {
        get { return _isJapan; }
    }

    public bool isChinese
    {
        get { return _isChinese; }
    }

    public bool isKorean
    {
        get { return _isKorean; }
    }

    /// <summary>
    /// True for any of the three languages tracked by the flags above.
    /// </summary>
    public bool isSymbolLanguage
    {
        get
        {
            return _isKorean || _isChinese || _isJapan;
        }
    }

    private static bool _isLoaded;

    private void Awake ()
    {
        // Static flag, font and language flags, so a second instance in a later scene skips loading
        // and reports what the first one picked.
        if (!_isLoaded)
        {
            _isLoaded = true;

            Localization.LoadAll("Localization");

            // The SystemLanguage enum name, such as Japanese, is what gets checked against the
            // loaded languages.
            string name = Application.systemLanguage.ToString();

            if (Localization.ContainsLanguage(name))
            {
                Localization.SetActiveLanguage(name);
            }
            else
            {
                Localization.SetActiveLanguage("en");
            }

            _isJapan = Localization.IsActiveLanguage("ja");
            _isChinese = Localization.IsActiveLanguage("zh");
            _isKorean = Localization.IsActiveLanguage("ko");

            // The font is chosen by the active language's table, not by the system language
            // directly.
            var fontFamily = Localization.Get("FontFamily");

            // Stays null when no font in fonts has exactly this name.
            _selectFonts = fonts.FirstOrDefault(p => p.name == fontFamily);
        }
    }
}
