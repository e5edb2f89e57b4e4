/*
 * Singleton stereoscope that shows a collection's cards as stereo pairs and moves between a far
 * resting anchor and a near viewing anchor. SetCollection and AdjustTexture choose the card index,
 * skip cards that are not available, save the index per collection code in PlayerPrefs and preload
 * the nearby cards. canAdvance blocks further steps until that preload finishes. BringIntoView
 * tweens position, rotation, scale, the left/right eye offset and the screen fade, and switches
 * the presenters to full resolution only after arrival. The calibration buttons act only while the
 * display is in view. Update turns the display in presentation mode and sends it back once the
 * viewer looks away.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using DG.Tweening;
using RalsaVik;
using RalsaVik.Navigation;
using RalsaVik.DataRetrieving;
using RalsaVik.Utils;
using RalsaVik.ObjectDisplay;
using RalsaVik.UISystem;
using RalsaVik.Viewer;

public class StereoDisplay : InteractableObject, IBackable
{
  /// <summary>
  /// Passed to LoadImageRange with the current index, as the range of neighbouring cards loaded
  /// around it.
  /// </summary>
  public static readonly int PRELOAD_RANGE = 1;

  public delegate void StereoDisplayCardDelegate(Card card);
  public StereoDisplayCardDelegate OnCardPresented;

  // called when the display's position is changed
  public delegate void OnAdjustViewerDistanceDelegate(bool withDropSound);

  PreviewExcluder previewExcluder;

  public float animationTime = 1f;
  public float rotationSpeed = 1f;
  public float darknessFactor = 0.7f;
  Collider col;

  // STEREOGRAM
  public StereoImagePresenter[] presenters;

  public delegate void StereoDisplayBoolDelegate(bool brought);
  public StereoDisplayBoolDelegate OnBringToView;

  public OnAdjustViewerDistanceDelegate OnAdjustViewerDistance;
  public delegate void StereoDisplayCollectionDelegate(StereoDisplay display, CardsCollection collection);
  public StereoDisplayCollectionDelegate OnCollectionFinished;

  [Header("Dependencies")]
  [SerializeField]
  Chair chair;

  CardsCollection activeCollection;
  /// <summary>
  /// Static, so the index is shared by every StereoDisplay and kept when the collection changes
  /// until SetCollection replaces it.
  /// </summary>
  static int currentIndex;

  EventTrigger.Entry currentClickEntry;

  [Header("Calibration")]
  protected static Camera m_camera;
  public const float minNearDist = 0.43f; // configuration values for the VRStereoReady calibration; this keeps imagery within the wedge comfort zone
  public const float maxNearDist = 0.88f;
  /// <summary>
  /// StartVRMode applies these once the main camera is found; 0.57 lies inside the 0.43 to 0.88
  /// distance clamp.
  /// </summary>
  const float GEAR_DEFAULT_DISTANCE = 0.57f;
  const float GEAR_DEFAULT_OFFSET = 0.001f;
  const float GEAR_DEFAULT_SCALE = 4.4f;

  // unformatted calibration variables; not proper C# getter/setter props because we don't want an event attached
  public float currentImageOffset;
  /// <summary>
  /// One offset button press moves the eye offset by this much, e.g. 0.001 to 0.002, clamped to 0
  /// to 1.
  /// </summary>
  const float offsetDelta = 0.001f;
  public float currentImageDistance;
  public float currentImageScale;

  [Header("Positioning")]
  public Transform farAnchor;
  public Transform nearAnchor; // viewing position
  public Transform verticalPositionWrapper;
  public Transform standingCameraAnchor;
  public Transform seatedCameraAnchor;
  public ScreenFade fader;
  public Transform target;

  [Header("Displays")]
  public GameObject leftDisplay;
  public GameObject rightDisplay;
  public GameObject centreDisplay;

  [Header("Sounds")]
  public AudioSource pressSound;

  public GameObject tapMessage;

  ReticleIcon reticle;
  bool presentationMode = false;
  bool broughtToView = false;
  /// <summary>
  /// Becomes true once the gaze hits this collider while the display is in view;
  /// BringIntoView(false) resets it.
  /// </summary>
  bool wasLookedAt;

  public Card ActiveCard
  {
    get; private set;
  }

  public static StereoDisplay Instance
  {
    get; private set;
  }

  protected override void Awake()
  {
    // The first instance becomes Instance; a later one destroys its own GameObject.
    if(Instance == null)
    {
      Instance = this;
    }
    else if(Instance != this)
    {
      Destroy(this.gameObject);
    }

    col = GetComponent<Collider>();
    reticle = GetComponent<ReticleIcon>();
    previewExcluder = gameObject.GetOrAddComponent<PreviewExcluder>();
    SetReferences();
    base.Awake();
  }

  private void Start()
  {
    StartVRMode();
    // The chair state is applied without animation, so the display starts in place.
    OnCameraHeightUpdated(chair.turnedOn, false);
  }

  private void OnEnable()
  {
    chair.OnToggled += OnCameraHeightUpdated;
  }

  private void OnDisable()
  {
    chair.OnToggled -= OnCameraHeightUpdated;
  }
  #region image update
  // None starts at the first card; All resumes the collection's saved card.
  [System.Flags]
  public enum DisplayFlags { None = 0, All = -1 }

  /// <summary>
  /// None casts to 0, which shows the first card; All casts to -1, which makes the int overload
  /// read the saved index.
  /// </summary>
  public void SetCollection(CardsCollection collection, DisplayFlags flags)
  {
    SetCollection(collection, (int) flags);
  }

  // pass in exhibit to set or null to clear the stereoscope
  public void SetCollection(CardsCollection collection, int indexOverride = -1)
  {
    if(collection == null)
    {
      activeCollection = null;
      return;
    }

    if(indexOverride == -1)
    {
      // PlayerPrefs.GetInt returns 0 for a missing key, so a collection never viewed starts at its
      // first card.
      indexOverride = PlayerPrefs.GetInt("lastIndex" + collection.Code);
    }
    currentIndex = indexOverride;
    activeCollection = collection;

    // force lets this run even while an earlier preload still holds canAdvance false.
    AdjustTexture(0, true); // 0 = load last used image
  }

  // changes the displayed stereo texture
  // positive offset for next, negative for previous, 0 or default is to load last playerprefs (or 0)

  //AdjustTexture button calls this.
  public void AdjustTexture(int offset)
  {
    AdjustTexture(offset, false);
  }

  public bool canAdvance = true;
  public void AdjustTexture(int offset, bool force)
  {
    if(!canAdvance && !force)
    {
      return;
    }

    // Set back on the empty and no-cycling exits, and when the preload callback runs.
    canAdvance = false;

    if(Instance == null)
    {
      HUD.Log("StereoDisplay:AdjustTexture trying to change textures without a StereoDisplay singleton!", consoleOnly: true);
      return;
    }
    if(activeCollection == null || activeCollection.Cards.Count == 0)
    {
      if(OnCardPresented != null)
      {
        OnCardPresented(null);
      }

      canAdvance = true;

      return;
    }

    string message = "StereoDisplay:AdjustTexture Index was #" + currentIndex + ". ";

    // Example with 5 cards: index 4 plus offset 1 gives 5, so a collection that cannot cycle stops
    // and raises OnCollectionFinished; a step below 0 stops without the event.
    if(!activeCollection.CanCycle && ( currentIndex + offset < 0 || currentIndex + offset >= activeCollection.Cards.Count ))
    {
      HUD.Log("StereoDisplay:AdjustTexture this collection does not allow cycling", consoleOnly: true);
      if(OnCollectionFinished != null && currentIndex + offset >= activeCollection.Cards.Count)
      {
        OnCollectionFinished(this, activeCollection);
      }
      canAdvance = true;
      return;
    }

    if(offset != 0)
    {
      if(pressSound)
      {
        pressSound.Play();
      }
    }

    // A reload becomes a +1 step from the index before, so the loop tries the saved card first.
    if(offset == 0) // 0 = load last used image
    {
      offset = 1;
      currentIndex -= 1;
    }

    // The start index is wrapped too, so a reload at index 0 starts from the last card.
    int startIndex = (int) Mathf.Repeat(currentIndex, activeCollection.Cards.Count);
    // Steps in the offset direction and skips unavailable cards. With 4 cards, start 1 and offset
    // 1 it tries 2, 3, 0, then stops back at 1, even if that card is unavailable too.
    do
    {
      currentIndex = (int) Mathf.Repeat(currentIndex + offset, activeCollection.Cards.Count);
    }
    while(!activeCollection.Cards[currentIndex].IsAvailable() && currentIndex != startIndex);

    // Saves the index of the card now shown, so resuming shows the card viewed last.
    PlayerPrefs.SetInt("lastIndex" + activeCollection.Code, currentIndex);
    PlayerPrefs.Save();

    message += "setting to image #" + currentIndex;
    HUD.Log(message);

    ActiveCard = activeCollection.Cards[currentIndex];
    // Advancing stays blocked until this preload finishes.
    activeCollection.LoadImageRange(currentIndex, PRELOAD_RANGE, () => { canAdvance = true; });

    if(OnCardPresented != null)
    {
      OnCardPresented(ActiveCard);
    }

    // One analytics event per shown card, with its manufacturer id, manufacturer and title.
    var eventName = "ShowImage";
    var attributes = new Dictionary<string, object>{
      { "mfrId", ActiveCard.mfrId },
      { "mfr", ActiveCard.mfr },
      { "title", ActiveCard.title },
    };
    Analytics.CustomEvent(eventName, attributes);
  }
  #endregion

  #region anchor and calibration logic
  /// <summary>
  /// Unlike the Closer and Farther buttons, this works even when the display is not in view; the
  /// distance is still clamped to 0.43 to 0.88.
  /// </summary>
  public void AdjustDistance(float distance)
  {
    SetNearAnchorPos(distance);
    transform.DOMove(nearAnchor.position, 0.2f);
    if(OnAdjustViewerDistance != null)
    {
      OnAdjustViewerDistance(false);
    }
  }

  public void AdjustDistanceCloser()
  {
    if(broughtToView)
    {
      // A 5% step: 0.57 becomes 0.5415; repeated presses stop at the 0.43 floor.
      SetNearAnchorPos(currentImageDistance * 0.95f);
      transform.DOMove(nearAnchor.position, 0.2f);
      if(OnAdjustViewerDistance != null)
      {
        OnAdjustViewerDistance(false);
      }
    }
  }

  public void AdjustDistanceFarther()
  {
    if(broughtToView)
    {
      SetNearAnchorPos(currentImageDistance * 1.05f);
      transform.DOMove(nearAnchor.position, 0.2f);
      if(OnAdjustViewerDistance != null)
      {
        OnAdjustViewerDistance(false);
      }
    }
  }

  public void AdjustScaleLarger()
  {
    if(broughtToView)
    {
      // Scale grows by 5% per press (4.4 to 4.62) with no clamp, and the values are written to
      // Notepad.
      currentImageScale *= 1.05f;
      SetScale(currentImageScale, 0.2f);
      Notepad.Write("Offset:" + currentImageOffset + " Distance:" + currentImageDistance + " Scale:" + currentImageScale);
    }
  }

  public void AdjustScaleSmaller()
  {
    if(broughtToView)
    {
      currentImageScale *= 0.95f;
      SetScale(currentImageScale, 0.2f);
      Notepad.Write("Offset:" + currentImageOffset + " Distance:" + currentImageDistance + " Scale:" + currentImageScale);
    }
  }

  public void AdjustOffsetSmaller()
  {
    if(broughtToView)
    {
      currentImageOffset = Mathf.Clamp(currentImageOffset - offsetDelta, 0f, 1f);
      // An offset of 0 ends with only the centre display drawn, because SetLROffset turns off the
      // eye displays on completion.
      SetLROffset(currentImageOffset, 0.2f);
      if(currentImageOffset >= 0f)
      {
        Notepad.Write("Offset:" + currentImageOffset + " Distance:" + currentImageDistance);
      }
    }
  }

  public void AdjustOffsetWider()
  {
    if(broughtToView)
    {
      currentImageOffset = Mathf.Clamp(currentImageOffset + offsetDelta, 0f, 1f);
      SetLROffset(currentImageOffset, 0.2f);
      if(currentImageOffset >= 0f)
      {
        Notepad.Write("Offset:" + currentImageOffset + " Distance:" + currentImageDistance);
      }
    }
  }

  void SetNearAnchorPos(float distance)
  {
    // Every distance change goes through this clamp, and currentImageDistance keeps the clamped
    // value.
    distance = Mathf.Clamp(distance, minNearDist, maxNearDist);
    nearAnchor.localPosition = new Vector3(0, 0, distance);
    currentImageDistance = distance;
  }
  #endregion

  #region bring into view logic
  // use this if you want the stereoscope to do its scripted presentation mode aside from hitting advance
  public void ActivatePresentation(bool activate)
  {
    // Activating first sends the display back while presentationMode is still false, so the
    // send-back guard does not block it.
    if(activate)
    {
      BringIntoView(false);
    }
    else
    {
      // Clearing the mode first lets BringIntoView reapply the current state without being
      // blocked.
      presentationMode = false;
      BringIntoView(broughtToView);
    }
    presentationMode = activate;
  }

  void Update()
  {
    // In presentation mode the display orbits the centre display, at rotationSpeed degrees per
    // second, until it is brought into view.
    if(presentationMode && !broughtToView)
    {
      transform.RotateAround(centreDisplay.transform.position, Vector3.up, Time.deltaTime * rotationSpeed);
    }
    else if(!presentationMode && broughtToView)
    {
      // Once the viewer has looked at the display in view, looking away sends it back.
      if(!wasLookedAt)
      {
        wasLookedAt = IsLooking();
      }
      else if(wasLookedAt && !IsLooking())
      {
        BringIntoView(false);
      }
    }
  }

  bool IsLooking()
  {
    RaycastHit hit;
    // Casts 100 units from the main camera against the Interactable layer only; true only when the
    // first hit is this object's own collider.
    if(Physics.Raycast(m_camera.transform.position, m_camera.transform.forward, out hit, 100, 1 << LayerMask.NameToLayer("Interactable")))
    {
      if(hit.collider == col)
      {
        return true;
      }
    }

    return false;
  }

  public void BringIntoView(bool bring)
  {
    // In presentation mode only a bring request gets through; ActivatePresentation clears the mode
    // before it sends the display back.
    if(presentationMode && !bring)
    {
      return;
    }

    BringIntoView(bring, animationTime);
  }

  public void BringIntoView(bool bring, float time)
  {
    // wasLookedAt is reset so the next bring waits for a fresh look before a look-away can send it
    // back.
    if(!bring)
    {
      wasLookedAt = false;
    }

    broughtToView = bring;
    HUD.Log("StereoDisplay:BringIntoView", broughtToView);

    reticle.ToggleIcon(!bring);

    // An earlier move still running is stopped, so its completion cannot turn full resolution on.
    transform.DOKill();

    // set display offset & dimming
    SetLROffset((bring ? currentImageOffset : 0f), time);
    SetScale((bring ? currentImageScale : 1f), time);

    // Overwrites the public target field, which then names the anchor being moved to.
    target = bring ? nearAnchor : farAnchor;

    // Full resolution turns off at once when leaving, but turns on only when the arrival rotation
    // completes.
    if(!bring)
    {
      foreach(StereoImagePresenter presenter in presenters)
      {
        presenter.UseFullRes = false;
      }
    }

    if(OnBringToView != null)
    {
      OnBringToView(bring);
    }
    // The screen dims to darknessFactor (0.7 by default) when brought in and clears to 0 when sent
    // back.
    fader.StartFade(bring ? darknessFactor : 0f, time);

    transform.DOMove(target.position, time);
    transform.DORotateQuaternion(target.rotation, time).OnComplete(() =>
    {
      if(bring)
      {
        foreach(StereoImagePresenter presenter in presenters)
        {
          presenter.UseFullRes = true;
        }
      }
    });
  }
  #endregion

  #region virtual staging functions
  /// <summary>
  /// Static and shared: IsLooking uses the camera stored here, and StartVRMode applies the
  /// calibration defaults only when this returns true.
  /// </summary>
  protected static bool SetReferences()
  {
    // find the main m_camera
    m_camera = Camera.main;

    if(m_camera == null)
    {
      HUD.Log("StereoDisplay:SetReferences can't find the main m_camera!", consoleOnly: true);
      return false;
    }

    return true;
  }

  // prepares the virtual environment for viewing mode
  // call this after preparing images
  public void StartVRMode()
  {
    HUD.Log("StereoDisplay:StartVRMode starting", consoleOnly: true);
    previewExcluder.SetPreview(false);
    if(SetReferences())
    {
      HUD.Log("StereoDisplay:StartVRMode - SetReferences was successful", consoleOnly: true);
      SetNearAnchorPos(GEAR_DEFAULT_DISTANCE);
      currentImageOffset = GEAR_DEFAULT_OFFSET;
      currentImageScale = GEAR_DEFAULT_SCALE;
    }
    else
    {
      HUD.LogError("StereoDisplay:StartVRMode failed to set references", consoleOnly: true);
    }
  }
  #endregion

  private void OnCameraHeightUpdated(bool seated)
  {
    OnCameraHeightUpdated(seated, true);
  }

  private void OnCameraHeightUpdated(bool seated, bool animated)
  {
    // Seated lowers the wrapper by the height gap between the anchors, e.g. standing 1.6 and
    // seated 1.1 gives 0.5 down. The current bring state is then reapplied so the display moves to
    // its anchor's new position.
    verticalPositionWrapper.localPosition = seated ? Vector3.down * (standingCameraAnchor.transform.position.y - seatedCameraAnchor.transform.position.y) : Vector3.zero;
    BringIntoView(broughtToView, animated ? animationTime : 0f);
  }

  #region Images Management
  void SetScale(float newScale, float animationDuration)
  {
    transform.DOScale(Vector3.one * newScale, animationDuration);
  }

  private Sequence imageOffsetSequence;
  /// <summary>
  /// Moves the left display to +offset and the right one to -offset at the same time. A positive
  /// offset turns the eye displays on at the start. A zero offset turns them off only when the
  /// tween completes, so the eyes close smoothly.
  /// </summary>
  void SetLROffset(float offset, float animationDuration)
  {
    if(offset > 0f)
    {
      EnableStereoDisplayRendering(true);
    }
    // Killing the earlier sequence also drops its completion, so an old zero-offset tween cannot
    // switch rendering off after a newer bring.
    if(imageOffsetSequence != null)
    {
      imageOffsetSequence.Kill();
      imageOffsetSequence = null;
    }
    imageOffsetSequence = DOTween.Sequence()
      .Append(leftDisplay.transform.DOLocalMoveX(offset, animationDuration))
      .Insert(0f, rightDisplay.transform.DOLocalMoveX(-offset, animationDuration))
      .OnComplete(() =>
      {
        if(offset == 0f)
        {
          EnableStereoDisplayRendering(false);
        }
      });
  }

  /// <summary>
  /// Eye displays and the centre display are shown one way or the other, never both.
  /// </summary>
  void EnableStereoDisplayRendering(bool enable)
  {
    EnableDisplayRendering(leftDisplay, enable);
    EnableDisplayRendering(rightDisplay, enable);
    EnableDisplayRendering(centreDisplay, !enable);
  }

  void EnableDisplayRendering(GameObject display, bool enable)
  {
    foreach(Renderer renderer in display.GetComponentsInChildren<Renderer>())
    {
      renderer.enabled = enable;
    }
  }
  #endregion
  public void OnClick(bool changeImage = true)
  {
    // Clicks used for calibration and taps while a card is loading are ignored, and they do not
    // hide the tap message either.
    if (Calibrater.TrapClickCheck() || !canAdvance)
    {
      return;
    }

    tapMessage.SetActive(false);
    // A click on the display in view advances one card; any other click, including one with
    // changeImage false, brings the display into view.
    if(broughtToView && changeImage)
    {
      AdjustTexture(1);
    }
    else
    {
      BringIntoView(true);
    }
  }

  /// <summary>
  /// Returns true when it handled Back by sending the display away.
  /// </summary>
  public bool ConsumeBack()
  {
    if(broughtToView)
    {
      BringIntoView(false);
      return true;
    }
    return false;
  }
}
