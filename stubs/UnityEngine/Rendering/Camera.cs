// Stand-in for the engine's Camera: keeps its settings and maps points between world, viewport and screen with the real perspective projection from its transform; draws nothing.
namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        float m_FieldOfView = 60f;
        float m_NearClipPlane = 0.3f;
        float m_Aspect = -1f;
        Color m_BackgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;

        // The first enabled camera tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>())
                    if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
        public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }
        public CameraClearFlags clearFlags { get { return m_ClearFlags; } set { m_ClearFlags = value; } }

        // The camera draws to the whole screen.
        public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }

        // Width over height of the view, unless set.
        public float aspect
        {
            get { if (m_Aspect > 0f) return m_Aspect; var r = pixelRect; return r.height > 0f ? r.width / r.height : 1f; }
            set { m_Aspect = value; }
        }

        // Half the view's height and width at the given distance.
        Vector2 HalfExtents(float depth)
        {
            float h = Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad) * depth;
            return new Vector2(h * aspect, h);
        }

        /// <summary>
        /// Projects with perspective only and over the whole screen; in Unity a camera can also be
        /// orthographic and can draw into a part of the screen set by its viewport rect, which this
        /// stub has neither of.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var t = transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
            Vector2 half = HalfExtents(local.z);
            return new Vector3(0.5f + 0.5f * local.x / half.x, 0.5f + 0.5f * local.y / half.y, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var t = transform;
            Vector2 half = HalfExtents(position.z);
            var local = new Vector3((2f * position.x - 1f) * half.x, (2f * position.y - 1f) * half.y, position.z);
            return t.position + t.rotation * local;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

        // From the near plane, away from the camera's eye.
        public Ray ViewportPointToRay(Vector3 position)
        {
            var t = transform;
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
            return new Ray(origin, origin - t.position);
        }

        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
    }
}
