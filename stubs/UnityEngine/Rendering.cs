// Stand-in for Unity's rendering types (Material, Texture2D, Sprite, renderers, Camera, Canvas, Gizmos, Light2D): state only, nothing is drawn; not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
    // Drops the shader property values set on it (nothing reads them back).
    public class Material : Object
    {
        // Stand-in's own: asset bundles create materials by name.
        public Material()
        {
        }

        public Material(Material source)
        {
            if (source != null)
            {
                name = source.name;
            }
        }

        public void SetFloat(int nameID, float value)
        {
        }

        public void SetColor(int nameID, Color value)
        {
        }

        public void SetColor(string name, Color value)
        {
            SetColor(Shader.PropertyToID(name), value);
        }
    }

    // A placeholder texture: no size, no pixels.
    public class Texture2D : Object
    {
        private static Texture2D s_WhiteTexture;

        public Texture2D(int width, int height)
        {
        }

        // One shared texture, as Unity's.
        public static Texture2D whiteTexture
        {
            get
            {
                if (s_WhiteTexture == null)
                {
                    s_WhiteTexture = new Texture2D(4, 4) { name = "UnityWhite" };
                }
                return s_WhiteTexture;
            }
        }
    }

    // A placeholder sprite: a named object without pixels. One made by Create knows its rectangle, pivot and pixels
    // per unit and so its bounds; one from an asset bundle (name only) has empty bounds.
    public class Sprite : Object
    {
        private Rect m_Rect;
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        private float m_PixelsPerUnit = 100f;

        // The pivot is relative to the rectangle (0..1 on each axis).
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { m_Rect = rect, m_Pivot = pivot, m_PixelsPerUnit = pixelsPerUnit };
        }

        // Local bounds in world units: the rectangle's size over pixels per unit, placed around the pivot.
        public Bounds bounds
        {
            get
            {
                float ppu = m_PixelsPerUnit > 0f ? m_PixelsPerUnit : 1f;
                var size = new Vector3(m_Rect.width / ppu, m_Rect.height / ppu, 0f);
                var center = new Vector3((0.5f - m_Pivot.x) * size.x, (0.5f - m_Pivot.y) * size.y, 0f);
                return new Bounds(center, size);
            }
        }
    }

    // Keeps its material like Unity: sharedMaterial is the assigned one; the first read of material replaces it with
    // a copy owned by this renderer and returns that copy from then on.
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material m_Material;
        [SerializeField] private string m_SortingLayerName = "Default";
        [SerializeField] private int m_SortingOrder;
        private bool m_OwnsMaterial;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public Material sharedMaterial
        {
            get { return m_Material; }
            set { m_Material = value; m_OwnsMaterial = false; }
        }

        public Material material
        {
            get
            {
                if (!m_OwnsMaterial && m_Material != null)
                {
                    m_Material = new Material(m_Material) { name = m_Material.name + " (Instance)" };
                    m_OwnsMaterial = true;
                }
                return m_Material;
            }
            set { sharedMaterial = value; }
        }

        public string sortingLayerName
        {
            get { return m_SortingLayerName; }
            set { m_SortingLayerName = value; }
        }

        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_FlipX;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public bool flipX
        {
            get { return m_FlipX; }
            set { m_FlipX = value; }
        }
    }

    // Keeps its points and widths; draws nothing.
    public class LineRenderer : Renderer
    {
        [SerializeField] private List<Vector3> m_Positions = new List<Vector3>();
        [SerializeField] private float m_StartWidth = 1f;
        [SerializeField] private float m_EndWidth = 1f;

        public float startWidth
        {
            get { return m_StartWidth; }
            set { m_StartWidth = value; }
        }

        public float endWidth
        {
            get { return m_EndWidth; }
            set { m_EndWidth = value; }
        }

        // Growing adds points at the origin; shrinking drops the last ones.
        public int positionCount
        {
            get { return m_Positions.Count; }
            set
            {
                int count = System.Math.Max(0, value);
                while (m_Positions.Count < count)
                {
                    m_Positions.Add(new Vector3(0f, 0f, 0f));
                }
                if (m_Positions.Count > count)
                {
                    m_Positions.RemoveRange(count, m_Positions.Count - count);
                }
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            m_Positions[index] = position;
        }
    }

    public class Camera : Behaviour
    {
        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private float m_Aspect = 16f / 9f;

        // The first enabled camera on an active object tagged "MainCamera", or null.
        public static Camera main
        {
            get
            {
                foreach (var camera in FindObjectsOfType<Camera>())
                {
                    if (camera != null && camera.isActiveAndEnabled && camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public float orthographicSize
        {
            get { return m_OrthographicSize; }
            set { m_OrthographicSize = value; }
        }

        // Width over height; the screen is not rebuilt, so this is whatever was set (16:9 by default).
        public float aspect
        {
            get { return m_Aspect; }
            set { m_Aspect = value; }
        }
    }

    public class Canvas : Behaviour
    {
        [SerializeField] private Camera m_Camera;

        public Camera worldCamera
        {
            get { return m_Camera; }
            set { m_Camera = value; }
        }
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = Mathf.Clamp(value, 0f, 1f); }
        }
    }

    // Editor-only drawing: keeps the colour, draws nothing.
    public static class Gizmos
    {
        private static Color s_Color = Color.white;

        public static Color color
        {
            get { return s_Color; }
            set { s_Color = value; }
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }
    }
}

namespace UnityEngine.Experimental.Rendering.LWRP
{
    public class Light2D : Behaviour
    {
        public enum LightType
        {
            Point = 3,
        }

        [SerializeField] private LightType m_LightType = LightType.Point;
        [SerializeField] private float m_Intensity = 1f;
        [SerializeField] private float m_PointLightOuterRadius = 1f;
        [SerializeField] private float m_PointLightInnerRadius;

        public LightType lightType
        {
            get { return m_LightType; }
            set { m_LightType = value; }
        }

        public float intensity
        {
            get { return m_Intensity; }
            set { m_Intensity = value; }
        }

        public float pointLightOuterRadius
        {
            get { return m_PointLightOuterRadius; }
            set { m_PointLightOuterRadius = value; }
        }

        public float pointLightInnerRadius
        {
            get { return m_PointLightInnerRadius; }
            set { m_PointLightInnerRadius = value; }
        }
    }
}

// Namespaces the game imports without using anything from them.
namespace UnityEngine.UI
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.UIElements
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.Rendering.LWRP
{
    internal static class NamespacePlaceholder
    {
    }
}
