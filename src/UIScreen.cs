using System.Linq;
using UnityEngine;

public class UIScreen : MonoBehaviourExtension {
	private bool _isLock;

	/// <summary>
	/// Set while an overlay is up; the screen's buttons ignore clicks then.
	/// </summary>
	public bool isLock {
		get { return _isLock; }
		set { _isLock = value; }
	}

	/// <summary>
	/// A sub screen under this screen, inactive ones included; otherwise any active one.
	/// </summary>
	public T GetSubScreen<T>() where T : UISubScreen {
		T r = GetComponentsInChildren<T>(true).FirstOrDefault();
		if (r == null) {
			r = Reference.Get<T>();
		}
		return r;
	}

	/// <summary>
	/// Null when the path does not exist.
	/// </summary>
	public T Get<T>(string path) where T : Component {
		Transform t = transform.Find(path);
		return t == null ? null : t.GetComponent<T>();
	}

	public T Get<T>() where T : Component {
		T r = GetComponent<T>();
		if (r == null) {
			r = GetComponentInChildren<T>();
		}
		return r;
	}

	public GameObject Get(string path) {
		Transform t = transform.Find(path);
		return t == null ? null : t.gameObject;
	}
}
