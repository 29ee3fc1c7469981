// Stand-in for Unity's rendering types (Material, Texture2D, Sprite, renderers, Camera, Canvas, Gizmos, Light2D): state only, nothing is drawn; not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Keeps the shader property values set on it; property names map to ids through Shader.PropertyToID.</summary>
    public class Material : Object
    {
        private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private readonly Dictionary<int, Color> m_Colors = new Dictionary<int, Color>();

        /// <summary>Stand-in's own: asset bundles create materials by name.</summary>
        public Material()
        {
        }

        public Material(Material source)
        {
            if (source == null)
            {
                return;
            }
            name = source.name;
            foreach (var pair in source.m_Floats)
            {
                m_Floats[pair.Key] = pair.Value;
            }
            foreach (var pair in source.m_Colors)
            {
                m_Colors[pair.Key] = pair.Value;
            }
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public void SetFloat(int nameID, float value)
        {
            m_Floats[nameID] = value;
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(Shader.PropertyToID(name), value);
        }

        public float GetFloat(int nameID)
        {
            float value;
            return m_Floats.TryGetValue(nameID, out value) ? value : 0f;
        }

        public float GetFloat(string name)
        {
            return GetFloat(Shader.PropertyToID(name));
        }

        public void SetColor(int nameID, Color value)
        {
            m_Colors[nameID] = value;
        }

        public void SetColor(string name, Color value)
        {
            SetColor(Shader.PropertyToID(name), value);
        }

        /// <summary>An unset property reads as zero (there is no shader to give a default).</summary>
        public Color GetColor(int nameID)
        {
            Color value;
            return m_Colors.TryGetValue(nameID, out value) ? value : default(Color);
        }

        public Color GetColor(string name)
        {
            return GetColor(Shader.PropertyToID(name));
        }
    }

    /// <summary>A placeholder texture: a size without pixels.</summary>
    public class Texture2D : Object
    {
        private static Texture2D s_WhiteTexture;
        private readonly int m_Width;
        private readonly int m_Height;

        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }

        /// <summary>One shared 4x4 texture, as Unity's.</summary>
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

        public int width
        {
            get { return m_Width; }
        }

        public int height
        {
            get { return m_Height; }
        }
    }

    /// <summary>
    /// A placeholder sprite: a named object without pixels. One made by <see cref="Create"/> knows its rectangle, pivot
    /// and pixels per unit and so its bounds; one from an asset bundle (name only) has empty bounds.
    /// </summary>
    public class Sprite : Object
    {
        private Texture2D m_Texture;
        private Rect m_Rect;
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        private float m_PixelsPerUnit = 100f;

        /// <summary><paramref name="pivot"/> is relative to the rectangle (0..1 on each axis).</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { m_Texture = texture, m_Rect = rect, m_Pivot = pivot, m_PixelsPerUnit = pixelsPerUnit };
        }

        /// <summary>Local bounds in world units: the rectangle's size over pixels per unit, placed around the pivot.</summary>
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

    /// <summary>
    /// Keeps its material like Unity: <see cref="sharedMaterial"/> is the assigned one; the first read of
    /// <see cref="material"/> replaces it with a copy owned by this renderer and returns that copy from then on.
    /// </summary>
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
        [SerializeField] private bool m_FlipY;
        [SerializeField] private Vector2 m_Size = Vector2.one;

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

        public bool flipY
        {
            get { return m_FlipY; }
            set { m_FlipY = value; }
        }

        public Vector2 size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }
    }

    /// <summary>Keeps its points and widths; draws nothing.</summary>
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

        /// <summary>Growing adds points at the origin; shrinking drops the last ones.</summary>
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

        public Vector3 GetPosition(int index)
        {
            return m_Positions[index];
        }
    }

    public class Camera : Behaviour
    {
        [SerializeField] private bool m_Orthographic;
        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private float m_Aspect = 16f / 9f;
        [SerializeField] private Color m_BackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);

        /// <summary>The first enabled camera on an active object tagged "MainCamera", or null.</summary>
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

        public bool orthographic
        {
            get { return m_Orthographic; }
            set { m_Orthographic = value; }
        }

        public float orthographicSize
        {
            get { return m_OrthographicSize; }
            set { m_OrthographicSize = value; }
        }

        /// <summary>Width over height; the screen is not rebuilt, so this is whatever was set (16:9 by default).</summary>
        public float aspect
        {
            get { return m_Aspect; }
            set { m_Aspect = value; }
        }

        public Color backgroundColor
        {
            get { return m_BackgroundColor; }
            set { m_BackgroundColor = value; }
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
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = Mathf.Clamp(value, 0f, 1f); }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public bool blocksRaycasts
        {
            get { return m_BlocksRaycasts; }
            set { m_BlocksRaycasts = value; }
        }
    }

    /// <summary>Editor-only drawing: keeps the colour, draws nothing.</summary>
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
            Parametric,
            Freeform,
            Sprite,
            Point,
            Global
        }

        [SerializeField] private LightType m_LightType = LightType.Point;
        [SerializeField] private float m_Intensity = 1f;
        [SerializeField] private Color m_Color = Color.white;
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

        public Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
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
