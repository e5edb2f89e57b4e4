using RalsaVik.Utils;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RalsaVik.UISystem
{
    /// <summary>
    /// Custom pointed based on the Daydream example laser
    /// </summary>
    public class ParabolicLaserVisual : GvrLaserVisual
    {
        /// <summary>
        /// Class that represents the default object to track.
        /// </summary>
        public class TrackableObject
        {
            public Transform target;

            /// <summary>
            /// True if cannon shoot should be like a cannon ball (follow parabolic path)
            /// False then it will go straight toward the target
            /// </summary>
            public bool bezier;

            public TrackableObject(Transform target, bool bezier)
            {
                this.target = target;
                this.bezier = bezier;
            }
        }

        [SerializeField] private Color tracktorRayColor;
        private const int TRACKTOR_POINTS = 20;
        /// <summary>
        /// The buffer is reused by every TracktorRayPlot call, so the returned array is overwritten
        /// the next frame.
        /// </summary>
        private Vector3[] tracktorRayPositions = new Vector3[TRACKTOR_POINTS];
        public TrackableObject TrackedObject { get; set; }
        /// <summary>
        /// 0 draws the normal laser gradient, values in (0, 1] tint the beam by hold progress, and
        /// values above 1 also draw the normal gradient.
        /// </summary>
        public float tracktorTintFactor;

        private Gradient tracktorGradient = new Gradient();
        private GradientColorKey[] gck = new GradientColorKey[2];
        private GradientAlphaKey[] gca = new GradientAlphaKey[2];
        private Material reticleMaterial;

        protected override void UpdateLaserEndPoint()
        {
            // With the input module inactive and nothing tracked, the reticle is hidden and the
            // laser positions are left as they are.
            if (!EventSystem.current.currentInputModule.isActiveAndEnabled && TrackedObject == null)
            {
                reticle.enabled = false;
                return;
            }

            if (TrackedObject != null)
            {
                reticle.enabled = false;

                // With bezier set, p1 sits 0.1 m ahead of the controller so the beam leaves along
                // its forward axis. Otherwise p0 = p1 and p2 = p3, which gives a straight line.
                Vector3[] points = TracktorRayPlot(
                    transform.position,
                    (TrackedObject.bezier) ? transform.position + transform.forward * 0.1f : transform.position,
                    TrackedObject.target.position,
                    TrackedObject.target.position);

                DrawCustomLaser(points);
                return;
            }

            reticle.enabled = true;

            GvrPointerInputModule inputModule = EventSystem.current.currentInputModule as GvrPointerInputModule;
            if (inputModule == null)
            {
                return;
            }

            // Check to see if the user is pointing at something.
            var parabolicPoints = ParabolicPhysicsRaycaster.ParabolicPoints;
            if (controller != null)
            {
                Vector3 worldReticlePosition = transform.position;
                Vector3 localPoint = controller.InverseTransformPoint(worldReticlePosition);
                localPoint = currentLocalRotation * localPoint;

                Laser.useWorldSpace = true;
                // Uses the raycaster's shared world-space list, so the beam ends where the
                // parabola stopped.
                Laser.positionCount = parabolicPoints.Count;
                Laser.SetPositions(parabolicPoints.ToArray());
            }
        }

        /// <summary>
        /// Draw a custom laser
        /// </summary>
        /// <param name="positions"></param>
        private void DrawCustomLaser(Vector3[] positions)
        {
            if (controller != null)
            {
                Laser.useWorldSpace = true;
                Laser.positionCount = positions.Length;
                Laser.SetPositions(positions);
            }
        }

        /// <summary>
        /// Calculate the points in line with a Cubic Bezier curve. 
        /// </summary>
        private Vector3[] TracktorRayPlot(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            for (int i = 0; i < TRACKTOR_POINTS; i++)
            {
                // The divisor is TRACKTOR_POINTS - 1 (19), so t runs from 0 to 1 inclusive and the
                // ends land exactly on p0 and p3.
                tracktorRayPositions[i] = MathUtils.CalculateBezierPoint(((float) i) / (TRACKTOR_POINTS - 1), p0, p1, p2, p3);
            }

            return tracktorRayPositions;
        }

        /// <summary>
        /// Updates the laser alpha. Later used for fading it and controlling shrink animation.
        /// </summary>
        protected override void UpdateLaserAlpha()
        {
            if (reticleMaterial == null)
            {
                reticleMaterial = reticle.GetComponent<Renderer>().material;
            }

            reticleMaterial.SetFloat("_Fill", tracktorTintFactor);
            // Exact comparison: only the exact 0 and values above 1 take the normal path.
            if (tracktorTintFactor == 0 || tracktorTintFactor > 1.0f)
            {

                // Use a preferred alpha set by the arm model. Defaults to 1.0f if there is no arm model.
                float preferredAlpha = ArmModel != null ? ArmModel.PreferredAlpha : 1.0f;

                // Calculate start and end.
                Color currentLaserStart = Color.Lerp(Color.clear, laserColor, preferredAlpha);
                Color currentLaserEnd = laserColorEnd;

                // Shrink the laser if it's over a valid spot.
                if (shrinkLaser)
                {
                    float lerp = GvrMathHelpers.EaseOutCubic(0.0f, 1.0f, shrinkRatio);
                    currentLaserEnd = Color.Lerp(currentLaserEnd, currentLaserStart, lerp);
                    currentLaserStart = Color.Lerp(currentLaserStart, laserColorEnd, lerp);
                }
                // Update the gradient.
                gck[0].color = currentLaserStart;
                gck[0].time = 0.0f;
                gck[1].color = currentLaserEnd;
                gck[1].time = 1.0f;
                gca[0].alpha = currentLaserStart.a;
                gca[0].time = 0.0f;
                gca[1].alpha = currentLaserEnd.a;
                gca[1].time = 1.0f;
                tracktorGradient.SetKeys(gck, gca);
                Laser.colorGradient = tracktorGradient;
            }
            else
            {
                TintTracktorBeam(tracktorTintFactor);
            }
        }

        private void TintTracktorBeam(float t)
        {
            gck[0].color = tracktorRayColor;
            // For t = 0.5 the ray colour is opaque up to 0.45 along the beam and blends to white
            // at 0.3 alpha by 0.5. Past the last key the gradient holds white. Clamp01 keeps the
            // first key at 0 or later for t below 0.05.
            gck[0].time = Mathf.Clamp01(t - 0.05f);
            gck[1].color = Color.white;
            gck[1].time = t;
            gca[0].alpha = 1.0f;
            gca[0].time = Mathf.Clamp01(t - 0.05f);
            gca[1].alpha = 0.3f;
            gca[1].time = t;
            tracktorGradient.SetKeys(gck, gca);
            Laser.colorGradient = tracktorGradient;
        }

        /// <summary>
        /// Updates the reticle position to match the one of the one of the latest parabolic point
        /// </summary>
        protected override void UpdateReticlePosition()
        {
            if (reticle == null)
            {
                return;
            }

            var pts = ParabolicPhysicsRaycaster.ParabolicPoints;
            
            if (pts != null && pts.Count > 0)
            {
                // The reticle sits on the last parabola point, which is the hit point or the final
                // sample.
                reticle.transform.position = pts[pts.Count - 1];
            }
            else
            {
                reticle.transform.position = currentPosition;
            }
        }
    }
}
