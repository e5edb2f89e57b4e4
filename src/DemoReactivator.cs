using UnityEngine;

// Class to reinitialize object to working default
public class DemoReactivator : MonoBehaviour
{
	public float TimeDelayToReactivate = 3.0f;

	private void Start()
	{
		// The first reset comes TimeDelayToReactivate seconds after Start, then repeats at the
		// same interval.
		InvokeRepeating("Reactivate",TimeDelayToReactivate,TimeDelayToReactivate);
	}

	private void Reactivate()
	{
		// Turning the object off and on again fires OnDisable and OnEnable on its components.
		gameObject.SetActive(false);
		gameObject.SetActive(true);
	}
}
