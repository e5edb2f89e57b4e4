/*
 * Shows a debug readout on the attached TextMeshPro: each frame it writes StereoDisplay's current
 * image distance, and Write lets other code replace the text.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshPro))]
public class GearDebug : MonoBehaviour {
    public static TextMeshPro tm;
    void Start() {
        tm = gameObject.GetComponent<TextMeshPro>();
        if (tm == null) {
            Debug.LogError("GearDebug: failed to find the text mesh!");
            AppManager.Quit();
        } else {
            tm.text = "it worked!";
        }
    }
    /// <summary>
    /// Static, so Start must have assigned tm before any call.
    /// </summary>
    public static void Write(string msg) {
        tm.text = msg;
    }
    void Update () {
        Write(StereoDisplay.Instance.currentImageDistance.ToString());
    }
}
