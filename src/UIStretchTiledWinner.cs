using UnityEngine;

/// <summary>
/// A tiled line of the win screen: on Start it runs across the camera view and moves offset units
/// up from where it was placed (the win screen lowers a line for its taller locked panel).
/// </summary>
public class UIStretchTiledWinner : MonoBehaviour {
	public float offset;

	private void Start() {
		Vector3 view = (Camera.main.ScreenToWorldPoint(new Vector2(Screen.width, Screen.height)) - Camera.main.ScreenToWorldPoint(new Vector2(0, 0))).Abs();
		tk2dTiledSprite sprite = GetComponent<tk2dTiledSprite>();
		sprite.dimensions = new Vector2(view.x / sprite.scale.x, sprite.dimensions.y);
		transform.localPosition += new Vector3(0, offset, 0);
	}
}
