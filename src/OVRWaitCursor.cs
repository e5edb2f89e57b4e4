/*
 * Spins this object by rotateSpeeds degrees per second.
 */
using UnityEngine;

public class OVRWaitCursor : MonoBehaviour {
  public Vector3 rotateSpeeds = new Vector3(0f, 0f, -60f);

  void Update() {
    transform.Rotate(rotateSpeeds * Time.smoothDeltaTime);
  }
}
