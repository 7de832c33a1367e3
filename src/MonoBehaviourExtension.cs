using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Calls the subclass's OnAwake/OnStart/OnUpdate (private ones included, only the most derived
/// declaration) from Awake/Start/Update, and gives delegate timers that run on unscaled time, so
/// they fire while the game is paused.
/// </summary>
public class MonoBehaviourExtension : MonoBehaviourInput {
	private const int ON_AWAKE = 0;
	private const int ON_START = 1;
	private const int ON_UPDATE = 2;
	private static readonly string[] _MESSAGES = { "OnAwake", "OnStart", "OnUpdate" };
	private static Dictionary<Type, MethodInfo[]> _cacheMessages = new Dictionary<Type, MethodInfo[]>();

	private class InvokeDetail {
		public Delegate action;
		public object data;
		public float time;
	}

	// Set up by initialisers only: a subclass may replace Awake (AchievementsManager).
	private List<InvokeDetail> _invokes = new List<InvokeDetail>();
	private List<KeyValuePair<int, Action>> _gapInvokes = new List<KeyValuePair<int, Action>>();
	private float _lastTime = -1;
	private float _deltaTime;
	private bool _isTouchEvent;

	private void Awake() {
		_CallMessage(ON_AWAKE);
	}

	private void Start() {
		_CallMessage(ON_START);
	}

	private void Update() {
		float now = Time.realtimeSinceStartup;
		_deltaTime = _lastTime < 0 ? 0 : now - _lastTime;
		_lastTime = now;

		if (_gapInvokes.Count > 0) {
			int frame = Time.frameCount;
			foreach (KeyValuePair<int, Action> gap in _gapInvokes.Where(p => p.Key < frame).ToArray()) {
				_gapInvokes.Remove(gap);
				gap.Value();
			}
		}

		if (_invokes.Count > 0) {
			foreach (InvokeDetail invoke in _invokes.Where(p => p.time <= now).ToArray()) {
				// Skips entries cancelled by an action run earlier in this loop.
				if (_invokes.Remove(invoke)) {
					if (invoke.action is Action) {
						((Action)invoke.action)();
					} else {
						((Action<object>)invoke.action)(invoke.data);
					}
				}
			}
		}

		if (_isTouchEvent) {
			_DispatchTouches();
		}

		_CallMessage(ON_UPDATE);
	}

	private void _CallMessage(int message) {
		MethodInfo[] methods;
		if (!_cacheMessages.TryGetValue(GetType(), out methods)) {
			methods = new MethodInfo[_MESSAGES.Length];
			for (int i = 0; i < _MESSAGES.Length; i++) {
				for (Type type = GetType(); type != typeof(MonoBehaviourExtension) && methods[i] == null; type = type.BaseType) {
					methods[i] = type.GetMethod(_MESSAGES[i], BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				}
			}
			_cacheMessages[GetType()] = methods;
		}
		if (methods[message] != null) {
			methods[message].Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
		}
	}

	/// <summary>
	/// Runs the action once after the given real seconds. The flag is accepted and has no effect.
	/// </summary>
	protected void Invoke(Action action, float seconds, bool flag = true) {
		_invokes.Add(new InvokeDetail { action = action, time = Time.realtimeSinceStartup + seconds });
	}

	protected void Invoke(Action<object> action, object data, float seconds, bool flag = true) {
		_invokes.Add(new InvokeDetail { action = action, data = data, time = Time.realtimeSinceStartup + seconds });
	}

	protected void ReInvoke(Action action, float seconds, bool flag = true) {
		CancelInvoke(action);
		Invoke(action, seconds, flag);
	}

	/// <summary>
	/// Runs the action in the Update of a later frame.
	/// </summary>
	protected void GapInvoke(Action action) {
		_gapInvokes.Add(new KeyValuePair<int, Action>(Time.frameCount, action));
	}

	protected bool IsInvoke(Action action) {
		return _invokes.Any(p => p.action.Equals(action));
	}

	protected void CancelInvoke(Action action) {
		_invokes.RemoveAll(p => p.action.Equals(action));
	}

	protected new void CancelInvoke() {
		base.CancelInvoke();
		_invokes.Clear();
	}

	/// <summary>
	/// Real seconds since the previous Update (or since ClearDeltaTime); 0 on the first one.
	/// </summary>
	protected float deltaTime {
		get { return _deltaTime; }
	}

	protected void ClearDeltaTime() {
		_lastTime = Time.realtimeSinceStartup;
	}

	protected Touch[] touches {
		get { return Input.touches; }
	}

	protected void UseTouchEventExtension() {
		_isTouchEvent = true;
	}
}
