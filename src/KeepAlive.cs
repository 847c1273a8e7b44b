using UnityEngine;

public class KeepAlive : MonoBehaviour {

	// Use this for initialization
	void Awake () {
		// Keeps this object, and its children, alive across scene loads.
		DontDestroyOnLoad (gameObject);
	}
	
	void Start () {
	
	}
}
