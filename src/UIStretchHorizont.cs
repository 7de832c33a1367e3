using UnityEngine;

/// <summary>
/// Scales the sprite on this object to the width of the camera view.
/// </summary>
public class UIStretchHorizont : MonoBehaviour {
	public void Refresh() {
		Vector3 view = (Camera.main.ScreenToWorldPoint(new Vector2(Screen.width, Screen.height)) - Camera.main.ScreenToWorldPoint(new Vector2(0, 0))).Abs();
		tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
		sprite.scale = sprite.scale.SetX(sprite.scale.x * view.x / sprite.GetBounds().size.x);
	}
}
