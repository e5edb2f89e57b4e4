/*
 * Builds a hanging-rope mesh from a chain of RopeSegment anchors. UpdateRopeVisual samples a
 * catenary between each pair of consecutive segment positions with Points, can replace each joint
 * with Bezier points from SmoothIntersection, and stores the result in world and local space. It
 * then passes both lists to DrawProceduralRope, which rebuilds a tube mesh with an end cap into
 * the MeshFilter's shared mesh. ClosestRopeSegment reads the local positions cached by the last
 * update to map a nearby point back to a segment index. RopeSegment keeps each anchor within reach
 * of its neighbours by clamping against their last saved positions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RalsaVik.Utils;

namespace CALNELIA.Rope
{
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public class RopeDrawer : MonoBehaviour {

        /// <summary>
        /// Each rope segment yields divisionsPerSegment-1 sampled points after its start, so this
        /// sets the curve resolution; UpdateRopeVisual and ClosestRopeSegment both rely on that
        /// per-segment count.
        /// </summary>
        [SerializeField]
        int divisionsPerSegment = 20;
        
        /// <summary>
        /// Number of vertices around each ring of the tube; each ring also gets one extra seam
        /// vertex.
        /// </summary>
        [SerializeField, Range(2,20)]
        int facesPerDivision = 3;

        /// <summary>
        /// How many Bezier points replace each joint between segments; at 1 the smoothing pass is
        /// skipped.
        /// </summary>
        [Range(1, 6)]
        [SerializeField] int smoothSegmentsAmount = 1;
        public float radious = 0.01f;
        /// <summary>
        /// Scales the rope length used in the catenary; keeping it above 1 makes the curve longer
        /// than the straight chord, which Points needs for its square root and beta search to have
        /// a solution.
        /// </summary>
        [SerializeField, Range(1.0000001f, 1.2f)]
        float hangingFactor = 1.02f;

        /// <summary>
        /// World-space sampled points from the last UpdateRopeVisual call.
        /// </summary>
        List<Vector3> positions = new List<Vector3>();
        /// <summary>
        /// The same points in this object's local space; ClosestRopeSegment reads these, so its
        /// answer reflects the last visual update.
        /// </summary>
        List<Vector3> localPositions = new List<Vector3>();
        
        [SerializeField]
        bool invertRopeTextureDirection;
        [SerializeField]
        Color vertexColor = Color.black;

        List<Transform> fixedTransforms;

        List<RopeSegment> manualSegments;

        MeshFilter meshFilter;
        /// <summary>
        /// Mesh buffers kept between calls and reallocated only when the vertex count changes.
        /// </summary>
        Vector3[] vertices;
        Vector3[] normals;
        Vector4[] tangents;
        Vector2[] uvs;
        Color[] colors;
        int[] triangles;
        
        void Awake() {
            meshFilter = GetComponent<MeshFilter>();
        }

        /// <summary>
        /// Returns localPositions.Count when the point is near the rope end, the index of the
        /// segment whose piece lies nearest within minDistance, or -1 if none qualifies. It needs
        /// at least one cached position, so UpdateRopeVisual must have run first.
        /// </summary>
        public int ClosestRopeSegment(Vector3 point, float minDistance) {
            point = transform.worldToLocalMatrix.MultiplyPoint(point);
            int closestSegment = -1;
            // The end check uses a radius 1.5 times wider and wins over any piece, returning a
            // value one past the last point index.
            if (Vector3.Distance(point, localPositions[localPositions.Count -1]) < minDistance * 1.5) {
                return localPositions.Count;
            }
            for (int i = 0; i < localPositions.Count -1; i++) {
                var a = localPositions[i];
                var b = localPositions[i + 1];

                var ab = b - a;
                var pa = point - a;

                // projectedPoint is the perpendicular offset from the line through a and b, and
                // vertical is the component along that line.
                var projectedPoint = Vector3.ProjectOnPlane(pa, ab);
                var vertical = Vector3.Project(pa, ab.normalized);
                float distance = projectedPoint.magnitude;

                // A piece matches only when the point is off the line, closer than the best so far
                // (minDistance shrinks on each match), and its projection falls ahead of a and
                // within the length of ab; the dot test rejects points behind a or exactly at it.
                if (distance != 0 &&
                    distance < minDistance &&
                    vertical.sqrMagnitude < ab.sqrMagnitude &&
                    Vector3.Dot(vertical.normalized, ab.normalized) > .99f) {
                    
                    minDistance = distance;
                    // Each segment holds divisionsPerSegment-1 pieces, so dividing by that maps a
                    // piece back to its rope segment; the result is not exact once smoothing has
                    // inserted extra points.
                    closestSegment = i / (divisionsPerSegment - 1);
                }
            }
            return closestSegment;
        }

        /// <summary>
        /// Does nothing while the component is disabled. For n segments and no null spans,
        /// positions gets 1 + (n-1)*(divisionsPerSegment-1) points before smoothing; for example, 3
        /// segments with 20 divisions give 39.
        /// </summary>
        public void UpdateRopeVisual(List<RopeSegment> segments) {
            if (!enabled) {
                return;
            }
            positions.Clear();
            float totalLenght = 0;
            // Each pass draws from segment i to segment i+1 using segment i's length; the first
            // start point is added once, and Points supplies the rest without repeating it.
            for (int i = 0; i < segments.Count -1; i++) {
                if (i == 0) {
                    positions.Add(segments[i].Position);
                }
                var from = segments[i].Position;
                var to = segments[i + 1].Position;
                // An ignoreLenght segment passes 0, so Points falls back to the straight distance
                // times hangingFactor.
                float segmentLenght = segments[i].ignoreLenght ? 0 : segments[i].lenght;
                var list = Points(from, to, segmentLenght, divisionsPerSegment);
                // A null list means the two points have no horizontal separation, and that span
                // then adds no points.
                if (list != null) {
                    positions.AddRange(list);
                    // The total length is only needed to flip the texture coordinate, so it is
                    // summed only in that case, over the gaps between consecutive points of each
                    // span.
                    if (invertRopeTextureDirection) {
                        for (int j = 0; j < list.Count -1; j++) {
                            totalLenght += Vector3.Distance(list[j], list[j + 1]);
                        }
                    }
                }
            }

            // Each joint is swapped for smoothSegmentsAmount curve points, which shifts every
            // later joint by smoothSegmentsAmount-1. With 20 divisions and 3 smooth points, joint
            // 1 is at 19 and joint 2 is at 40.
            for (int i = 1; i < segments.Count - 1 && smoothSegmentsAmount > 1; i++) {
                var centreIndex = i * (divisionsPerSegment - 1) + (i - 1)*(smoothSegmentsAmount-1);
                // The joint and its two neighbours feed the Bezier curve; the joint point itself
                // is then removed and replaced by the curve points.
                var list = SmoothIntersection(positions[centreIndex -1], positions[centreIndex], positions[centreIndex+1], smoothSegmentsAmount);
                if (list != null) {
                    positions.RemoveAt(centreIndex);
                    // Inserts in reverse at the same index so the points end up in forward order.
                    for (int j = list.Count -1 ; j >= 0; j--) {
                        positions.Insert(centreIndex, list[j]);
                    }
                }
            }
            // The local copies are cached for ClosestRopeSegment; DrawProceduralRope takes both
            // lists and uses the local one for the end-cap pivot.
            var worldToLocalMatrix = transform.worldToLocalMatrix;
            localPositions.Clear();
            foreach (var point in positions) {
                localPositions.Add(worldToLocalMatrix.MultiplyPoint(point));
            }
            DrawProceduralRope(positions, localPositions, radious, facesPerDivision, totalLenght);
        }

        /// <summary>
        /// Returns subSteps points on a cubic Bezier from from to to, excluding both ends, or null
        /// when subSteps is not positive. Each control point is its end pushed toward centre along
        /// the direction from the chord midpoint to centre, so the curve bends toward the original
        /// joint. With subSteps 3, t takes 0.25, 0.5 and 0.75.
        /// </summary>
        List<Vector3> SmoothIntersection(Vector3 from, Vector3 centre, Vector3 to, int subSteps) {
            if (subSteps <= 0) {
                return null;
            }
            var fromTo = Vector3.Lerp(from, to, .5f);
            var controlFrom = from + Vector3.Project(centre - from, (centre - fromTo).normalized);
            var controlTo = to + Vector3.Project((centre - to), (centre-fromTo).normalized); 
            var points = new List<Vector3>(subSteps);
            for (int i = 0; i < subSteps; i++) {
                var t = (i + 1) / (subSteps + 1f);
                points.Add(MathUtils.CalculateBezierPoint(t, from, controlFrom, controlTo, to));
            }
            return points;
        }

        /// <summary>
        /// Samples a catenary between start and end in the vertical plane through them and returns
        /// steps-1 points after start, end included, or null when the points have no horizontal
        /// separation. The curve's x runs along the horizontal distance from start; each point's
        /// world x and z are linear between the ends, and only y follows the curve.
        /// </summary>
        List<Vector3> Points(Vector3 start, Vector3 end, float lenght, int steps) {
            float p1p0_magnitude = Vector3.Distance(end, start);
            float p1p0_magnitude_2d = Vector3.Distance(new Vector3(end.x, start.y, end.z), start);

            // The curve length is the larger of the requested length and the straight distance,
            // scaled by hangingFactor; for example, length 2, distance 1.5 and factor 1.02 give
            // 2.04.
            var L = Mathf.Max(lenght, p1p0_magnitude) * hangingFactor;

            float x0 = 0;
            float y0 = start.y;

            float x1 = p1p0_magnitude_2d;
            float y1 = end.y;

            float w;
            float h;

            if ((x1 - x0) == 0)
                return null;

            // w is sqrt(L^2 - dy^2)/dx. Because L exceeds the chord, w is above 1, and the
            // parameter beta solves sinh(beta)/beta = w.
            w = Mathf.Sqrt(Mathf.Pow(L, 2) - Mathf.Pow((y1 - y0), 2)) / (x1 - x0);

            // This is a coarse-to-fine search for beta. Each outer pass walks up from betaMin in
            // steps of betaStep, at most 10 times, until sinh(beta)/beta passes w. The step then
            // shrinks tenfold, starting from 100, for up to 30 passes.
            int interations = 30;
            int counter = 0;
            int countMax = interations * 10;
            bool stopCheck = false;

            float betaMin = 0;
            float beta = 0;
            float betaStep = 100;

            float h_approx = 0;

            for (int i = 0; i < interations; i++)
            {
                for (int j = 0; j < 10; j++)
                {
                    counter++;
                    beta = betaMin + betaStep;
                    h_approx = (float)(Math.Sinh(beta) / beta);

                    // Overflowing values are skipped without advancing betaMin, so the remaining
                    // tries in that pass repeat the same beta.
                    if (float.IsInfinity(h_approx)) continue;

                    if (h_approx == w)
                    {
                        stopCheck = true;
                        betaMin = beta;
                        break;
                    }

                    // Overshooting ends the pass with betaMin still below the root, so the next,
                    // finer step resumes from there.
                    if (h_approx > w)
                        break;

                    betaMin = beta;
                    if (counter > countMax)
                    {
                        stopCheck = true;
                        break;
                    }
                }

                if (stopCheck) break;
                betaStep *= .1f;
            }

            // a is the catenary scale; x_vertex and y_vertex place the lowest point so the curve
            // passes through both ends with length L.
            float a = (x1 - x0) / 2 / betaMin;
            float x_vertex = (x0 + x1 - a * Mathf.Log((L + y1 - y0) / (L - y1 + y0))) / 2;
            float y_vertex = (y1 + y0 - L * (float)Math.Cosh(betaMin) / (float)Math.Sinh(betaMin)) / 2;

            var points = new List<Vector3>(steps);
            float totalStep = steps - 1;
            // Starting at 1 skips the start point, which the caller already holds; linearIndex
            // runs from 1/(steps-1) up to 1.
            for (int i = 1; i < steps; i++) {
                float linearIndex = i / totalStep;
                Vector3 point = Vector3.zero;
                point.x = Mathf.Lerp(start.x, end.x, linearIndex);
                point.z = Mathf.Lerp(start.z, end.z, linearIndex);
                point.y = a * (float)Math.Cosh((linearIndex * (x1) - x_vertex) / a) + y_vertex;
                points.Add(point);
            }
            return points;
        }

        /// <summary>
        /// Rebuilds the tube mesh with one ring of sidesN vertices plus a seam vertex per position,
        /// then a single end-cap pivot; 40 positions with 3 sides give 161 vertices. It needs at
        /// least two positions. Ring vertices are placed in world space, then converted to local
        /// space with this transform's inverse matrix.
        /// </summary>
        void DrawProceduralRope(List<Vector3> positions, List<Vector3> localPositions, float radious, int sidesN, float totalLenght) {

            var worldToLocalMatrix = transform.worldToLocalMatrix;            
            Mesh mesh = meshFilter.sharedMesh;
            if (mesh == null) {
                mesh = new Mesh();
            }
            // Clearing first lets the vertex count shrink without the old triangles indexing past
            // the new vertex array.
            mesh.Clear();
            var totalVertices = positions.Count * (sidesN + 1) + 1; //this last vertex is for the end cap
            // Buffers are reused across calls while the vertex count is unchanged; the triangle
            // count depends on the same inputs, so it stays consistent with them.
            if (vertices == null || vertices.Length != totalVertices) {
                colors = new Color[totalVertices];
                vertices = new Vector3[totalVertices];
                normals = new Vector3[totalVertices];
                tangents = new Vector4[totalVertices];
                uvs = new Vector2[totalVertices];
                triangles = new int[(positions.Count - 1) * sidesN * 2 * 3 + //sides
                    sidesN*3]; // end caps
            }
            int currentVertex = 0;
            float currentLenght = 0;
            var currentUp = Vector3.zero;
            for (int i = 0; i < positions.Count; i++) {
                Vector3 forward, up;
                var pos = positions[i];
                float lenght = 0;
                // Interior points take their direction from the difference between both
                // neighbours, and the ends use their single neighbour. lenght is the distance to
                // the next point (or to the previous one at the last point) and advances the v
                // texture coordinate.
                if (i < positions.Count - 1 && i > 0) {
                    forward = positions[i + 1] - positions[i - 1];
                    lenght = (positions[i + 1] - pos).magnitude;
                } else if (i == 0) {
                    // frst one
                    forward = positions[i + 1] - pos;
                    lenght = forward.magnitude;
                } else {
                    // last one
                    forward = pos - positions[i - 1];
                    lenght = forward.magnitude;
                }
                // The first ring's frame comes from crossing the direction with world up. Later
                // rings project the previous up onto the new ring's plane, which keeps the rings
                // from twisting along the rope.
                if (i == 0) {
                    up = Vector3.Cross(forward.normalized, Vector3.up).normalized;
                } else {
                    up = Vector3.ProjectOnPlane(currentUp, forward.normalized).normalized;
                }
                currentUp = up;               
                // up is rotated before each vertex, so the first vertex sits one step past the
                // reference direction.
                var rotation = Quaternion.AngleAxis(360f / sidesN, forward.normalized);
                var firstSideVertex = currentVertex;
                for (int j = 0; j < sidesN; j++) {
                    up = rotation * up;
                    // u goes around the ring from 0 to (sidesN-1)/sidesN; v is the length so far,
                    // or the remaining length when the texture is inverted.
                    uvs[currentVertex] = new Vector2((float)j / sidesN, invertRopeTextureDirection ? totalLenght - currentLenght : currentLenght);
                    normals[currentVertex] = up.normalized;
                    tangents[currentVertex] = Vector3.Cross(forward.normalized, up.normalized);
                    tangents[currentVertex].w = -1;
                    colors[currentVertex] = vertexColor;
                    vertices[currentVertex++] = worldToLocalMatrix.MultiplyPoint(pos + up.normalized * radious);
                }
                // The seam vertex repeats the ring's first vertex with u = 1, so the texture wraps
                // without jumping from near 1 back to 0.
                uvs[currentVertex] = uvs[firstSideVertex];
                uvs[currentVertex].x = 1;
                normals[currentVertex] = normals[firstSideVertex];
                tangents[currentVertex] = tangents[firstSideVertex];
                colors[currentVertex] = vertexColor;
                vertices[currentVertex++] = vertices[firstSideVertex];
                currentLenght += lenght;
            }
            // The end-cap pivot is the last rope point, with its normal pointing outward along the
            // last piece.
            uvs[currentVertex] = Vector2.one *.5f;
            normals[currentVertex] = -(positions[positions.Count - 2] - positions[positions.Count - 1]).normalized;
            tangents[currentVertex] = normals[currentVertex-1];
            colors[currentVertex] = vertexColor;
            vertices[currentVertex++] = localPositions[positions.Count - 1]; // end cap pivot

            var currentTriangles = 0;
            int verticesSoFar = 0;
            for (int i = 0; i < positions.Count - 1; i++) {
                for (int j = 0; j < sidesN; j++) {
                    // Each quad joins vertices j and j+1 of this ring with the same two on the
                    // next ring, which starts sidesN+1 vertices later; the seam vertex makes j+1
                    // valid for the last side.
                    triangles[currentTriangles] = verticesSoFar + j;
                    triangles[currentTriangles + 1] = verticesSoFar + j + 1;
                    triangles[currentTriangles + 2] = sidesN + 2 + verticesSoFar + j;
                    triangles[currentTriangles + 3] = sidesN + 2 + verticesSoFar + j;
                    triangles[currentTriangles + 4] = sidesN + 1 + verticesSoFar + j;
                    triangles[currentTriangles + 5] = verticesSoFar + j;
                    currentTriangles += 6;
                }
                verticesSoFar += sidesN + 1;
            }
            // After the loop, verticesSoFar points at the last ring, so the cap fans each of its
            // sides to the pivot at totalVertices-1.
            for (int j = 0; j < sidesN; j++) {
                triangles[currentTriangles++] = verticesSoFar + j;
                triangles[currentTriangles++] = verticesSoFar + j + 1;
                triangles[currentTriangles++] = totalVertices - 1;
            }

            mesh.vertices = vertices;
            mesh.uv = uvs;
            mesh.normals = normals;
            mesh.tangents = tangents;
            mesh.triangles = triangles;
            mesh.colors = colors;
            // Assigning the mesh back covers the case where a new mesh was created above.
            meshFilter.sharedMesh = mesh;
        }
    }

    /// <summary>
    /// One anchor of the rope. locker is the transform it follows, lenght is the rope allowed
    /// toward next, and next and previous link the chain. Its Position is the locker position
    /// clamped so it stays within reach of its neighbours' last saved positions.
    /// </summary>
    [Serializable]
    public class RopeSegment {
        public Transform locker;
        public Transform masterTransform;
        public float lenght;
        public RopeSegment next;
        public RopeSegment previous;
        Vector3 _lastLocalPosition;
        public float flexibleLenght;
        public bool ignoreLenght;
        public bool fixedLocker;

        /// <summary>
        /// masterTransform must be non-null, because the setter below converts through it.
        /// </summary>
        public RopeSegment(Transform locker, float lenght, Transform masterTransform) {
            this.locker = locker;
            this.lenght = lenght;
            this.masterTransform = masterTransform;
            LastLocalPosition = locker.position;
        }

        /// <summary>
        /// The last valid position is stored in masterTransform's local space, so it moves with
        /// that transform; a fixedLocker reports the live locker position instead.
        /// </summary>
        Vector3 LastLocalPosition {
            get {
                if (fixedLocker) {
                    return locker.transform.position;
                }
                return masterTransform.TransformPoint(_lastLocalPosition);
            }
            set {
                _lastLocalPosition = masterTransform.InverseTransformPoint(value);
            }
        }

        /// <summary>
        /// The rope available toward next: lenght plus flexibleLenght, or 0 for an ignoreLenght
        /// segment.
        /// </summary>
        public float AvailableLenght {
            get {
                if (ignoreLenght) {
                    return 0;
                }
                return lenght + flexibleLenght;
            }
        }

        public Vector3 Position {
            get {
                if (ignoreLenght) {
                    return locker.position;
                }
                return ClosestValidPoint();
            }
        }

        /// <summary>
        /// Unit direction toward next, or from previous when there is no next, or zero for a lone
        /// segment.
        /// </summary>
        public Vector3 Direction {
            get {
                if (next != null) {
                    return (next.Position - Position).normalized;
                } else if (previous != null) {
                    return (Position - previous.Position).normalized;
                }
                return Vector3.zero;
            }
        }

        /// <summary>
        /// next must be set; this eases lenght toward the current distance to next by the fraction
        /// delta.
        /// </summary>
        public void AutoPullRope(float delta) {
            var requiredLenght = Vector3.Distance(Position, next.Position);
            lenght = Mathf.Lerp(lenght, requiredLenght, delta);
        }

        /// <summary>
        /// A NaN x coordinate keeps the previously saved position.
        /// </summary>
        public void SaveLastValidPosition() {
            var pos = Position;
            LastLocalPosition = float.IsNaN(pos.x) ? LastLocalPosition : pos;
        }

        /// <summary>
        /// Clamps the locker against each neighbour's last saved position. Too far from previous
        /// only puts it on the sphere of radius previous.AvailableLenght around previous. Too far
        /// from next only puts it on the sphere of its own AvailableLenght around next. Too far
        /// from both freezes it at its own last saved position. For example, previous at the origin
        /// with 2 available and the locker at (3,0,0) gives (2,0,0).
        /// </summary>
        Vector3 ClosestValidPoint() {
            var pos = locker.position;
            var tooFarFromNext = next != null && Vector3.Distance(next.LastLocalPosition, pos) > AvailableLenght;
            var tooFarFromPrevious = previous != null && Vector3.Distance(previous.LastLocalPosition, pos) > previous.AvailableLenght;
            if (!tooFarFromNext && tooFarFromPrevious) {
                var normal = (pos - previous.LastLocalPosition).normalized;                
                return previous.LastLocalPosition + ((normal) * previous.AvailableLenght);                    
            } 
            if (tooFarFromNext && !tooFarFromPrevious) {
                var normal = (pos - next.LastLocalPosition).normalized;
                return next.LastLocalPosition + (normal * AvailableLenght);
            }

            if (tooFarFromNext && tooFarFromPrevious) {
                return LastLocalPosition; // FrozenPosition
            }
            return pos;
        }

    }
}
