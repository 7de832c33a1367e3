using UnityEngine;

/// <summary>
/// Sets the renderer's sorting order once in Awake, so a text mesh can draw in order with the 2D
/// sprites around it.
/// </summary>
public class TextSortingOrder : MonoBehaviour {
	
	public int sortingOrder;
	
	// Use this for initialization
	private void Awake () {
		GetComponent<Renderer>().sortingOrder = sortingOrder;
	}
	
}
