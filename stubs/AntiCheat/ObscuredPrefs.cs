// Stand-in for the Anti-Cheat Toolkit: saved values, kept in PlayerPrefs under a key prefix.
using System.Globalization;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	/// <summary>
	/// Values are saved to PlayerPrefs as plain text, unlike the Anti-Cheat Toolkit's
	/// ObscuredPrefs, which encrypts keys and values before saving them.
	/// </summary>
	public static class ObscuredPrefs
	{
		const string PREFIX = "obscured:";

		public static int GetInt(string key, int defaultValue = 0) { return PlayerPrefs.GetInt(PREFIX + key, defaultValue); }

		public static void SetInt(string key, int value) { PlayerPrefs.SetInt(PREFIX + key, value); }

		public static string GetString(string key, string defaultValue = "") { return PlayerPrefs.GetString(PREFIX + key, defaultValue); }

		public static void SetString(string key, string value) { PlayerPrefs.SetString(PREFIX + key, value); }

		// Doubles are kept as round-trip strings.
		public static double GetDouble(string key, double defaultValue = 0)
		{
			return HasKey(key) ? double.Parse(GetString(key), CultureInfo.InvariantCulture) : defaultValue;
		}

		public static void SetDouble(string key, double value) { SetString(key, value.ToString("R", CultureInfo.InvariantCulture)); }

		static bool HasKey(string key) { return PlayerPrefs.HasKey(PREFIX + key); }

		public static void DeleteKey(string key) { PlayerPrefs.DeleteKey(PREFIX + key); }
	}
}
