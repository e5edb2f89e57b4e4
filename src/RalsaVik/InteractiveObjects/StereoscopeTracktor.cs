/*
 * Lets the user change the stereoscope's image distance by grabbing its handle with the controller
 * and tilting. StartTracking points the laser at the handle, turns off the event system's input
 * module and records the starting angle and distance. While the laser tracks the handle, each
 * LateUpdate turns the change in angle into a new distance. StopTracking releases the laser and
 * turns input back on.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using RalsaVik.UISystem;
using RalsaVik.Utils;

namespace RalsaVik.InteractiveObjects
{
    public class StereoscopeTracktor : MonoBehaviour
    {
        [SerializeField]
        StereoDisplay stereoscope;

        [SerializeField]
        Transform controller;

        [SerializeField]
        Transform handle;

        [SerializeField]
        float angleSensitivity;

        [SerializeField]
        private ParabolicLaserVisual laser;

        private float initialAngle;
        private float initialStereoscopeDistance;

        public void StartTracking()
        {
            laser.TrackedObject = new ParabolicLaserVisual.TrackableObject(handle, false);
            // Turns the UI input module off so that pointer events don't reach other objects while
            // the handle is held. StopTracking turns it back on.
            EventSystem.current.currentInputModule.enabled = false;
            stereoscope.OnClick(false);
            initialAngle = AngleToHandle();
            // Baselines taken together: later distances are this distance plus the angle change
            // scaled by angleSensitivity.
            initialStereoscopeDistance = stereoscope.currentImageDistance;
        }

        public void StopTracking()
        {
            laser.TrackedObject = null;
            EventSystem.current.currentInputModule.enabled = true;
        }

        private float AngleToHandle()
        {
            var directionOfTravel = (handle.position - controller.position).normalized;
            // Signed angle from the controller's forward direction to the handle, measured about
            // the world x axis.
            float angle = MathUtils.SignedAngle(controller.forward, directionOfTravel, Vector3.right);
            return angle;
        }

        void LateUpdate()
        {
            // Runs only while the laser's tracked target is this handle, so distance updates stop
            // as soon as tracking ends or the laser follows something else.
            if (laser.TrackedObject != null && laser.TrackedObject.target == handle)
            {
                // For example, with a sensitivity of 0.01, tilting 20 degrees past the starting
                // angle adds 0.2 to the starting distance.
                float distance = initialStereoscopeDistance + (AngleToHandle() - initialAngle) * angleSensitivity;
                stereoscope.AdjustDistance(distance);
            }
        }

    }
}
