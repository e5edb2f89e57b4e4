/*
 * Each frame, keyboard keys and OVR controller button releases are turned into scale, offset,
 * texture and distance adjustments on the StereoDisplay singleton. Awake keeps the first instance
 * in the static field and destroys the objects of any later ones. Recenter logs to the HUD, resets
 * the headset's yaw through InputTracking and sends a custom analytics event.
 */
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using UnityEngine.XR;
using System.Collections.Generic;

public class AppManager : MonoBehaviour
{
	/// <summary>
	/// This is only the starting capacity of _clicks, so it does not limit how many entries the
	/// list can hold.
	/// </summary>
	const int WINDOW_SIZE = 3;

	public static AppManager instance = null;
	protected GameObject toggledStereoscope;

	private List<float> _clicks;

	//Function to exit the current scene.
	public static void Quit()
	{
		Application.Quit ();
	}


	public void Recenter()
	{
		HUD.Log("GazePointer:Recentering perspective", true);

		// Centers the yaw of the HMD without changing the position of any cameras.
		InputTracking.Recenter();

		Analytics.CustomEvent("ReCenter", new Dictionary<string, object>(){});
	}

	// Use this for initialization
	void Awake ()
	{
		// Make sure we don't destroy the underlying data when switching between scenes.
		if (instance == null) {
			instance = this;
		} else if (instance != this) {
			// Destroy is deferred until the end of the frame, so the return is what stops the
			// duplicate from creating its own list.
			Destroy (gameObject);
			return;
		}


		_clicks = new List<float>(WINDOW_SIZE);
		_clicks.Clear();

	}
	
	void Start()
	{
	}
	
	// Update is called once per frame
	void Update () {
		// Push the display around...
		if(Input.GetKeyDown (KeyCode.W))
		{
			StereoDisplay.Instance.AdjustScaleLarger();
		}
		
		if (Input.GetKeyDown (KeyCode.S))
		{
			StereoDisplay.Instance.AdjustScaleSmaller();
		}
		
		// X and B fire on release and only from the active controller, while the keyboard keys
		// fire on press.
		if (OVRInput.GetUp(OVRInput.RawButton.X, OVRInput.Controller.Active) || Input.GetKeyDown (KeyCode.D)) 
		{
			StereoDisplay.Instance.AdjustOffsetWider();
		}
		
		if (OVRInput.GetUp(OVRInput.RawButton.B, OVRInput.Controller.Active) || Input.GetKeyDown (KeyCode.A))
		{
			StereoDisplay.Instance.AdjustOffsetSmaller();
		}
		
		if (OVRInput.GetUp(OVRInput.RawButton.DpadDown, OVRInput.Controller.All) || Input.GetKeyDown (KeyCode.DownArrow))
		{
			// Down steps the texture by +1 and up by -1.
			StereoDisplay.Instance.AdjustTexture(1);
		}
		
		if (OVRInput.GetUp(OVRInput.RawButton.DpadUp, OVRInput.Controller.All) || Input.GetKeyDown (KeyCode.UpArrow))
		{
			StereoDisplay.Instance.AdjustTexture(-1);
		}
		
		// Left and right check only the Touchpad and Gamepad controllers, while up and down check
		// all controllers.
		if (OVRInput.GetUp(OVRInput.RawButton.DpadLeft, OVRInput.Controller.Touchpad) || OVRInput.GetUp(OVRInput.RawButton.DpadLeft, OVRInput.Controller.Gamepad) || Input.GetKeyDown (KeyCode.LeftArrow))
		{
			StereoDisplay.Instance.AdjustDistanceCloser();
		}
		
		if (OVRInput.GetUp(OVRInput.RawButton.DpadRight, OVRInput.Controller.Touchpad) || OVRInput.GetUp(OVRInput.RawButton.DpadRight, OVRInput.Controller.Gamepad) || Input.GetKeyDown (KeyCode.RightArrow))
		{
			StereoDisplay.Instance.AdjustDistanceFarther();
		}
	}

	public void SecretClick()
	{
	}
}
