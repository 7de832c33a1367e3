using UnityEngine;

/// <summary>
/// Scales the sprite on this object to cover the camera view.
/// </summary>
public class UIStretch : MonoBehaviour {
	public void Refresh() {
		Vector3 view = (Camera.main.ScreenToWorldPoint(new Vector2(Screen.width, Screen.height)) - Camera.main.ScreenToWorldPoint(new Vector2(0, 0))).Abs();
		tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
		Vector3 size = sprite.GetBounds().size;
		sprite.scale = new Vector3(sprite.scale.x * view.x / size.x, sprite.scale.y * view.y / size.y, sprite.scale.z);
	}
}
