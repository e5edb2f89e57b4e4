/*
 * Finds the scene objects whose layer equals the given number. It scans every object that
 * FindObjectsOfType returns.
 */
using UnityEngine;
using System.Collections.Generic;
public class LayerHelper
{
	public static GameObject[] FindGameObjectsWithLayer (int layer) {
		GameObject[] goArray = Object.FindObjectsOfType(typeof(GameObject)) as GameObject[];
		System.Collections.Generic.List<GameObject> goList = new System.Collections.Generic.List<GameObject>();

		for (int i = 0; i < goArray.Length; i++) {
			if (goArray[i].layer == layer) {
				goList.Add(goArray[i]);
			}
		}
		// When nothing matches, the method returns null instead of an empty array, so callers must
		// check for null.
		if (goList.Count == 0) {
			return null;
		}
		return goList.ToArray();
	}
}
