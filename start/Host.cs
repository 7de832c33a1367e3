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
	static Vector2 _finger;
	static bool _isDown;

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
		_isDown = false;
		isQuit = false;
		HostInput.pending = null;
		// The game's own start-up state, as a new process would have it.
		AppManager.isFirstStart = true;
		LevelManager.staticCurrentLevel = 0;
		foreach (string random in new[] { "_randomMap", "_randomStar" })
		{
			typeof(Labels).GetField(random, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		}
		// Taps are given to the UI inside a frame, as the engine would.
		GameObject input = new GameObject("HostInput");
		input.AddComponent<HostInput>();
		UnityEngine.Object.DontDestroyOnLoad(input);
		Scenes.Register();
		Application.LoadLevel(0);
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
				_Click(command.Trim().Substring(5).Trim());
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
				return _Print("commands: down X Y, move X Y, up, click PATH, back, wait SECONDS, screen, quit");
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
	/// One finger: its phase for the coming frame, then Stationary while it stays down.
	/// </summary>
	static void _Touch(TouchPhase phase, string[] words)
	{
		Vector2 position = _finger;
		if (phase != TouchPhase.Ended && (words.Length < 3 || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out position.x)
			|| !float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out position.y)))
		{
			_out.AppendLine("usage: " + words[0] + " X Y (screen pixels)");
			return;
		}
		if (_isDown == (phase == TouchPhase.Began))
		{
			_out.AppendLine(_isDown ? "the finger is down already" : "the finger is not down");
			return;
		}
		Touch touch = new Touch { fingerId = 0, phase = phase, position = position, deltaPosition = phase == TouchPhase.Moved ? position - _finger : Vector2.zero };
		_finger = position;
		_isDown = phase != TouchPhase.Ended;
		Engine.touches = new[] { touch };
		Engine.Frame();
		touch.phase = TouchPhase.Stationary;
		touch.deltaPosition = Vector2.zero;
		Engine.touches = _isDown ? new[] { touch } : new Touch[0];
	}

	static void _Click(string path)
	{
		GameObject go = path.Contains("#") ? _Find(path) : Engine.Find(path);
		tk2dUIItem item = go != null ? go.GetComponent<tk2dUIItem>() : null;
		if (item == null)
		{
			_out.AppendLine("no active button at " + path);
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
