using UnityEngine;

/// <summary>
/// Anchor at the centre of the camera view moved by Offset, with local z set to 0; it follows
/// screen resizes. CenterPoint, UpPoint and DownPoint differ only in the offset.
/// </summary>
public abstract class ViewPoint : MonoBehaviourExtension {
	private void OnAwake() {
		Ref.mess.Listen(GameEvent.SCREEN_RESIZE, OnScreenResize);
		OnScreenResize(null);
	}

	private void OnStart() {
		OnScreenResize(null);
	}

	private void OnScreenResize(MessageEvent e) {
		Vector3 min = Camera.main.ScreenToWorldPoint(new Vector2(0, 0));
		Vector3 max = Camera.main.ScreenToWorldPoint(new Vector2(Screen.width, Screen.height));
		transform.position = (min + max) / 2 + Offset((min - max).Abs() / 2);
		transform.localPosition = transform.localPosition.ZeroZ();
	}

	/// <summary>
	/// The shift from the view's centre, given half the view's size.
	/// </summary>
	protected abstract Vector3 Offset(Vector3 halfSize);

	public void OnDestroy() {
		if (Ref.mess != null) {
			Ref.mess.Remove(GameEvent.SCREEN_RESIZE, OnScreenResize);
		}
	}

	public void Refresh() {
		OnScreenResize(null);
	}
}
