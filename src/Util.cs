/*
 * Offers frame-rate independent stepping helpers and two small utilities. Each TimeLerpToward
 * overload moves a value toward a target by about speed × Time.deltaTime per call and lands
 * exactly on the target once the remaining gap fits within one step, so it never overshoots.
 */
using UnityEngine;

static class Util
{
    public static float TimeLerpToward(float currentValue, float targetValue, float speed)
    {
        float difference = targetValue - currentValue;
        float deltaValue = Time.deltaTime * speed;
        // Example: current 10, target 12, speed 180, deltaTime 0.016 gives a step of 2.88, which
        // covers the gap of 2, so the result is 12.
        if (Mathf.Abs(difference) <= deltaValue)
        {
            currentValue = targetValue;
        }
        else
        {
            float direction = difference > 0.0f ? 1.0f : -1.0f;

            currentValue += direction * deltaValue;
        }

        return currentValue;
    }

    public static Vector3 TimeLerpToward(Vector3 currentValue, Vector3 targetValue, float speed)
    {
        Vector3 difference = targetValue - currentValue;
        float deltaValue = Time.deltaTime * speed;
        // Compares squared lengths so that no square root is needed for the test.
        if (difference.sqrMagnitude <= deltaValue * deltaValue)
        {
            currentValue = targetValue;
        }
        else
        {
            currentValue += deltaValue * difference.normalized;
        }

        return currentValue;
    }

    public static Quaternion TimeLerpToward(Quaternion currentValue, Quaternion targetValue, float speed)
    {
        // Only the forward directions are compared, so a pure roll difference counts as zero
        // angle.
        Vector3 forward = Quaternion.Inverse(currentValue) * (targetValue * Vector3.forward);
        float angle = Vector3.Angle(Vector3.forward, forward);
        // Step of speed × deltaTime degrees as a fraction of the remaining angle; with no angle
        // left it lands on the target.
        float interpolationFactor = angle > 0 ? speed * Time.deltaTime / angle : 1;
        // Quaternion.Slerp clamps the factor to 1, so a step larger than the remaining angle lands
        // on the target.
        return Quaternion.Slerp(currentValue, targetValue, interpolationFactor);
    }

    public static float SelectFromThree(float first, float second, float defaultValue, bool useFirstPressed, bool useSecondPressed)
    {
        // Pressing both or neither returns defaultValue; a value is chosen only when exactly one
        // flag is set.
        if (useFirstPressed && !useSecondPressed)
        {
            return first;
        }
        else if (useSecondPressed && !useFirstPressed)
        {
            return second;
        }
        else
        {
            return defaultValue;
        }
    }

    /// <summary>
    /// Walks up parent links to the hierarchy root and returns the transform itself when it has no
    /// parent.
    /// </summary>
    public static Transform GetUltimateParent(this Transform transform)
    {
        Transform result = transform;

        while (result.parent != null)
        {
            result = result.parent;
        }

        return result;
    }
}
