/*
 * Moves a photo card between the desk, a spot in front of the viewer and the stereoscope, and
 * tracks which of these states it is in. NextAction steps through the cycle desk → picked →
 * flipped → desk when the card is clicked. StereoDisplay events move it to or from the stereoscope
 * display position. Each state change sets the status first and then calls MoveCard, which tweens
 * the card to the position and rotation worked out for that status. The same state changes switch
 * presenter resolution, the reticle icon and the laser reticle's render queue.
 */
using DG.Tweening;
using RalsaVik.DataRetrieving;
using RalsaVik.UISystem;
using RalsaVik.Utils;
using RalsaVik.Viewer;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

namespace RalsaVik.InteractiveObjects
{
    public class CardZoom : MonoBehaviour
    {
        [Header("Desk Pickup Targets")]
        public Transform deskAnchor;

        [Header("Scope Target")]
        public Vector3 scopeOffset;
        public StereoImagePresenter[] presenters;

        [Header("Laser clip")]
        public Renderer laserReticle;
        /// <summary>
        /// Render queues given to the laser reticle material: the drop value while the card is on
        /// the desk, the display value while it is picked up or shown.
        /// </summary>
        public int dropRenderQueue;
        public int displayRenderQueue;

        private enum CardStatus
        {
            Picked,
            Flipped,
            Dropped,
            Display
        }

        private Camera m_camera;
        private ReticleIcon iconController;
        private bool showFrontSide;

        /// <summary>
        /// Distance from the camera rig toward the desk, and height above the rig, at which a
        /// picked-up card is held.
        /// </summary>
        public float faceDistanceOffset = 0.5f;
        public float heightDistanceOffset = 0.2f;


        [Header("Animation")]
        public float animationDuration = 2f;

        private CardStatus currentStatus = CardStatus.Dropped;

        [Header("Sounds")]
        public AudioSource pickUpSound;
        public AudioSource dropSound;

        protected void Awake()
        {
            HUD.Log("CardZoom:Awake");

            iconController = GetComponent<ReticleIcon>();
            m_camera = Camera.main;
        }

        protected void Start()
        {
            // Places the card on the desk silently at startup, which also sets the status, icon
            // and low-resolution mode.
            Drop(false);
        }

        protected void OnEnable()
        {
            // Uses StereoDisplay.Instance, so that singleton must exist before this component is
            // enabled.
            StereoDisplay.Instance.OnBringToView += BroughtToView;
            StereoDisplay.Instance.OnAdjustViewerDistance += MoveCard;
        }

        protected void OnDisable()
        {
            StereoDisplay.Instance.OnBringToView -= BroughtToView;
            StereoDisplay.Instance.OnAdjustViewerDistance -= MoveCard;
        }

        private void BroughtToView(bool brought)
        {
            if (brought)
            {
                Display();
            }
            else
            {
                Drop();
            }
        }

        private void MoveCard(bool withDropSound)
        {
            // Kills any running tweens on the transform first, so a new move doesn't fight a
            // half-finished one.
            transform.DOKill();

            transform.DORotateQuaternion(ForwardRotation(), animationDuration);
            var tween = transform.DOMove(TargetPosition(), animationDuration);

            // The drop sound plays only when the card has landed on the desk, and only if the
            // caller asked for it.
            if (currentStatus == CardStatus.Dropped && withDropSound)
            {
                tween.OnComplete(dropSound.Play);
            }
        }

        private Quaternion ForwardRotation()
        {
            if (currentStatus == CardStatus.Dropped)
            {
                return deskAnchor.rotation;
            }
            else if (currentStatus == CardStatus.Display)
            {
                // In Display the card faces back toward the camera rig, along the line from the
                // rig to the scope target.
                var directionOfTravel = (StereoDisplay.Instance.target.position + scopeOffset - m_camera.transform.parent.position).normalized;
                return Quaternion.LookRotation(-directionOfTravel, Vector3.up);
            }
            else
            {
                // When picked or flipped, the card faces along the rig-to-desk direction, or the
                // opposite way once showFrontSide is false.
                var directionOfTravel = (deskAnchor.position - m_camera.transform.parent.position).normalized;
                var normal = showFrontSide ? directionOfTravel : -directionOfTravel;
                return Quaternion.LookRotation(normal, Vector3.up);
            }
        }

