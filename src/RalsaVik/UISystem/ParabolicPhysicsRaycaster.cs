using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RalsaVik.UISystem
{
    /// <summary>
    /// Custom raycaster based on the Daydream raycaster for the purpose of creating a parabolic line
    /// </summary>
    public class ParabolicPhysicsRaycaster : GvrPointerPhysicsRaycaster
    {
        /// <summary>
        /// Calculated parabolic points
        /// </summary>
        public static List<Vector3> ParabolicPoints
        {
            // Static, so every raycaster instance writes one shared list, and the laser visual
            // reads it.
            get { return _parabolicPoints; }
        }

        /// <summary>
        /// Curve that determines the parabolic strength
        /// The x axis is the angle from down direction / 180
        /// The y axis is a multiplier for the distance the projection will go
        /// </summary>
        [SerializeField] private AnimationCurve parabolicStrenght;

        //Is parabolic ray on for this device
        private bool parabolicRay = false;
        //Points that form the parabolic line
        private static List<Vector3> _parabolicPoints = new List<Vector3>();

        //Comparer for the raycast calculated points
        private static HitComparer hitComparer = new HitComparer();

        /// <summary>
        /// Comparer used to sort all the scene raycast objects
        /// </summary>
        private class HitComparer : IComparer<RaycastHit>
        {
            public int Compare(RaycastHit lhs, RaycastHit rhs)
            {
                return lhs.distance.CompareTo(rhs.distance);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            GvrControllerInput.OnStateChanged += GvrController_OnStateChanged;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            GvrControllerInput.OnStateChanged -= GvrController_OnStateChanged;
        }

        protected override void Start()
        {
            base.Start();
            // Applies the current state once at startup, since the state-change event fires only
            // on later changes.
            GvrController_OnStateChanged(GvrControllerInput.State, GvrConnectionState.Error);
        }

        private void GvrController_OnStateChanged(GvrConnectionState state, GvrConnectionState oldState)
        {
            // Only a change of state updates the mode. Any state other than Connected selects the
            // straight ray.
            if (state != oldState)
            {
                parabolicRay = state == GvrConnectionState.Connected;
            }
        }

        /// <summary>
        /// Tries to perform a raycast with a set radius and then populate the results to the output list
        /// </summary>
        /// <param name="pointerRay"></param>
        /// <param name="radius"></param>
        /// <param name="eventData"></param>
        /// <param name="resultAppendList"></param>
        /// <returns></returns>
        protected override bool PerformRaycast(GvrBasePointer.PointerRay pointerRay, float radius,
            PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            if (eventCamera == null)
            {
                return false;
            }

            int numberOfHits = 0;
            
            //Calculate the hits either by the parabolic raycast or normal one
            if (parabolicRay)
            {
                // The curve input is (1 - cos) / 2 of the angle from down: 0 pointing straight
                // down, 0.5 horizontal, 1 straight up.
                float power = parabolicStrenght.Evaluate(1.0f -
                                                         ((Vector3.Dot(pointerRay.ray.direction, Vector3.down) *
                                                           0.5f + 0.5f)));

                // Gravity is scaled to a tenth and each step covers about 0.1 m of arc. Over at
                // most 20 steps, the arc runs about 2 m before it stops without a hit.
                numberOfHits = CalculateParabolicCurve(pointerRay.ray.origin,
                    pointerRay.ray.direction.normalized * power,
                    Physics.gravity * 0.1f,
                    0.1f,
                    //Projection line accuracy (more points more performance taken)
                    20, 
                    radius,
                    finalEventMask,
                    ParabolicPoints,
                    hits);
            }
            else if (radius > 0.0f)
            {
                numberOfHits = Physics.SphereCastNonAlloc(
                    pointerRay.ray,
                    radius,
                    hits,
                    pointerRay.distance,
                    finalEventMask);
            }
            else
            {
                numberOfHits = Physics.RaycastNonAlloc(
                    pointerRay.ray,
                    hits,
                    pointerRay.distance,
                    finalEventMask);
            }

            // we didn't hit anything, since the hits array would be empty.
            if (numberOfHits == 0)
            {
                return false;
            }

            // A full buffer means hits may have been dropped; the limit doubles each time this
            // happens.
            if (numberOfHits == MaxRaycastHits)
            {
                MaxRaycastHits *= 2;
                Debug.LogWarningFormat(
                    "Physics Raycast/Spherecast returned {0} hits, which is the current maximum and means that some hits may have been lost. " +
                    "Setting maxRaycastHits to {1}. Please set maxRaycastHits to a sufficiently high value for your scene.",
                    numberOfHits, MaxRaycastHits);
            }

            // Sort only the populated portion of the array.
            System.Array.Sort(hits, 0, numberOfHits, hitComparer);

            for (int i = 0; i < numberOfHits; i++)
            {
                // The reported position is the hit projected onto the straight pointer ray; a
                // parabolic hit, which lies away from that ray, reports its own point.
                Vector3 difference = hits[i].point - pointerRay.ray.origin;
                Vector3 localPosition = Vector3.Project(difference, pointerRay.ray.direction);

                Vector3 worldPosition = parabolicRay ? hits[i].point : localPosition + pointerRay.ray.origin;

                // A parabolic hit's own distance is measured from the start of the last curve
                // segment, so its distance from the ray origin is used instead.
                float currentDistance = (parabolicRay ? difference.magnitude : hits[i].distance) + pointerRay.distanceFromStart;

                // Checks that this point isn't behind the pointer origin.
                // NOTE: Just checking currentDistance breaks when moving the pointer towards an object
                // at extremely close ranges since the distance between the origin and the hit point gets clamped.
                Transform pointerTransform = GvrPointerInputModule.Pointer.PointerTransform;
                float distanceFromPointer = (worldPosition - pointerTransform.position).magnitude;
                if (distanceFromPointer < pointerRay.distanceFromStart)
                {
                    continue;
                }

                RaycastResult result = new RaycastResult
                {
                    gameObject = hits[i].collider.gameObject,
                    module = this,
                    distance = currentDistance,
                    worldPosition = worldPosition,
                    worldNormal = hits[i].normal,
                    screenPosition = eventCamera.WorldToScreenPoint(worldPosition),
                    index = resultAppendList.Count,
                    sortingLayer = 0,
                    sortingOrder = 0
                };
                resultAppendList.Add(result);
            }
           
            return true;
        }

        /// <summary>
        /// Calculate parabolic curve points and populate a list with them.
        /// </summary>
        /// <param name="p0">start position</param>
        /// <param name="v0">start velocity</param>
        /// <param name="a">acceleration</param>
        /// <param name="dist">desired arc length between points</param>
        /// <param name="points">max number of points to use</param>
        /// <param name="finalEventMask">raycast mask</param>
        /// <param name="outPts">list to store the calculates points</param>
        /// <param name="hits">raycast hits buffer</param>
        /// <returns>number of hits</returns>
        private static int CalculateParabolicCurve(Vector3 p0, Vector3 v0, Vector3 a, float dist, int points, float radious, int finalEventMask, List<Vector3> outPts, RaycastHit[] hits)
        {
            // The list always starts with the origin, then gets up to one point per step.
            outPts.Clear();
            outPts.Add(p0);

            var lastPoint = p0;
            float t = 0f;

            for (int i = 0; i < points; i++)
            {
                // Dividing the arc step by the current speed gives a time step; at speed 2, a 0.1
                // m step advances t by 0.05.
                t += dist / ParabolicCurveDeriv(v0, a, t).magnitude;

                var pt = ParabolicCurve(p0, v0, a, t);
                
                var numberOfHits = 0;
                if (radious > 0.0f)
                {
                    numberOfHits = Physics.SphereCastNonAlloc(lastPoint, radious, (pt - lastPoint).normalized, hits, dist,
                        finalEventMask);
                }
                else
                {
                    numberOfHits = Physics.RaycastNonAlloc(lastPoint, (pt - lastPoint).normalized, hits, dist,
                        finalEventMask);
                }

                if (numberOfHits > 0)
                {
                    // Non-alloc casts leave the hits unsorted, so the nearest is put first.
                    System.Array.Sort(hits, 0, numberOfHits, hitComparer);
                    // SphereCast reports Vector3.zero as the point for colliders already
                    // overlapping the start, so the sampled curve point is used instead.
                    Vector3 newPoint = hits[0].point;
                    outPts.Add(newPoint != Vector3.zero ? newPoint : pt);
                    // Returns at the first segment that hits anything, so the list ends at that
                    // point.
                    return numberOfHits;
                }

                outPts.Add(pt);
                lastPoint = pt;
            }

            // With no hit in any step the list holds points + 1 positions and the caller reports
            // no hits.
            return 0;
        }


        //Parabolic calculation functions
        private static Vector3 ParabolicCurve(Vector3 p0, Vector3 v0, Vector3 a, float t)
        {
            Vector3 pt = new Vector3();
            for (var i = 0; i < 3; i++)
                pt[i] = ParabolicCurve(p0[i], v0[i], a[i], t);
            return pt;
        }

        private static float ParabolicCurve(float p0, float v0, float a, float t)
        {
            // Position under constant acceleration: p0 + v0 t + ½ a t².
            return p0 + v0 * t + 0.5f * a * t * t;
        }

        private static Vector3 ParabolicCurveDeriv(Vector3 v0, Vector3 a, float t)
        {
            Vector3 vt = new Vector3();
            for (var i = 0; i < 3; i++)
                vt[i] = ParabolicCurveDeriv(v0[i], a[i], t);
            return vt;
        }

        private static float ParabolicCurveDeriv(float v0, float a, float t)
        {
            return v0 + a * t;
        }
    }
}
