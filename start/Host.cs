using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// The engine's part: boots the game and runs typed commands, each followed by a few frames.
/// Do returns what a command prints, logged errors included.
/// </summary>
public static class Host
{
	/// <summary>
	/// Frames run after each command so that its effect shows.
	/// </summary>
	const float SETTLE = 0.1f;

	static readonly StringBuilder _out = new StringBuilder();
	static int _errors;
	// The fingers down, by id, where each last was.
	static readonly Dictionary<int, Vector2> _fingers = new Dictionary<int, Vector2>();

	public static bool isQuit { get; private set; }

	static Host()
	{
		Engine.Logged += _OnLogged;
	}

	public static void Boot(string prefsFile)
	{
		Engine.Reset(prefsFile);
		_out.Clear();
		_errors = 0;
		_fingers.Clear();
		isQuit = false;
		HostInput.pending = null;
		// The game's own start-up state, as a new process would have it.
		AppManager.isFirstStart = true;
		LevelManager.staticCurrentLevel = 0;
		_ResetStatic(typeof(AppManager), "_isMenu", true);
		_ResetStatic(typeof(LocalizationManager), "_isLoaded", false);
		_ResetStatic(typeof(Labels), "_randomMap", null);
		_ResetStatic(typeof(Labels), "_randomStar", null);
		foreach (string ad in new[] { "_isInterstitial", "_isRewardedVideo", "_isInPlay" }) _ResetStatic(typeof(ChartboostSDK.Chartboost), ad, false);
		// Taps are given to the UI inside a frame, as the engine would.
		GameObject input = new GameObject("HostInput");
		input.AddComponent<HostInput>();
		UnityEngine.Object.DontDestroyOnLoad(input);
		Scenes.Register();
		Application.LoadLevel(0);
	}

