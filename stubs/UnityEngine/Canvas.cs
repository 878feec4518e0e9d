// Stand-in for the engine: screen-space UI layout (canvas, canvas group, rect transforms, sprites).
namespace UnityEngine
{
    /// <summary>Root of a UI hierarchy. worldCamera may be null (overlay).</summary>
    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }

        /// <summary>UI rectangles are read live in the stand-in, so there is nothing to bring up to date.</summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    /// <summary>Alpha shared by a UI subtree.</summary>
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1.0f;
    }

    /// <summary>A UI transform: its world position is its centre in screen pixels (origin bottom-left) and
    /// sizeDelta its size.</summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        /// <summary>The rectangle in local space, centred on the pivot.</summary>
        public Rect rect { get { return new Rect(-sizeDelta.x * 0.5f, -sizeDelta.y * 0.5f, sizeDelta.x, sizeDelta.y); } }

        /// <summary>Whether a screen point lies inside position.xy ± sizeDelta / 2.</summary>
        internal bool containsScreenPoint(Vector2 point)
        {
            Vector3 p = position;
            return System.Math.Abs(point.x - p.x) <= sizeDelta.x * 0.5f && System.Math.Abs(point.y - p.y) <= sizeDelta.y * 0.5f;
        }
    }

    /// <summary>Conversions between screen points and UI rectangles.</summary>
    public static class RectTransformUtility
    {
        /// <summary>The screen point of a world point: through cam, or (x, y) for a null camera (overlay UI).</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            Vector3 screen = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(screen.x, screen.y);
        }

        /// <summary>A screen point in rect's local space. UI lives in screen space in the stand-in, so the camera
        /// is not needed; always true.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 local = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            localPoint = new Vector2(local.x, local.y);
            return true;
        }
    }

    /// <summary>An image asset (a blank placeholder in the stand-in).</summary>
    public class Sprite : Object
    {
    }
}
