/*
 * Keeps this object at the left edge of the camera view, centered vertically, in world space. The
 * position is recomputed on awake, on start, on every SCREEN_RESIZE message and on Refresh; the
 * listener is removed on destroy if the message hub still exists.
 */
using UnityEngine;

public class LeftPoint : MonoBehaviourExtension {
	public LeftPoint() {
	}

	private void OnAwake() {
		Ref.mess.Listen(GameEvent.SCREEN_RESIZE, OnScreenResize);
		OnScreenResize(null);
	}
	
	private void OnStart() {
		OnScreenResize(null);
	}
	
	private void OnScreenResize(MessageEvent e) {
		Vector3 min = Camera.main.ScreenToWorldPoint(new Vector2(0,0));
		Vector3 max = Camera.main.ScreenToWorldPoint(new Vector2(Screen.width, Screen.height));			
		// The view's center is shifted left by half its world width; local Z is then zeroed so the
		// object stays on its parent's plane.
		Vector3 halfSize = (min - max).Abs() / 2;
		transform.position = (min + max) / 2;
		transform.position += new Vector3(-halfSize.x, 0,0);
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
