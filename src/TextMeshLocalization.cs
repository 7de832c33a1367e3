using UnityEngine;

/// <summary>
/// Writes localized text into the TextMesh on this object, at once: formatted, in the language's
/// font, and wrapped to wrapSize (text units; 0 or less: no wrap).
/// </summary>
public class TextMeshLocalization : MonoBehaviour {
	private float _wrapSize;

	public float wrapSize {
		get { return _wrapSize; }
		set { _wrapSize = value; }
	}

	public void Force(string key, params object[] args) {
		ForceFontSelect();
		TextMesh textMesh = GetComponent<TextMesh>();
		textMesh.text = Localization.Get(key, args);
		if (_wrapSize > 0) {
			_Wrap(textMesh);
		}
	}

	public void ForceFontSelect() {
		Font font = Reference.Get<LocalizationManager>().selectFonts;
		if (font != null) {
			GetComponent<TextMesh>().font = font;
		}
	}

	/// <summary>
	/// Breaks lines between words wherever the next word would make the line wider than wrapSize.
	/// </summary>
	private void _Wrap(TextMesh textMesh) {
		string[] words = textMesh.text.Split(' ');
		string result = string.Empty;
		string line = string.Empty;
		foreach (string word in words) {
			string candidate = line.Length == 0 ? word : line + " " + word;
			textMesh.text = candidate;
			if (line.Length > 0 && textMesh.Size().x > _wrapSize) {
				result += line + "\n";
				line = word;
			} else {
				line = candidate;
			}
		}
		textMesh.text = result + line;
	}
}
