// Stand-in for the Unity engine (UnityEngine): Camera with real projection maths against Screen; it draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        // every camera made, so that main and allCameras need no scene walk; dead ones are dropped as met
        static readonly List<Camera> s_cameras = new List<Camera>();

        [SerializeField] float m_fieldOfView = 60f;
        [SerializeField] float m_nearClipPlane = 0.3f;
        [SerializeField] float m_farClipPlane = 1000f;
        [SerializeField] bool m_orthographic;
        [SerializeField] float m_orthographicSize = 5f;
        [SerializeField] int m_cullingMask = -1;
        [SerializeField] Rect m_rect = new Rect(0f, 0f, 1f, 1f);
        [SerializeField] RenderTexture m_targetTexture;

        public Camera()
        {
            s_cameras.Add(this);
        }

        static IEnumerable<Camera> Live()
        {
            s_cameras.RemoveAll(c => c.m_destroyed || (c.m_gameObject != null && c.m_gameObject.m_destroyed));
            foreach (Camera camera in s_cameras.ToArray())
            {
                if (camera.isActiveAndEnabled)
                    yield return camera;
            }
        }

        // the first enabled camera tagged "MainCamera", else the first enabled camera
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera camera in Live())
                {
                    if (camera.CompareTag("MainCamera"))
                        return camera;
                    if (first == null)
                        first = camera;
                }
                return first;
            }
        }

        public static Camera[] allCameras => new List<Camera>(Live()).ToArray();

        public float fieldOfView
        {
            get => m_fieldOfView;
            set => m_fieldOfView = Mathf.Clamp(value, 1e-5f, 179f);
        }
        public float farClipPlane { get => m_farClipPlane; set => m_farClipPlane = value; }
        public bool orthographic { get => m_orthographic; set => m_orthographic = value; }
        public float orthographicSize { get => m_orthographicSize; set => m_orthographicSize = value; }
        public RenderTexture targetTexture { get => m_targetTexture; set => m_targetTexture = value; }

        // the viewport, normalised to the render target
        public Rect rect { get => m_rect; set => m_rect = value; }

        int targetWidth => m_targetTexture != null ? m_targetTexture.width : Screen.width;
        int targetHeight => m_targetTexture != null ? m_targetTexture.height : Screen.height;

        public Rect pixelRect
        {
            get => new Rect(m_rect.x * targetWidth, m_rect.y * targetHeight, m_rect.width * targetWidth, m_rect.height * targetHeight);
            set => m_rect = new Rect(value.x / targetWidth, value.y / targetHeight, value.width / targetWidth, value.height / targetHeight);
        }

        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        public float aspect => pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight;

        public void Render()
        {
        }

        // half the height and width of the view at one unit of depth (perspective) or in units (orthographic)
        Vector2 HalfExtents(float distance)
        {
            float halfHeight = m_orthographic ? m_orthographicSize : Mathf.Tan(m_fieldOfView * 0.5f * Mathf.Deg2Rad) * distance;
            return new Vector2(halfHeight * aspect, halfHeight);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfExtents(m_orthographic ? 1f : local.z);
            if (half.x == 0f || half.y == 0f)
                return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(0.5f + 0.5f * local.x / half.x, 0.5f + 0.5f * local.y / half.y, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtents(m_orthographic ? 1f : position.z);
            var local = new Vector3((position.x - 0.5f) * 2f * half.x, (position.y - 0.5f) * 2f * half.y, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            float x = r.width == 0f ? 0f : (position.x - r.x) / r.width;
            float y = r.height == 0f ? 0f : (position.y - r.y) / r.height;
            return new Vector3(x, y, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            if (m_orthographic)
                return new Ray(ViewportToWorldPoint(new Vector3(position.x, position.y, m_nearClipPlane)), transform.forward);
            Vector3 onNear = ViewportToWorldPoint(new Vector3(position.x, position.y, m_nearClipPlane));
            return new Ray(onNear, (onNear - transform.position).normalized);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }
    }
}
