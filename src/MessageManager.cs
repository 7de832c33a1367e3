using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scene-wide messages by id (GameEvent). A handler is held once per id; handlers are matched by
/// delegate equality.
/// </summary>
public class MessageManager : MonoBehaviour {
	private Dictionary<int, List<Action<MessageEvent>>> _listeners = new Dictionary<int, List<Action<MessageEvent>>>();

	public void Listen(int id, Action<MessageEvent> handler) {
		List<Action<MessageEvent>> list;
		if (!_listeners.TryGetValue(id, out list)) {
			list = new List<Action<MessageEvent>>();
			_listeners.Add(id, list);
		}
		if (!list.Contains(handler)) {
			list.Add(handler);
		}
	}

	public void Remove(int id, Action<MessageEvent> handler) {
		List<Action<MessageEvent>> list;
		if (_listeners.TryGetValue(id, out list)) {
			list.Remove(handler);
		}
	}

	public bool IsListen(int id, Action<MessageEvent> handler) {
		List<Action<MessageEvent>> list;
		return _listeners.TryGetValue(id, out list) && list.Contains(handler);
	}

	/// <summary>
	/// Calls the handlers registered when the send starts, so they may listen or remove meanwhile.
	/// </summary>
	public void Send(int id, MessageEvent e = null) {
		List<Action<MessageEvent>> list;
		if (_listeners.TryGetValue(id, out list)) {
			foreach (Action<MessageEvent> handler in list.ToArray()) {
				handler(e);
			}
		}
	}
}
