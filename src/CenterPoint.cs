using UnityEngine;

/// <summary>
/// Anchor at the centre of the camera view.
/// </summary>
public class CenterPoint : ViewPoint {
	protected override Vector3 Offset(Vector3 halfSize) {
		return Vector3.zero;
	}
}
