using UnityEngine;

namespace RalsaVik.Utils {
    public static class MathUtils {
        /// <summary>
        /// Angle between two vectors given a plane normal
        /// </summary>
        public static float SignedAngle(Vector3 a, Vector3 b, Vector3 normal) {
            // The result is in degrees within -180 to 180. It is positive when the cross product
            // of a and b points along normal. Mathf.Sign returns 1 for zero, so parallel vectors
            // give a positive angle.
            float angle = Vector3.Angle(a, b);
            float sign = Mathf.Sign(Vector3.Dot(Vector3.Cross(a, b), normal));
            return sign * angle;
        }

        /// <summary>
        /// Relative angle from another transform's OYZ plane to a third position
        /// </summary>
        public static float VerticalAngleTo(Transform pov, Vector3 pos) {
            // Both directions are flattened onto the horizontal plane, so only the yaw around
            // world up counts and the height of pos is ignored.
            Vector3 to = Vector3.ProjectOnPlane(pos - pov.position, Vector3.up);
            Vector3 refFwd = Vector3.ProjectOnPlane(pov.forward, Vector3.up);
            return MathUtils.SignedAngle(refFwd, to, Vector3.up);
        }


        /// <summary>
        /// Calculates a bezier point on a cubic function from a given set of four points
        /// </summary>
        public static Vector3 CalculateBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3) {
            // This is the Bernstein form. At t = 0.5 the weights are 0.125, 0.375, 0.375 and
            // 0.125.
            float u = 1 - t;
            float tt = t * t;
            float uu = u * u;
            float uuu = uu * u;
            float ttt = tt * t;

            Vector3 p = uuu * p0; //first term
            p += 3 * uu * t * p1; //second term
            p += 3 * u * tt * p2; //third term
            p += ttt * p3; //fourth term

            return p;
        }
    }
}
