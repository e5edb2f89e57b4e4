/*
 * Makes a card follow a VR controller while the laser tracks it. Each late update, the card glides
 * toward a point in front of the controller and turns to face away from the camera.
 * FollowController starts tracking and stops the UI input module, StopFollowingController reverses
 * both steps, and LateUpdate acts only while the laser's tracked target is this card.
 */
using DG.Tweening;
using UnityEngine;

namespace RalsaVik.InteractiveObjects
{
    using Utils;
    using UISystem;
    using UnityEngine.EventSystems;

    [RequireComponent(typeof(CardZoom))]
    public class CardFollow : MonoBehaviour
    {
        [SerializeField]
        private Transform controller;

        [SerializeField]
        private ParabolicLaserVisual laser;

        private CardZoom zoomer;

        private Camera m_camera;

        private const int TRACKTOR_POINTS = 20;

        [Header("Desk Pickup Targets")]
        public float moveSpeed = 5f;
            
        public float rotationFactor = 1f;

        public float distanceFactor = 1f;

        protected void Awake()
        {
            m_camera = Camera.main;
            zoomer = GetComponent<CardZoom>();
        }

        public void FollowController()
        {
            laser.TrackedObject = new ParabolicLaserVisual.TrackableObject(transform, true);
            // Kills any running DOTween tweens on the card, so they don't fight the per-frame
            // follow.
            transform.DOKill();
            zoomer.Tracked();
            EventSystem.current.currentInputModule.enabled = false;
        }

        public void StopFollowingController()
        {
            laser.TrackedObject = null;
            EventSystem.current.currentInputModule.enabled = true;
        }

        private void LateUpdate()
        {
            if (laser.TrackedObject!= null && laser.TrackedObject.target == transform)
            {
                // Takes a point distanceFactor ahead of the controller and projects it onto the
                // horizontal plane through the origin, which sets its y to zero.
                Vector3 targetPosition = Vector3.ProjectOnPlane(controller.position + controller.forward * distanceFactor, Vector3.up);
                // Sets the height a quarter of the way from the camera toward the desk anchor. For
                // example, camera 1.6 and desk 0.8 give 1.4.
                targetPosition.y = Mathf.Lerp(m_camera.transform.position.y, zoomer.deskAnchor.position.y, 0.25f);

                Vector3 cameraDirection = Vector3.ProjectOnPlane(targetPosition - m_camera.transform.parent.position, Vector3.up).normalized;
                Vector3 cameraRight = Vector3.Cross(Vector3.up, cameraDirection).normalized;

                float desiredRotationAdjustment = MathUtils.SignedAngle(Vector3.ProjectOnPlane(controller.right, Vector3.up), cameraRight, Vector3.up);
                // Uses a fraction of deltaTime times moveSpeed as the smoothing step. At 60 fps
                // with moveSpeed 5, that is about 0.083 per frame, and Lerp clamps the step to 1,
                // which snaps the card to the target.
                transform.position = Vector3.Lerp(transform.position, targetPosition, Time.deltaTime * moveSpeed);
                transform.rotation = Quaternion.Lerp(transform.rotation, ForwardRotation(desiredRotationAdjustment * rotationFactor), Time.deltaTime * moveSpeed);
                
            }
        }

        private Quaternion ForwardRotation(float angleOffset)
        {
            Vector3 directionFromCamera = (transform.position - m_camera.transform.parent.position).normalized;
            // Faces along the camera-to-card direction, then turns by the negative of the offset
            // around the card's local up axis.
            return Quaternion.LookRotation(directionFromCamera, Vector3.up) * Quaternion.Euler(0, -angleOffset, 0);
        }
    }
}
