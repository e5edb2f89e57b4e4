using UnityEngine;

public class AngularHelp
{
    /// <summary>
    /// Maps [low, hi] to [0, 1].
    /// </summary>
    public static float Scale(float input, float low, float hi)
    {
        float val = Mathf.Clamp(input, low, hi);
        return (val - low) / (hi - low);
    }

    /// <summary>
    /// Returns degrees to turn back into the window. With plusMinus 0.2 the window is [0.4, 0.6]:
    /// an input of 0.3 gives +36 and 0.7 gives -36.
    /// </summary>
    public static float CalcAdjustment(float input, float plusMinus)
    {
        // center is 0.5
        // plusminus is a number between 0 and 1 standing for the percent of the arc
        float halfAngleMin = (1f - plusMinus) / 2f;
        float halfAngleMax = halfAngleMin + plusMinus;
        if (input < halfAngleMin) // too far clockwise (right)
        {
            return (halfAngleMin - input) * 360f;
        }
        else if (input > halfAngleMax) // too far counterclockwise (left)
        {
            return (halfAngleMax - input) * 360f;
        }
        return 0f;
    }

    public static float ClampToCenterRange(float input, float range)
    {
        // center is 0.5
        // range is a number between 0 and 1 standing for the percent of the arc
        float halfAngleMin = (1f - range) / 2f; // 1->0 range -> 0
        float halfAngleMax = (1f - range) / 2f + range; // what's the arc of the available range
        return Mathf.Clamp(input, halfAngleMin, halfAngleMax);
    }

    /// <summary>
    /// range must be non-zero. With range 0.2 and input 0.6, the result is 0.1 / 0.2 = 0.5, times
    /// newMax.
    /// </summary>
    public static float ClampToCenterRangeAndScale(float input, float range, float newMax = 1f)
    {
        input = ClampToCenterRange(input, range);
        return (((input - 0.5f) / range) * newMax); // scale [0.4, 0.6] -> [-0.5, 0.5] -> [-1, 1]
    }
}
