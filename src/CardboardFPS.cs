/*
 * Shows a smoothed frame rate in a UI Text, blending each frame's 1/deltaTime in with weight
 * deltaTime/(0.5 + deltaTime), about 3% at 60 fps.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class CardboardFPS : MonoBehaviour {
  private Text textField;
  private float fps = 60f;

  private void Awake() {
    textField = GetComponent<Text>();
  }

  private void LateUpdate() {
    float blend = Time.deltaTime / (.5f + Time.deltaTime);
    float currentFps = 1 / Time.deltaTime;
    fps = Mathf.Lerp(fps, currentFps, blend);
    textField.text = Mathf.RoundToInt(fps) + "fps";
  }
}
