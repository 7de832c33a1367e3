using UnityEngine;

/// <summary>
/// Shows the child named after the current state and hides the other "...State" children;
/// "AllState" always stays.
/// </summary>
public class UIState : MonoBehaviour {
	private string _state = "PlayState";

	public string state {
		get { return _state; }
		set {
			_state = value;
			foreach (Transform child in transform.GetChilds()) {
				if (child.name.EndsWith("State") && child.name != "AllState") {
					child.gameObject.SetActive(child.name == value);
				}
			}
		}
	}
}
