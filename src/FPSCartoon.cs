/*
 * Counts frames until one second has passed, then shows that count as the FPS.
 */
using UnityEngine;

public class FPSCartoon : MonoBehaviour
{
	private float timeleft;  // Left time for current interval
	private float fps;
	private int frames;
	private readonly GUIStyle guiStyleHeader = new GUIStyle();
	private void Awake()
	{
		guiStyleHeader.fontSize = 14;
		guiStyleHeader.normal.textColor = new Color(1f, 1f, 1f);
	}

	private void OnGUI()
	{
		GUI.Label(new Rect(0, 0, 30, 30), "FPS: " + (int)fps, guiStyleHeader);
	}

    void Update () {
        timeleft -= Time.deltaTime;
		frames += 1;
        // timeleft starts at zero, so the first frame already shows 1.
        if( timeleft <= 0.0 ) {
        	fps = frames;
        	timeleft = 1f;
        	frames = 0;
		}
    }
}
