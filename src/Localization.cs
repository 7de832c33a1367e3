using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Texts by key per language, from a tab-separated text resource: the first line is "key" and
/// the language codes, each further line a key and its text in each language.
/// </summary>
public static class Localization {
	private static Dictionary<string, Dictionary<string, string>> _languages = new Dictionary<string, Dictionary<string, string>>();
	private static string _activeLanguage;

	public static void LoadAll(string path) {
		string[] lines = Resources.Load<TextAsset>(path).text.Replace("\r", "").Split('\n');
		string[] head = lines[0].Split('\t');
		for (int i = 1; i < head.Length; i++) {
			_languages[head[i]] = new Dictionary<string, string>();
		}
		for (int l = 1; l < lines.Length; l++) {
			string[] cells = lines[l].Split('\t');
			for (int i = 1; i < cells.Length && i < head.Length; i++) {
				_languages[head[i]][cells[0]] = cells[i];
			}
		}
	}

	public static bool ContainsLanguage(string language) {
		return _languages.ContainsKey(language);
	}

	public static void SetActiveLanguage(string language) {
		_activeLanguage = language;
	}

	public static bool IsActiveLanguage(string language) {
		return _activeLanguage == language;
	}

	/// <summary>
	/// The text of the active language, formatted with the args; the key itself when it is
	/// missing.
	/// </summary>
	public static string Get(string key, params object[] args) {
		string text;
		if (!_languages[_activeLanguage].TryGetValue(key, out text)) {
			text = key;
		}
		return args.Length > 0 ? string.Format(text, args) : text;
	}
}
