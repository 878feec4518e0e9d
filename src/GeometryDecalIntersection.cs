using UnityEngine;

public partial class GeometryDecal {

    /// <summary>
    /// Intersects segments a0-a1 and b0-b1 on the XZ plane; the result's y is interpolated along
    /// a0-a1. Parallel segments, and touches at an end of either segment, give false: such points
    /// are already added as a triangle vertex inside the cube or a quad corner inside the triangle.
    /// </summary>
    private static bool LineIntersectionIgnoreY(Vector3 a0, Vector3 a1, Vector3 b0, Vector3 b1, out Vector3 intersection) {
        intersection = Vector3.zero;
        float dax = a1.x - a0.x; float daz = a1.z - a0.z;
        float dbx = b1.x - b0.x; float dbz = b1.z - b0.z;
        float denominator = dax * dbz - daz * dbx;
        if (denominator == 0.0f)
            return false;
        float ex = b0.x - a0.x; float ez = b0.z - a0.z;
        // Position along each segment, 0 at its start and 1 at its end.
        float t = (ex * dbz - ez * dbx) / denominator;
        float u = (ex * daz - ez * dax) / denominator;
        if (t <= 0.0f || t >= 1.0f || u <= 0.0f || u >= 1.0f)
            return false;
        intersection = new Vector3(a0.x + dax * t, a0.y + (a1.y - a0.y) * t, a0.z + daz * t);
        return true;
    }

}
