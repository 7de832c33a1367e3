using UnityEngine;

/// <summary>
/// The menu calls Refresh before building its layout.
/// </summary>
public class UISnapScreen : MonoBehaviour {
	public void Refresh() {
	}
}
