/*
 * Chooses which pointer-click and pointer-down events fire, depending on the Daydream controller's
 * connection state. Whenever the state changes, the first scheme with a matching type becomes
 * current. Pointer events then invoke that scheme's UnityEvents, and they are ignored if no scheme
 * matches.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace RalsaVik.InteractiveObjects
{
    [System.Serializable]
    public class InteractionScheme
    {
        public GvrConnectionState type;
        public UnityEvent OnClick;
        public UnityEvent OnDown;
    }

    public class ControlSchemeSwapper : MonoBehaviour, IPointerClickHandler, IPointerDownHandler
    {
        public List<InteractionScheme> schemes;

        private InteractionScheme currentTrigger;

        void OnEnable()
        {
            GvrControllerInput.OnStateChanged += OnControllerStateChanged;
        }

        void OnDisable()
        {
            GvrControllerInput.OnStateChanged -= OnControllerStateChanged;
        }

        void Start()
        {
            // Applies the scheme for the current state at startup, since the change event may not
            // fire. The old state passed in is not used by the handler.
            OnControllerStateChanged(GvrControllerInput.State, GvrConnectionState.Error);
        }

        void OnControllerStateChanged(GvrConnectionState state, GvrConnectionState oldState)
        {
            // With duplicate types the first entry wins; with no match this is null.
            currentTrigger = schemes.Find(s => s.type == state);
        }
        
        public void OnPointerClick(PointerEventData eventData)
        {
            if (currentTrigger != null)
            {
                currentTrigger.OnClick.Invoke();
            }
        }
        
        public void OnPointerDown(PointerEventData eventData)
        {
            if (currentTrigger != null)
            {
                currentTrigger.OnDown.Invoke();
            }
        }
    }
}
