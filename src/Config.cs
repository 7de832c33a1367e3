/*
 * Loads the Menu scene as soon as this object wakes.
 */
using UnityEngine;

public class Config : MonoBehaviour {
	
	void Awake() {
		Application.LoadLevel("Menu");
	}
}
