/*
 * Moves the player between seated and standing poses as a switch whose on state means seated. That
 * state is saved as the posture preference and restored in Awake. UpdateState starts a timed lerp
 * of the chair toward the seated or standing marker, and Update drives that lerp each frame.
 * Standing moves the camera rig at once, while sitting moves it only when the chair reaches the
 * seated marker; Sit and Stand each send an analytics event.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class Chair : InteractableSwitch {

  public static Chair instance;

  public GameObject seatedCamera;
  public GameObject standingCamera;
  public GameObject seatedChair;
  public GameObject standingChair;

  protected GameObject m_cameraHead;
  protected Camera m_camera;
  protected Vector3 chairStartPos, chairFinalPos;
  protected Quaternion chairStartRot, chairFinalRot;
  public bool actuallySeated;

  protected float currentLerpTime;
  public float lerpTime = 1f;

  /// <summary>
  /// Maps onto the switch's turnedOn flag.
  /// </summary>
  public bool supposedToBeSeated
  {
    get
    {
            return turnedOn;
      }
    set { turnedOn = value; }
  }

  protected override void Awake() {
        HUD.Log("Chair:Awake");
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(this.gameObject);
        }
        // A missing camera rig or main camera quits the app, since Sit, Stand and Update depend on
        // them.
        m_cameraHead = GameObject.Find("OVRCameraRig");
    if (m_cameraHead == null) {
            HUD.LogError("Chair:can't find the m_cameraHead!");
            AppManager.Quit();
      return;
    }
    m_camera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
    if (m_camera == null) {
            HUD.LogError("Chair:can't find the main m_camera!");
            AppManager.Quit();
      return;
    }
    
    // The restored posture defaults to standing; the chair is placed at the opposite marker, and
    // the camera moves straight to the stored pose.
    if (PlayerPrefs.GetString("posture", "stand") == "sit") {
      supposedToBeSeated = true;
      // when starting up, put  the chair to a place where the camera is standing so that he camera can lerp it to its final position later
      transform.position = standingChair.transform.position;
      transform.rotation = standingChair.transform.rotation;
      Sit();
      chairFinalPos = seatedChair.transform.position;
      chairFinalRot = seatedChair.transform.rotation;
      chairStartPos = transform.position;
      chairStartRot = transform.rotation;
    }
    else {
      supposedToBeSeated = false;
      transform.position = seatedChair.transform.position;
      transform.rotation = seatedChair.transform.rotation;
      Stand();
      chairFinalPos = standingChair.transform.position;
      chairFinalRot = standingChair.transform.rotation;
      chairStartPos = transform.position;
      chairStartRot = transform.rotation;
    }
    // Setting the lerp clock to its end makes the first Update put the chair directly at the final
    // pose.
    currentLerpTime = lerpTime;
  }

  public override void UpdateState()
  {
    if (supposedToBeSeated) {
            HUD.Log("Chair:UpdateState:Sitting!");
            chairFinalPos = seatedChair.transform.position;
      chairFinalRot = seatedChair.transform.rotation;
      chairStartPos = transform.position;
      chairStartRot = transform.rotation;
      PlayerPrefs.SetString("posture", "sit");
    }
    else {
            HUD.Log("Chair:UpdateState:Standing!");
            chairFinalPos = standingChair.transform.position;
      chairFinalRot = standingChair.transform.rotation;
      chairStartPos = transform.position;
      chairStartRot = transform.rotation;
      PlayerPrefs.SetString("posture", "stand");
      Stand();
    }
            PlayerPrefs.Save();
            // The lerp restarts from the chair's current pose, so a toggle mid-move continues from
            // where the chair is.
            currentLerpTime = 0f;
            base.UpdateState();
  }
  
  void Sit() {
        m_cameraHead.transform.position = seatedCamera.transform.position;
        actuallySeated = true;

        Analytics.CustomEvent("Chair", new Dictionary<string, object> { { "State", "Sit Down" } });
  }

  void Stand() {
        m_cameraHead.transform.position = standingCamera.transform.position;
        actuallySeated = false;

        Analytics.CustomEvent("Chair", new Dictionary<string, object> { { "State", "Stand" } });
  }
  
  void Update() {
    // While seated, the chair's final yaw follows the camera's yaw, so the chair keeps turning
    // with the head after the lerp ends; Sit runs once the chair reaches the seated marker.
    if (supposedToBeSeated) {
      chairFinalRot.eulerAngles = new Vector3(0, m_camera.transform.eulerAngles.y, 0);
      if (actuallySeated == false && transform.position == seatedChair.transform.position) {
        Sit();
      }
    }
    currentLerpTime += Time.deltaTime;
    if (currentLerpTime > lerpTime) {
      currentLerpTime = lerpTime;
    }
    // t stays within 0 to 1 through the clamp above; with lerpTime 1, 0.25 s after UpdateState the
    // chair is a quarter of the way.
    float t = currentLerpTime / lerpTime;
    transform.position = Vector3.Lerp(chairStartPos, chairFinalPos, t);
    transform.rotation = Quaternion.Lerp(chairStartRot, chairFinalRot, t);
  }
}
