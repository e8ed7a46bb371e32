using UnityEngine;

/// <summary>
/// The control points of a chain of cubic Bezier segments: 4, 7, 10 ... points.
/// </summary>
public class BezierPath : MonoBehaviour
{
    public Vector3[] points;

    const int samplesPerSegment = 20;

    /// <summary>
    /// t 0 is the first point, 1 the last; past either end, the end point.
    /// </summary>
    public Vector3 GetPositionByT(float t)
    {
        int segments = (points.Length - 1) / 3;
        float position = Mathf.Clamp01(t) * segments;
        int segment = Mathf.Min((int)position, segments - 1);
        int i = segment * 3;
        float u = position - segment;
        float v = 1 - u;

        return points[i] * (v * v * v) + points[i + 1] * (3 * v * v * u) + points[i + 2] * (3 * v * u * u) + points[i + 3] * (u * u * u);
    }

    /// <summary>
    /// The point distance along the curve, measured along a sampled polyline.
    /// </summary>
    public Vector3 GetPositionByDistance(float distance)
    {
        int samples = (points.Length - 1) / 3 * samplesPerSegment;
        Vector3 previous = points[0];

        for (int i = 1; i <= samples; i++)
        {
            Vector3 next = GetPositionByT((float)i / samples);
            float length = Vector3.Distance(previous, next);

            if (distance <= length)
            {
                return Vector3.Lerp(previous, next, distance / length);
            }

            distance -= length;
            previous = next;
        }

        return previous;
    }
}
