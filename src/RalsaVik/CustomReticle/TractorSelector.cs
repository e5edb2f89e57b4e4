using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace RalsaVik.CustomReticle
{
    /// <summary>
    /// Selector based on the pointer drag window detection
    /// It has a pseudo drag detection that implements an optional tractor beam made to look like a hold animation
    /// </summary>
    public class TractorSelector : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler,
        IPointerEnterHandler, IPointerExitHandler
    {
        //Time it needs for the tractor beam to convert to a drag
        private static float WAIT_TIME = 0.75f;
        private bool dragging;
        private bool pointerDown;
        [SerializeField] private UISystem.ParabolicLaserVisual laserVisual;
        public UnityEvent OnClick;
        public UnityEvent OnDragStarted;
        public UnityEvent OnDragEnded;

        public void OnPointerClick(PointerEventData eventData)
        {
            // OnClick is skipped only while dragging is still set; the click after a drag clears it.
            if (!dragging && OnClick != null)
            {
                OnClick.Invoke();
            }
            dragging = false;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            dragging = false;
            pointerDown = true;

            // Hold-to-drag only runs with a connected controller. Under head gaze dragging stays
            // false.
            if (GvrControllerInput.State == GvrConnectionState.Connected)
            {
                StartCoroutine(WaitDrag());
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // Stops WaitDrag so a released hold never turns into a drag.
            StopAllCoroutines();

            if (laserVisual != null)
            {
                laserVisual.tracktorTintFactor = 0.0f;
            }
            pointerDown = false;

            // dragging stays set for the click that follows the release.
            if (dragging)
            {
                if (OnDragEnded != null)
                {
                    OnDragEnded.Invoke();
                }
            }
            
        }
        /// <summary>
        /// Wait until enough time has passed to convert to a drag or click down
        /// </summary>
        /// <returns></returns>
        private System.Collections.IEnumerator WaitDrag()
        {
            float startTime = Time.time;

            // Tint reaches 0.5 at 0.375 s and 1 at 0.75 s, after which the hold becomes a drag.
            while (Time.time - startTime <= WAIT_TIME)
            {
                // Yielding first means the first tint update comes on the next frame.
                yield return null;

                if (laserVisual != null)
                {
                    laserVisual.tracktorTintFactor = Mathf.Clamp01((Time.time - startTime) / WAIT_TIME);
                }
                if (!pointerDown)
                {
                    break;
                }
            }

            //Convert to drag
            if (pointerDown)
            {
                dragging = true;
                if (OnDragStarted != null)
                {
                    OnDragStarted.Invoke();
                }
            }
            //Stop click
            else if (laserVisual != null)
            {
                laserVisual.tracktorTintFactor = 0.0f;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (laserVisual != null && laserVisual.tracktorTintFactor == 0.0f)
            {
                // 2 marks hover: above 1 the laser keeps its normal gradient. It is set only from
                // 0 so a running hold tint is not overwritten.
                laserVisual.tracktorTintFactor = 2.0f;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Leaving during a hold cancels it, with no drag and no tint left behind.
            if (!dragging && pointerDown)
            {
                StopAllCoroutines();
                if (laserVisual != null)
                {
                    laserVisual.tracktorTintFactor = 0.0f;
                }
                pointerDown = false;
                return;
            }

            // Clears only the hover marker, so a drag tint is left alone.
            if (laserVisual != null && laserVisual.tracktorTintFactor == 2.0f)
            {
                laserVisual.tracktorTintFactor = 0.0f;
            }
        }
    }
}