	static void _ResetStatic(Type type, string field, object value)
	{
		type.GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, value);
	}

	public static string Do(string command)
	{
		string[] words = command.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		switch (words.Length == 0 ? "" : words[0])
		{
			case "":
				return _Flush();
			case "down":
				_Touch(TouchPhase.Began, words);
				break;
			case "move":
				_Touch(TouchPhase.Moved, words);
				break;
			case "up":
				_Touch(TouchPhase.Ended, words);
				break;
			case "click":
				_Click(words);
				break;
			case "pause":
			case "resume":
				Engine.Pause(words[0] == "pause");
				break;
			case "turn":
				if (words.Length < 2 || words[1] != "portrait" && words[1] != "landscape") return _Print("usage: turn portrait|landscape");
				Engine.deviceOrientation = words[1] == "portrait" ? DeviceOrientation.Portrait : DeviceOrientation.LandscapeLeft;
				break;
			case "back":
				Engine.PressKey(KeyCode.Escape);
				break;
			case "wait":
				float seconds;
				if (words.Length < 2 || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) return _Print("usage: wait SECONDS");
				Engine.Run(seconds);
				break;
			case "screen":
				_out.Append(View.Screen());
				return _Flush();
			case "quit":
				isQuit = true;
				return _Flush();
			default:
				return _Print("commands: down X Y [FINGER], move X Y [FINGER], up [FINGER], click PATH|GUI-TEXT [SECONDS], back, pause, resume, turn portrait|landscape, wait SECONDS, screen, quit");
		}
		Engine.Run(SETTLE);
		if (Engine.quit && !isQuit)
		{
			isQuit = true;
			_out.AppendLine("the game quit");
		}
		return _Flush();
	}

	/// <summary>
	/// A finger (0 unless numbered): its phase for the coming frame, then Stationary while it stays
	/// down; the other fingers down stay Stationary.
	/// </summary>
	static void _Touch(TouchPhase phase, string[] words)
	{
		int finger = 0;
		Vector2 position = Vector2.zero;
		int fingerWord = phase == TouchPhase.Ended ? 1 : 3;
		if (phase != TouchPhase.Ended && (words.Length < 3 || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out position.x)
			|| !float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out position.y))
			|| words.Length > fingerWord && !int.TryParse(words[fingerWord], out finger))
		{
			_out.AppendLine("usage: " + words[0] + (phase == TouchPhase.Ended ? "" : " X Y (screen pixels)") + " [FINGER]");
			return;
		}
		Vector2 last;
		bool isDown = _fingers.TryGetValue(finger, out last);
		if (isDown == (phase == TouchPhase.Began))
		{
			_out.AppendLine(isDown ? "finger " + finger + " is down already" : "finger " + finger + " is not down");
			return;
		}
		if (phase == TouchPhase.Ended) position = last;
		_fingers.Remove(finger);
		Touch touch = new Touch { fingerId = finger, phase = phase, position = position, deltaPosition = phase == TouchPhase.Moved ? position - last : Vector2.zero };
		Engine.touches = _Resting().Append(touch).ToArray();
		if (phase != TouchPhase.Ended) _fingers[finger] = position;
		Engine.Frame();
		Engine.touches = _Resting().ToArray();
	}

	static IEnumerable<Touch> _Resting()
	{
		return _fingers.Select(f => new Touch { fingerId = f.Key, phase = TouchPhase.Stationary, position = f.Value });
	}

	/// <summary>
	/// A tap on a tk2d item by path, or on a GUI button by the start of its text; with SECONDS the
	/// item is held down that long first.
	/// </summary>
	static void _Click(string[] words)
	{
		float hold = 0;
		int end = words.Length > 2 && float.TryParse(words[words.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out hold) ? words.Length - 1 : words.Length;
		string path = string.Join(" ", words, 1, end - 1);
		GameObject go = path.Contains("#") ? _Find(path) : Engine.Find(path);
		tk2dUIItem item = go != null ? go.GetComponent<tk2dUIItem>() : null;
		if (item == null && path != "" && Engine.guiButtons.Any(b => b.StartsWith(path)))
		{
			Engine.guiClick = path;
			return;
		}
		if (item == null)
		{
			_out.AppendLine("no active button at " + path);
			return;
		}
		if (hold > 0)
		{
			HostInput.pending = item.SimulateDown;
			Engine.Run(hold);
			HostInput.pending = item.SimulateUp;
			return;
		}
		HostInput.pending = item.SimulateClick;
	}

	/// <summary>
	/// An active object by path, where "name#n" is the n-th active child of that name (objects
	/// made from one prefab share their name).
	/// </summary>
	static GameObject _Find(string path)
	{
		IEnumerable<Transform> level = Engine.Roots().Select(r => r.transform);
		Transform found = null;
		foreach (string part in path.Split('/'))
		{
			int hash = part.LastIndexOf('#');
			int n = 1;
			string name = hash > 0 && int.TryParse(part.Substring(hash + 1), out n) ? part.Substring(0, hash) : part;
			found = level.Where(t => t.gameObject.activeSelf && t.name == name).Skip(n - 1).FirstOrDefault();
			if (found == null) return null;
			level = found.Cast<Transform>();
		}
		return found.gameObject;
	}

	/// <summary>
	/// Every logged line as it happens, errors and exceptions marked.
	/// </summary>
	static void _OnLogged(string text)
	{
		_out.AppendLine((Engine.Errors.Count > _errors ? "error: " : "log: ") + text);
		_errors = Engine.Errors.Count;
	}

	static string _Print(string line)
	{
		_out.AppendLine(line);
		return _Flush();
	}

	static string _Flush()
	{
		string text = _out.ToString();
		_out.Clear();
		return text;
	}
}

/// <summary>
/// Runs a pending tap at the start of a frame's updates.
/// </summary>
sealed class HostInput : MonoBehaviour
{
	public static Action pending;

	void Update()
	{
		Action action = pending;
		pending = null;
		if (action != null) action();
	}
}
