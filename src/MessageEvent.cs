/// <summary>
/// Data sent with a MessageManager message.
/// </summary>
public class MessageEvent {
	private object[] _args;

	public MessageEvent(params object[] args) {
		_args = args;
	}

	/// <summary>
	/// The first argument of type T, or default.
	/// </summary>
	public T Get<T>() {
		foreach (object arg in _args) {
			if (arg is T) {
				return (T)arg;
			}
		}
		return default(T);
	}
}
