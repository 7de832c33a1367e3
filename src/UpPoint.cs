using UnityEngine;

/// <summary>
/// Anchor at the middle of the top edge of the camera view.
/// </summary>
public class UpPoint : ViewPoint {
	protected override Vector3 Offset(Vector3 halfSize) {
		return new Vector3(0, halfSize.y, 0);
	}
}
