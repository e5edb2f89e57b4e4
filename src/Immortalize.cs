/*
 * Destroys its GameObject when runOnGear is false, and otherwise keeps it across scene loads.
 */
using UnityEngine;

public class Immortalize : MonoBehaviour {
	public bool runOnCardboard = true;
	public bool runOnGear = true;

	void Awake () {
		if (!runOnGear) {
			Destroy(gameObject);
		}
		else {
			DontDestroyOnLoad (gameObject);
		}
	}
}
