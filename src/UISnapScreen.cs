using UnityEngine;

/// <summary>
/// The menu calls Refresh before building its layout. What it did cannot be seen from the
/// callers, and nothing in the game depends on an effect of it.
/// </summary>
public class UISnapScreen : MonoBehaviour {
	public void Refresh() {
	}
}
