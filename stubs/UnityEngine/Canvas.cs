// Stand-in for Unity's UI core types in UnityEngine (Canvas, CanvasGroup, CanvasRenderer, RectTransformUtility, text enums, UIVertex): values are kept; nothing is drawn.
using System;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        [SerializeField] RenderMode m_renderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] Camera m_worldCamera;
        [SerializeField] int m_sortingOrder;
        [SerializeField] bool m_overrideSorting;

        public RenderMode renderMode
        {
            get => m_renderMode;
            set => m_renderMode = value;
        }

        public Camera worldCamera
        {
            get => m_worldCamera;
            set => m_worldCamera = value;
        }

        // the outermost canvas above this one (itself when it is the root)
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas canvas = t.GetComponent<Canvas>();
                    if (canvas)
                        root = canvas;
                }
                return root;
            }
        }

        // the screen area the canvas covers, in pixels
        public Rect pixelRect
        {
            get
            {
                Canvas root = rootCanvas;
                if (root.m_renderMode == RenderMode.ScreenSpaceCamera && root.m_worldCamera)
                    return root.m_worldCamera.pixelRect;
                return new Rect(0f, 0f, Screen.width, Screen.height);
            }
        }

        // canvases are never rebuilt here: there is nothing to bring up to date
        public static void ForceUpdateCanvases()
        {
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] float m_alpha = 1f;
        [SerializeField] bool m_interactable = true;
        [SerializeField] bool m_blocksRaycasts = true;
        [SerializeField] bool m_ignoreParentGroups;

        public float alpha
        {
            get => m_alpha;
            set => m_alpha = Mathf.Clamp01(value);
        }

        public bool interactable
        {
            get => m_interactable;
            set => m_interactable = value;
        }

        public bool ignoreParentGroups
        {
            get => m_ignoreParentGroups;
            set => m_ignoreParentGroups = value;
        }
    }

    // what a graphic would hand its mesh to; nothing is rendered here
    public sealed class CanvasRenderer : Component
    {
    }

    [Serializable]
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector4 uv0;

        public static UIVertex simpleVert = new UIVertex
        {
            position = Vector3.zero,
            color = new Color32(255, 255, 255, 255),
            uv0 = Vector4.zero
        };
    }

    // screen / rectangle conversions with plain maths: a null camera means a screen-space overlay canvas,
    // whose world units are screen pixels
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null)
                return new Vector2(worldPoint.x, worldPoint.y);
            return cam.WorldToScreenPoint(worldPoint);
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Vector3 origin;
            Vector3 direction;
            if (cam == null)
            {
                origin = new Vector3(screenPoint.x, screenPoint.y, -100f);
                direction = Vector3.forward;
            }
            else
            {
                Ray ray = cam.ScreenPointToRay(screenPoint);
                origin = ray.origin;
                direction = ray.direction;
            }
            // intersect the ray with the plane of the rectangle
            Vector3 normal = rect.rotation * Vector3.back;
            float denominator = Vector3.Dot(direction, normal);
            if (Mathf.Abs(denominator) < 1e-6f)
                return false;
            float distance = Vector3.Dot(rect.position - origin, normal) / denominator;
            if (distance < 0f)
                return false;
            worldPoint = origin + direction * distance;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 worldPoint))
                return false;
            localPoint = rect.InverseTransformPoint(worldPoint);
            return true;
        }
    }
}
