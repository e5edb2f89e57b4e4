/*
 * Picks the start prompt by input method: the controller message while a GVR controller is
 * connected, otherwise the gaze message. It updates on controller state changes while enabled.
 */
using UnityEngine;
using TMPro;

namespace RalsaVik.UI
{
  [RequireComponent(typeof(TextMeshPro))]
  public class TapMessage : MonoBehaviour
  {
    TextMeshPro label;
    /// <summary>
    /// These are serialized defaults, so values set in the inspector replace them.
    /// </summary>
    [SerializeField]
    string controllerMessage = "Using your controller, click on the stereoscope to begin!";
    [SerializeField]
    string gazeMessage = "Tap on the stereoscope to begin!";

    private void Awake()
    {
      label = GetComponent<TextMeshPro>();
    }

    private void Start()
    {
      // The handler reads only the new state, so the second argument has no effect; this shows the
      // right text before any change event arrives.
      OnControllerStateChanged(GvrControllerInput.State, GvrConnectionState.Error);
    }

    private void OnEnable()
    {
      GvrControllerInput.OnStateChanged += OnControllerStateChanged;
    }

    private void OnDisable()
    {
      GvrControllerInput.OnStateChanged -= OnControllerStateChanged;
    }

    private void OnControllerStateChanged(GvrConnectionState state, GvrConnectionState oldState)
    {
      label.text = state == GvrConnectionState.Connected ? controllerMessage : gazeMessage;
    }
  }
}
