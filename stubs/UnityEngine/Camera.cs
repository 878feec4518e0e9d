// Stand-in for the engine: a perspective camera looking along its transform's +Z, sized by Screen.
using System;

namespace UnityEngine
{
    /// <summary>Perspective projection from fieldOfView (vertical degrees) and its viewport rect on the screen.</summary>
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60.0f;
        private const float nearClipPlane = 0.3f;
        /// <summary>Viewport rect in screen fractions.</summary>
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);

        private float pixelX { get { return rect.x * Screen.width; } }
        private float pixelY { get { return rect.y * Screen.height; } }
        private float pixelWidth { get { return rect.width * Screen.width; } }
        private float pixelHeight { get { return rect.height * Screen.height; } }
        private float tanHalfFov { get { return (float)Math.Tan(fieldOfView * Math.PI / 360.0); } }

        /// <summary>Ray from the near plane through a screen pixel.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 v = ScreenToViewportPoint(position);
            float ty = tanHalfFov, tx = ty * pixelWidth / pixelHeight;
            Vector3 dir = transform.rotation * new Vector3((v.x * 2 - 1) * tx, (v.y * 2 - 1) * ty, 1);
            return new Ray(transform.position + dir * nearClipPlane, dir.normalized);
        }

        /// <summary>Screen pixel of a world point; z is its depth along the view direction.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float ty = tanHalfFov, tx = ty * pixelWidth / pixelHeight;
            return new Vector3(pixelX + (l.x / (l.z * tx) * 0.5f + 0.5f) * pixelWidth, pixelY + (l.y / (l.z * ty) * 0.5f + 0.5f) * pixelHeight, l.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3(pixelX + position.x * pixelWidth, pixelY + position.y * pixelHeight, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            return new Vector3((position.x - pixelX) / pixelWidth, (position.y - pixelY) / pixelHeight, position.z);
        }
    }
}
