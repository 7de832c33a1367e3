// Stand-in for 2D Toolkit (tk2d): the camera marker and the anchors that sit at its screen corners.
using UnityEngine;

public class tk2dCamera : MonoBehaviour {
}

/// <summary>
/// Keeps its object at a corner of the screen, in world space through Camera.main.
/// </summary>
public class tk2dCameraAnchor : MonoBehaviour {
	public enum Anchor { LowerLeft, UpperRight }

	public Anchor AnchorPoint;

	void Update() {
		ForceUpdateTransform();
	}

	public void ForceUpdateTransform() {
		Vector3 corner = AnchorPoint == Anchor.LowerLeft ? Vector3.zero : new Vector3(Screen.width, Screen.height);
		Vector3 position = Camera.main.ScreenToWorldPoint(corner);
		transform.position = new Vector3(position.x, position.y, transform.position.z);
	}
}
