using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CALNELIA.Rope
{
    /// <summary>
    /// The rope is an ordered list of segments, one per locker, linked by previous and next. A
    /// segment's length reaches the next locker, and the last segment's length is 0. The first
    /// segment's flexibleLenght holds the unused slack.
    /// </summary>
    public class InteractiveRope : MonoBehaviour
    {
        [SerializeField] private List<Transform> fixedLockers;


        [SerializeField] private float ropeLenght = 5f;
        [SerializeField] private float ropeSpringSpeed = 4f;
        [SerializeField] private bool ignoreLenght;
        private List<RopeSegment> segments;

        private RopeDrawer drawer;

        private Vector3 lastSavedPos = Vector3.zero;

        /// <summary>
        /// Describes if every lockers of the rope are attached to something 
        /// or if there is any free locker left (locker that's aren't attached too anything)
        /// </summary>
        public bool IsFree
        {
            get
            {
                // True only when no locker has been added and the end still holds the last fixed
                // locker. Grabbing the end replaces that locker, and releasing the end puts it
                // back.
                return segments.Count == fixedLockers.Count && segments[segments.Count - 1].locker == fixedLockers[fixedLockers.Count - 1];
            }
        }

        /// <summary>
        /// Return the rope thickness
        /// </summary>
        public float Radious
        {
            get
            {
                // If there is no RopeDrawer on this object, the radius is 0.
                if (drawer != null)
                    return drawer.radious;
                return 0f;
            }
        }

        //free grabbing is the length between the free locker and the rope
        public float grabbingThickness = 0.05f;

        private void Awake()
        {
            this.drawer = this.GetComponent<RopeDrawer>();
        }

        private void Start()
        {
            InitiatlizeSegments();
        }


        /// <summary>
        /// Runs after Update so locker moves made this frame are seen. All work, including
        /// redrawing, happens only when the rope end has moved. fixedLockers must not be empty.
        /// </summary>
        private void LateUpdate()
        {
            if (segments[segments.Count - 1].Position != lastSavedPos)
            {
                lastSavedPos = segments[segments.Count - 1].Position;
                // Every segment is snapshotted before the pull changes anything.
                segments.ForEach(s => s.SaveLastValidPosition());

                if (ropeSpringSpeed != 0)
                {
                    // The pull step grows with frame time: speed 4 at 0.02 s gives 0.08. The slack
                    // is clamped at zero here.
                    segments[0].AutoPullRope(Time.deltaTime * ropeSpringSpeed);
                    segments[0].flexibleLenght = Mathf.Max(0, RemainingLenght());
                }
                drawer.UpdateRopeVisual(this.segments);
            }
        }

        /// <summary>
        /// Initialize every link of the rope.
        /// </summary>
        public void InitiatlizeSegments()
        {
            if (this.segments == null)
                this.segments = new List<RopeSegment>();
            // The list is reused, so calling this again rebuilds from fixedLockers and drops any
            // added lockers.
            this.segments.Clear();

            RopeSegment lastSegment = null;

            for (int i = 0; i < fixedLockers.Count; i++)
            {
                float currentLenght;
                // Lockers at x = 0, 2 and 5 give segment lengths 2, 3 and 0.
                if (i < fixedLockers.Count - 1)
                    currentLenght = Vector3.Distance(fixedLockers[i].position, fixedLockers[i + 1].position);
                else
                    currentLenght = 0f;
                RopeSegment current = new RopeSegment(fixedLockers[i].transform, currentLenght, this.transform);
                current.ignoreLenght = ignoreLenght;
                // Only the first locker is fixed.
                current.fixedLocker = i == 0;

                // On the first pass lastSegment is null, so nothing is linked.
                ConnectSegments(lastSegment, current);

                this.segments.Add(current);
                lastSegment = current;
            }
            // The slack is ropeLenght minus the segment lengths, e.g. 5 - 5 = 0. It is not clamped
            // here, so it goes negative if the lockers span more than ropeLenght.
            segments[0].flexibleLenght = RemainingLenght();
        }

        /// <summary>
        /// return the remaining rope leght (float), if the normalized argument is true, the
        /// returned value is a normalized percentage of the remaining lenght
        /// </summary>
        public float RemainingLenght(bool normalized = false)
        {
            // With ropeLenght 5 and 2 used, this returns 3, or 0.6 when normalized.
            float remainingLenght = ropeLenght - segments.Sum(s => s.lenght);
            return normalized ? remainingLenght / ropeLenght : remainingLenght;
        }
        

        /// <summary>
        /// Add a locker to the rope, the rope needs to have free lockers to attach it.
        /// </summary>
        public bool AddLocker(Transform locker)
        {
            // A locker already on the rope leaves it unchanged and returns false.
            if (segments.Find(s => s.locker == locker) == null)
            {

                int lastValidSegmentIndex = drawer.ClosestRopeSegment(locker.position, grabbingThickness);
                // A negative index means no segment lies within grabbingThickness; indexes past
                // the end are clamped.
                if (lastValidSegmentIndex < 0)
                    return false;
                if (lastValidSegmentIndex >= segments.Count)
                    lastValidSegmentIndex = segments.Count - 1;
                RopeSegment lastValidSegment = segments[lastValidSegmentIndex];
                RopeSegment next = lastValidSegment.next;

                // When the grab is on the last segment, the end takes the locker instead of a new
                // segment being inserted. The rope changes but this still returns false.
                if (next == null)
                {
                    lastValidSegment.locker = locker;
                    return false;
                }
                else
                {
                    // The new segment is capped by the length the grabbed segment still has
                    // available.
                    float newSegmentLenght = Mathf.Min(Vector3.Distance(locker.position, next.Position), lastValidSegment.AvailableLenght);
                    RopeSegment newSegment = new RopeSegment(locker, newSegmentLenght, this.transform);
                    newSegment.ignoreLenght = ignoreLenght;
                    ConnectSegments(lastValidSegment, newSegment);
                    ConnectSegments(newSegment, next);

                    // The new segment is inserted right after the grabbed one so list order
                    // matches the links.
                    segments.Insert(lastValidSegmentIndex + 1, newSegment);
                    // The grabbed segment now reaches only to the new locker.
                    lastValidSegment.lenght = Vector3.Distance(locker.position, lastValidSegment.Position);

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Connect the first argument segment at the beginning of the second argument.
        /// link A, B
        /// A -> B 
        /// </summary>
        /// <param name="a">A</param>
        /// <param name="b">B</param>
        private bool ConnectSegments(RopeSegment a, RopeSegment b)
        {
            if (a != null && b != null)
            {
                a.next = b;
                b.previous = a;
                return true;
            }
            return false;
        }

        /// <summary>
        /// find the rope segment connected to the given locker.
        /// </summary>
        public RopeSegment SegmentForLocker(Transform locker)
        {
            return segments.Find(s => s.locker == locker);
        }

        /// <summary>
        /// find the index of the rope segment connected to the given locker.
        /// If not found return -1
        /// </summary>
        public int SegmentIndexForLocker(Transform locker)
        {
            return segments.FindIndex(s => s.locker == locker);
        }

        /// <summary>
        /// Remove the link from the rope that has the given locker attached 
        /// </summary>
        public bool RemoveLocker(Transform locker)
        {
            int segIndex = SegmentIndexForLocker(locker);

            if (segIndex > -1)
            {
                RopeSegment segment = segments[segIndex];
                // The previous segment takes over the removed length: the larger of its stored or
                // current span, plus the removed segment's length. Stored 2, current 2.5 and
                // removed 1 give 3.5.
                segment.previous.lenght = Mathf.Max(segment.previous.lenght, Vector3.Distance(segment.Position, segment.previous.Position)) + segment.lenght;
                if (segment.next != null)
                {
                    ConnectSegments(segment.previous, segment.next);
                    segments.Remove(segment);
                    return true;
                }
                else
                {
                    // For the end segment, the last fixed locker is moved to the end's position
                    // and put back on the segment. The segment stays and this returns false.
                    fixedLockers[fixedLockers.Count - 1].position = segment.Position;
                    segment.locker = fixedLockers[fixedLockers.Count - 1];
                }
            }
            return false;
        }

        public bool ReplaceLocker(Transform removeLocker, Transform newLocker)
        {
            if (removeLocker == null || newLocker == null)
                return false;
            RopeSegment segment = SegmentForLocker(removeLocker);

            if (segment != null)
            {
                // Only the locker changes; length and links stay as they are.
                segment.locker = newLocker;
                return true;
            }
            else return false;
        }
    }
}