        private Vector3 TargetPosition()
        {
            if (currentStatus == CardStatus.Dropped)
            {
                return deskAnchor.position;
            }
            else if (currentStatus == CardStatus.Display)
            {
                return StereoDisplay.Instance.target.position + scopeOffset;
            }
            else
            {
                // Flattened onto the horizontal plane, so the card's hold position depends only on
                // which way the desk lies, not on its height. For example, with offsets 0.5 and
                // 0.2, the card sits 0.5 m from the rig toward the desk and 0.2 m above the rig.
                var directionOfTravel = Vector3.ProjectOnPlane(deskAnchor.position - m_camera.transform.parent.position, Vector3.up).normalized;
                return m_camera.transform.parent.position + directionOfTravel * faceDistanceOffset + Vector3.up * heightDistanceOffset + Vector3.right * 0;
            }
        }

        public void NextAction()
        {
            // Keeps its placeholder value only if the status is none of the listed cases.
            string state = "Uninitialized!";

            switch (currentStatus)
            {
                case CardStatus.Dropped:
                    Pickup();
                    state = "Picking Up";
                    break;
                case CardStatus.Picked:
                    Flip(false);
                    state = "Flipping Card";
                    break;
                case CardStatus.Flipped:
                    Drop();
                    state = "Putting Down";
                    break;
                case CardStatus.Display:
                    // Returns before the analytics event, so clicks while the card is on display
                    // log nothing.
                    return;//Do nothing in this state!
                default:
                    break;
            }

            string eventName = "ToggleCard";

            Dictionary<string, object> dictionary = new Dictionary<string, object>();
            dictionary.Add("card", gameObject.name);
            dictionary.Add("State", state);

            Analytics.CustomEvent(eventName, dictionary);
        }

        public void Display()
        {
            HUD.Log("CardZoom:UpdateState:up close!");
            // Plays the pickup sound only when the card comes straight from the desk, not when it
            // is already in hand.
            if (currentStatus == CardStatus.Dropped) pickUpSound.Play();
            UseFullTexture(true);
            currentStatus = CardStatus.Display;
            MoveCard(false);
        }

        public void Drop(bool withSound = true)
        {
            currentStatus = CardStatus.Dropped;
            HUD.Log("CardZoom:UpdateState:On desk!");
            iconController.ToggleIcon(true);
            UseFullTexture(false);
            // Resets the card to front side up, so the next pickup starts unflipped.
            showFrontSide = true;
            iconController.ToggleIcon(true);
            MoveCard(withSound);
        }

        public void Pickup(bool withSound = true)
        {
            currentStatus = CardZoom.CardStatus.Picked;
            HUD.Log("CardZoom:UpdateState:up close!");
            if (withSound) pickUpSound.Play();
            iconController.ToggleIcon(false);
            UseFullTexture(true);
            MoveCard(false);
        }

        /// <summary>
        /// Marks the card as flipped without moving it, so the next NextAction call drops it.
        /// </summary>
        public void Tracked()
        {
            UseFullTexture(true);
            currentStatus = CardZoom.CardStatus.Flipped;
            iconController.ToggleIcon(false);
        }

        void UseFullTexture(bool full)
        {
            foreach (var presenter in presenters)
            {
                presenter.UseFullRes = full;
            }

            // sharedMaterial changes the material asset itself, so every renderer that uses it
            // gets the new queue too.
            laserReticle.sharedMaterial.renderQueue = full ? displayRenderQueue : dropRenderQueue;
        }

        void Flip(bool frontFace)
        {
            // Only a back-face flip changes the status. Flip(true) just turns the card back to its
            // front within the current status.
            if (!frontFace)
            {
                currentStatus = CardZoom.CardStatus.Flipped;
            }

            showFrontSide = frontFace;
            MoveCard(false);
        }
    }
}
