/*
 * Drives a desk telephone whose earpiece plays the narration of the card currently presented. Each
 * card presented by StereoDisplay becomes the active narration, and it plays only while the
 * earpiece is picked up. Picking up, by toggle or by grabbing with the controller, moves the
 * earpiece to the user and plays the active audio. Dropping it off tweens it back to its starting
 * pose and stops the audio. A coroutine started with each clip fires OnAudioFinished after the
 * clip's length, and it is stopped whenever the audio stops.
 */
using DG.Tweening;
using RalsaVik.DataRetrieving;
using RalsaVik.UISystem;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace RalsaVik.Viewer
{
    public class Telephone : MonoBehaviour
    {
        [SerializeField]
        private AudioSource sound;

        [Header("Desk Targets")]
        public Transform deskAnchor;
        public Transform earphiece;

        [SerializeField]
        Transform controller;

        [SerializeField]
        ParabolicLaserVisual laser;

        [SerializeField]
        private UnityEvent OnPickedUp;

        [SerializeField]
        private UnityEvent OnDropped;

        [SerializeField]
        private UnityEvent OnAudioFinished;

        /// <summary>
        /// Kept even while the earpiece is down, so picking it up later plays the latest card's
        /// narration.
        /// </summary>
        private CardAudio activeCard;

        private ReticleIcon iconController;

        private Camera m_camera;

        [Header("Animation")]
        public float animationDuration = 2f;
        public float moveSpeed = 5f;
        public float maxDistanceFollow = 1f;

        /// <summary>
        /// Earpiece pose recorded in Awake; DropOff tweens back to it.
        /// </summary>
        private Vector3 originalPosition;
        private Quaternion originalRotation;

        /// <summary>
        /// Handle of the pending ClipFinished coroutine, so stopping the audio can also cancel its
        /// finished event.
        /// </summary>
        private Coroutine finishedRoutine;
        private bool pickedUp;

        void Awake()
        {
            originalPosition = earphiece.position;
            originalRotation = earphiece.rotation;
            m_camera = Camera.main;
            iconController = GetComponent<ReticleIcon>();
        }

        void OnEnable()
        {
            // Uses StereoDisplay.Instance, so that singleton must exist before this component is
            // enabled.
            StereoDisplay.Instance.OnCardPresented += PresentCard;
        }

        void OnDisable()
        {
            StereoDisplay.Instance.OnCardPresented -= PresentCard;
        }

        public void PresentCard(Card card)
        {
            if (card != null)
            {
                PresentCardAudio(card.Narration);
            }
        }


        private void PresentCardAudio(CardAudio narration)
        {
            activeCard = narration;
            // Stops any current clip and its pending finished event before anything new plays.
            StopAudio();
            // Plays only when there is narration with a clip and the earpiece is picked up.
            if (narration != null && pickedUp && narration.Clip != null)
            {
                sound.PlayOneShot(narration.Clip);
                finishedRoutine = StartCoroutine(ClipFinished(narration.Clip.length));
            }

        }

        private void StopAudio()
        {

            sound.Stop();
            if (finishedRoutine != null)
            {
                StopCoroutine(finishedRoutine);
                finishedRoutine = null;
            }

        }

        public void TogglePickup()
        {
            if (!pickedUp)
            {
                PickUp(true);
            }
            else
            {
                DropOff();
            }
        }

        IEnumerator ClipFinished(float clipLenght)
        {
            // Waits for the clip's length in seconds and then fires the event. StopAudio cancels
            // this wait if playback stops first.
            yield return new WaitForSeconds(clipLenght);

            if (OnAudioFinished != null)
            {
                OnAudioFinished.Invoke();
            }
        }

        Vector3 Anchor()
        {
            // The desk anchor's horizontal position, raised to the camera's current height.
            return new Vector3(deskAnchor.position.x, m_camera.transform.position.y, deskAnchor.position.z);
        }

        void PickUp(bool animate)
        {
            pickedUp = true;
            iconController.ToggleIcon(true);

            if (animate)
            {
                earphiece.DOKill();
                earphiece.DORotateQuaternion(ForwardRotation(), animationDuration);
                earphiece.DOMove(Anchor(), animationDuration);
            }

            // Replays the active narration now that pickedUp is true.
            PresentCardAudio(activeCard);

            if (OnPickedUp != null)
            {
                OnPickedUp.Invoke();
            }
        }

        void DropOff()
        {
            pickedUp = false;
            iconController.ToggleIcon(false);

            // Kills running tweens so the return tweens don't fight a pickup animation or follow
            // motion.
            earphiece.DOKill();
            earphiece.DORotateQuaternion(originalRotation, animationDuration);
            earphiece.DOMove(originalPosition, animationDuration);

            StopAudio();

            if (OnDropped != null)
            {
                OnDropped.Invoke();
            }
        }

        Quaternion ForwardRotation()
        {
            // Faces the earpiece away from the camera rig, along the line from the rig to the
            // earpiece.
            var directionOfTravel = (earphiece.position - m_camera.transform.parent.position).normalized;
            return Quaternion.LookRotation(directionOfTravel, Vector3.up);
        }

        public void FollowController()
        {
            // Stops tweens so LateUpdate's following isn't overridden. Turning the input module
            // off blocks other pointer events until StopFollowingController.
            earphiece.DOKill();
            laser.TrackedObject = new ParabolicLaserVisual.TrackableObject(earphiece, true);
            EventSystem.current.currentInputModule.enabled = false;

            if (!pickedUp)
            {
                pickedUp = true;
                PickUp(false);
            }
        }

        public void StopFollowingController()
        {
            laser.TrackedObject = null;
            EventSystem.current.currentInputModule.enabled = true;
        }

        void LateUpdate()
        {
            if (laser.TrackedObject != null && laser.TrackedObject.target == earphiece)
            {
                //Perform a friendly clamp, if too far from the desk anchor.
                var targetPosition = Vector3.ProjectOnPlane(controller.position + controller.forward, Vector3.up);
                var anchor = Anchor();
                targetPosition.y = anchor.y;

                // Keeps the target within maxDistanceFollow of the anchor. For example, with a
                // limit of 1, a target 3 m away is moved to 1 m from the anchor in the same
                // direction.
                if (Vector3.Distance(anchor, targetPosition) > maxDistanceFollow)
                {
                    targetPosition = anchor + (targetPosition - anchor).normalized * maxDistanceFollow;
                }

                // Eases toward the target each frame. With moveSpeed 5 at 60 fps it covers about
                // 5/60, or 8%, of the remaining gap per frame.
                earphiece.position = Vector3.Lerp(earphiece.position, targetPosition, Time.deltaTime * moveSpeed);
                earphiece.rotation = Quaternion.Lerp(earphiece.rotation, ForwardRotation(), Time.deltaTime * moveSpeed);
            }
        }
    }
}
