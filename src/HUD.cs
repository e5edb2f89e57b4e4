/*
 * Keeps one on-screen Text line for status messages. Every message also goes to the Unity console,
 * and the latest message replaces whatever the Text showed before.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof(Text))]
public class HUD : MonoBehaviour {
    public static HUD instance = null;

    void Awake () {
        // The first HUD to wake becomes the instance, and any later HUD destroys its own
        // GameObject.
        if(instance == null)
            instance = this;
        else if (instance!=this)
            Destroy(gameObject);
    }

    public static void Log (string line, bool consoleOnly=false) {
        Debug.Log(line);
        // Before any HUD exists, messages reach only the console.
        if (!consoleOnly && instance != null)
            instance.GetComponent<Text>().text = line;
    }

    public static void LogError (string line, bool consoleOnly=false) {
        Debug.LogError(line);
        if (!consoleOnly && instance != null)
            instance.GetComponent<Text>().text = line;
    }
}
