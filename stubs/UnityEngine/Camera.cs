// Stand-in for the Unity engine: Camera, with the real screen/viewport/world conversions (orthographic and perspective).
using System;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5f;
        [SerializeField] float m_FieldOfView = 60f;
        [SerializeField] float m_NearClipPlane = 0.3f;
        [SerializeField] float m_FarClipPlane = 1000f;
        [SerializeField] float m_Depth;
        [SerializeField] Color m_BackgroundColor = new Color(0.192f, 0.302f, 0.475f, 0f);
        [NonSerialized] float m_Aspect;

        // The first live, active and enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.liveObjects())
                {
                    if (!go.activeInHierarchy || go.tag != "MainCamera") continue;
                    foreach (Component c in go.m_components)
                    {
                        Camera cam = c as Camera;
                        if (cam != null && !cam.m_destroyed && cam.enabled) return cam;
                    }
                }
                return null;
            }
        }

        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
        public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
        public float depth { get { return m_Depth; } set { m_Depth = value; } }
        public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }

        // Width over height of the screen, unless set.
        public float aspect
        {
            get { return m_Aspect > 0 ? m_Aspect : (float)pixelWidth / pixelHeight; }
            set { m_Aspect = value; }
        }

        public void ResetAspect() { m_Aspect = 0; }

        /// <summary>
        /// Always the full screen in this stub; Unity gives the width and height of the camera's
        /// viewport rect in pixels, which can be smaller.
        /// </summary>
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public Rect pixelRect { get { return new Rect(0, 0, pixelWidth, pixelHeight); } }

        // Half the height and half the width of the view at a distance in front of the camera.
        float halfHeight(float distance)
        {
            return m_Orthographic ? m_OrthographicSize : distance * Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float h = pixelHeight, w = pixelWidth;
            float half = halfHeight(position.z);
            float unitsPerPixel = 2f * half / h;
            Vector3 local = new Vector3((position.x - w * 0.5f) * unitsPerPixel * (aspect * h / w),
                                        (position.y - h * 0.5f) * unitsPerPixel, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            float h = pixelHeight, w = pixelWidth;
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float half = halfHeight(local.z);
            if (half == 0) return new Vector3(w * 0.5f, h * 0.5f, local.z);
            float pixelsPerUnit = h / (2f * half);
            return new Vector3(local.x * pixelsPerUnit / (aspect * h / w) + w * 0.5f, local.y * pixelsPerUnit + h * 0.5f, local.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 s = WorldToScreenPoint(position);
            return new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            return ScreenToWorldPoint(new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z));
        }

        // The ray starts on the near plane; an orthographic one goes straight ahead, a perspective one from the eye.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
            Vector3 direction = m_Orthographic ? transform.forward : origin - transform.position;
            return new Ray(origin, direction);
        }
    }
}
