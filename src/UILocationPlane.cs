using UnityEngine;

/// <summary>
/// Location tile of the menu strip: shows its number in the child "Text" and the child "Lock"
/// while the location is not bought. A tap on its tk2dUIItem raises click, bought or not.
/// </summary>
public class UILocationPlane : MonoBehaviour {
	public event System.Action<int> click;
	private int _nLocation;

	/// <summary>
	/// 1-based; setting it draws the tile.
	/// </summary>
	public int nLocation {
		get { return _nLocation; }
		set {
			_nLocation = value;
			transform.FindChild("Text").GetComponent<TextMesh>().text = value.ToString();
			transform.FindChild("Lock").gameObject.SetActive(!Ref.iap.IsItemBuyLocation(value));
		}
	}

	private void Awake() {
		GetComponent<tk2dUIItem>().OnClickUIItem += _OnClick;
	}

	private void _OnClick(tk2dUIItem item) {
		if (click != null) {
			click(_nLocation);
		}
	}
}
