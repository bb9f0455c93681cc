/*
 * Projectile helpers under Unity's gravity. CalculateBestThrowSpeed returns the launch velocity
 * that covers a displacement in a given time. CalculateAngle returns a unit launch direction for a
 * fixed speed, choosing the high or low solution.
 */
using UnityEngine;

public class Trajectory {

    public static Vector3 CalculateBestThrowSpeed(Vector3 toTarget, float timeToTarget) {
        Vector3 toTargetXZ = toTarget;
        toTargetXZ.y = 0;

        float y = toTarget.y;
        float xz = toTargetXZ.magnitude;

        float t = timeToTarget;
        // From y = v0y·t − g·t²/2; y 0, t 2 and g 9.81 give v0y 9.81.
        float v0y = y / t + 0.5f * Physics.gravity.magnitude * t;
        float v0xz = xz / t;

        Vector3 result = toTargetXZ.normalized;
        result *= v0xz;
        result.y = v0y;

        return result;
    }

    public static Vector3 CalculateAngle(Vector3 startPoint, Vector3 targetPoint, float v, PreferredTrajectory preferredTrajectory) {
        float v2 = v * v;
        float v4 = v2 * v2;
        float gravity = Mathf.Abs(Physics.gravity.y);
        float deltaHeight = targetPoint.y - startPoint.y;
        Vector3 toTarget = targetPoint - startPoint;

        toTarget.y = 0;

        float x2 = toTarget.magnitude * toTarget.magnitude;
        float x = toTarget.magnitude;

        // Discriminant of the launch-angle equation; when the speed cannot reach the target it is
        // negative, Sqrt returns NaN and both angles fall back to 45°.
        float count = Mathf.Sqrt(v4 - gravity * ((gravity * x2) + (2 * (deltaHeight) * v2)));
        float angle1 = (v2 + count) / (gravity * x);
        float angle2 = (v2 - count) / (gravity * x);

        float angleA = Mathf.Atan(angle1);
        float angleB = Mathf.Atan(angle2);

        if (float.IsNaN(angleA))
            angleA = Mathf.PI / 4;

        if (float.IsNaN(angleB))
            angleB = Mathf.PI / 4;

        float angle;

        if (preferredTrajectory == PreferredTrajectory.HIGH)
            angle = Mathf.Max(angleA, angleB);
        else
            angle = Mathf.Min(angleA, angleB);

        // A zero horizontal distance, with the target straight above or below, makes this division
        // produce NaN components.
        Vector3 direction = toTarget / x;
        // The tangent turns the angle into rise per unit of horizontal direction before
        // normalizing.
        float height = Mathf.Tan(angle);

        Vector3 result = direction;
        result.y = height;

        result.Normalize();

        return result;
    }
}
