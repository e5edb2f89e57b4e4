/*
 * Chooses between a head pointer and a hand pointer based on controller connection. When the
 * controller is connected, the hand pointer's object is active and becomes the input module's
 * pointer; otherwise the head pointer is. It follows state changes while enabled and applies the
 * current state once in Start.
 */
using UnityEngine;

namespace RalsaVik.UISystem
{
    public class PointerSetter : MonoBehaviour
    {
        [SerializeField] private GvrBasePointer headPointer;
        [SerializeField] private GvrBasePointer handPointer;


        private void OnEnable()
        {
            GvrControllerInput.OnStateChanged += OnControllerStateChanged;
        }

        private void OnDisable()
        {
            GvrControllerInput.OnStateChanged -= OnControllerStateChanged;
        }

        private void Start()
        {
            // Applies the current state at startup; the handler ignores the old-state argument.
            OnControllerStateChanged(GvrControllerInput.State, GvrConnectionState.Error);
        }

        private void OnControllerStateChanged(GvrConnectionState state, GvrConnectionState oldState)
        {
            // Exactly one pointer is active at a time; every state other than Connected, including
            // Error, falls back to the head pointer.
            headPointer.gameObject.SetActive(state != GvrConnectionState.Connected);
            handPointer.gameObject.SetActive(state == GvrConnectionState.Connected);
            if (state == GvrConnectionState.Connected)
            {
                GvrPointerInputModule.Pointer = handPointer;
            }
            else
            {
                GvrPointerInputModule.Pointer = headPointer;
            }
        }
    }
}
