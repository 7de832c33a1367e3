using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Touch hooks. After UseTouchEventExtension each Began touch goes to OnTouch_Began; a finger it
/// answers ADD_WATCH for gets OnTouch_Exists on every later frame until OnTouch_Exists answers
/// REMOVE_WATCH or the finger lifts, which calls OnTouch_Finish.
/// </summary>
public class MonoBehaviourInput : MonoBehaviour {
	public enum ReturnTouchState {
		NOTHING,
		ADD_WATCH,
		REMOVE_WATCH
	}

	private HashSet<int> _watchTouches = new HashSet<int>();

	protected virtual ReturnTouchState OnTouch_Began(Touch t) {
		return ReturnTouchState.NOTHING;
	}

	protected virtual ReturnTouchState OnTouch_Moved(Touch t) {
		return OnTouch_Exists(t);
	}

	protected virtual ReturnTouchState OnTouch_Exists(Touch t) {
		return ReturnTouchState.NOTHING;
	}

	protected virtual void OnTouch_Finish(Touch t) {
	}

	internal void _DispatchTouches() {
		foreach (Touch t in Input.touches) {
			switch (t.phase) {
			case TouchPhase.Began:
				if (OnTouch_Began(t) == ReturnTouchState.ADD_WATCH) {
					_watchTouches.Add(t.fingerId);
				}
				break;
			case TouchPhase.Moved:
			case TouchPhase.Stationary:
				if (_watchTouches.Contains(t.fingerId) && OnTouch_Exists(t) == ReturnTouchState.REMOVE_WATCH) {
					_watchTouches.Remove(t.fingerId);
				}
				break;
			case TouchPhase.Ended:
			case TouchPhase.Canceled:
				if (_watchTouches.Remove(t.fingerId)) {
					OnTouch_Finish(t);
				}
				break;
			}
		}
	}
}
