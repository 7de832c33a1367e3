using UnityEngine;

/// <summary>
/// Anchor at the middle of the bottom edge of the camera view, with local z set to 0.
/// </summary>
public class DownPoint : MonoBehaviourExtension {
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
		Vector3 appSize = (min - max).Abs() / 2;
		transform.position = (min + max) / 2;
		transform.position -= new Vector3(0, appSize.y, 0);
		transform.localPosition = transform.localPosition.ZeroZ();
	}

	public void OnDestroy() {
		if (Ref.mess != null) {
			Ref.mess.Remove(GameEvent.SCREEN_RESIZE, OnScreenResize);
		}
	}

	public void Refresh() {
		OnScreenResize(null);
	}
}
