using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Keeps the debug shapes that gameplay code draws, each tagged with the active scene's build
/// index as its layer. Screen-space text lasts one frame, the persistent shapes their tick count.
/// </summary>
public static class DebugDrawingInterface
{
    public enum ShapeType
    {
        SSText,
        WSText,
        Arrow,
        PointBox,
        Ray,
        CircleXY,
        Line,
        XYRect,
    }

    /// <summary>
    /// One kept drawing. Start is the position, start, middle, center or min corner; End is the
    /// end (of a ray: start + dir) or the max corner; Size is the box size, radius or arrow head
    /// line length.
    /// </summary>
    public class Shape
    {
        public ShapeType Type;
        public short Layer;
        public Color Color;
        public Vector3 Start;
        public Vector3 End;
        public float Size;
        public float Angle;
        public string Text;
        public int FontSize;
        public int TicksLeft;
        public bool OneFrame;
    }

    private static readonly List<Shape> s_Shapes = new List<Shape>();

    public static IReadOnlyList<Shape> Shapes => s_Shapes;

    /// <summary>
    /// Puts the render component on the main camera; the materials are for the renderer, which is
    /// not rebuilt.
    /// </summary>
    public static void Initialize(Material drawMaterialZTest, Material drawMaterialNoZTest)
    {
        s_Shapes.Clear();

        Camera camera = Camera.main;
        if (camera == null)
        {
            Debug.LogError("DebugDrawingInterface: no main camera to render on");
        }
        else if (camera.GetComponent<DebugDrawingRenderComponent>() == null)
        {
            camera.gameObject.AddComponent<DebugDrawingRenderComponent>();
        }
    }

    public static void Uninitialize()
    {
        Camera camera = Camera.main;
        if (camera != null && camera.GetComponent<DebugDrawingRenderComponent>() != null)
        {
            UnityEngine.Object.Destroy(camera.GetComponent<DebugDrawingRenderComponent>());
        }
        s_Shapes.Clear();
    }

    /// <summary>
    /// Counts the persistent shapes down by one tick and drops those that ran out.
    /// </summary>
    public static void Tick()
    {
        foreach (Shape shape in s_Shapes)
        {
            if (!shape.OneFrame)
            {
                shape.TicksLeft--;
            }
        }
        s_Shapes.RemoveAll(shape => !shape.OneFrame && shape.TicksLeft <= 0);
    }

    /// <summary>
    /// Drops the one-frame shapes; the render component calls it at the end of each frame.
    /// </summary>
    internal static void EndFrame()
    {
        s_Shapes.RemoveAll(shape => shape.OneFrame);
    }

    public static void DrawSSText(string text, Vector2 position, Color color, int fontSize)
    {
        Add(new Shape { Type = ShapeType.SSText, Text = text, Start = position, Color = color, FontSize = fontSize, OneFrame = true });
    }

    public static void DrawPersistentSSText(string text, Vector2 position, Color color, int tickCount, int fontSize)
    {
        Add(new Shape { Type = ShapeType.SSText, Text = text, Start = position, Color = color, TicksLeft = tickCount, FontSize = fontSize });
    }

    public static void DrawPersistentWSText(string text, Vector3 position, Color color, int tickCount)
    {
        Add(new Shape { Type = ShapeType.WSText, Text = text, Start = position, Color = color, TicksLeft = tickCount });
    }

    public static void DrawPersistentArrow(Vector3 start, Vector3 end, Color color, int tickCount, float lineLength, float angle)
    {
        Add(new Shape { Type = ShapeType.Arrow, Start = start, End = end, Color = color, TicksLeft = tickCount, Size = lineLength, Angle = angle });
    }

    public static void DrawPersistentPointBox(Vector3 middle, float size, Color color, int tickCount)
    {
        Add(new Shape { Type = ShapeType.PointBox, Start = middle, Size = size, Color = color, TicksLeft = tickCount });
    }

    public static void DrawPersistentRay(Vector3 start, Vector3 dir, Color color, int authorativeTickTillForceRemoval)
    {
        Add(new Shape { Type = ShapeType.Ray, Start = start, End = start + dir, Color = color, TicksLeft = authorativeTickTillForceRemoval });
    }

    public static void DrawPersistentCircleXY(Vector3 center, float radius, Color color, int tickCount)
    {
        Add(new Shape { Type = ShapeType.CircleXY, Start = center, Size = radius, Color = color, TicksLeft = tickCount });
    }

    public static void DrawPersistentLine(Vector3 start, Vector3 end, Color color, int tickCount)
    {
        Add(new Shape { Type = ShapeType.Line, Start = start, End = end, Color = color, TicksLeft = tickCount });
    }

    public static void DrawPersistentXYRect(Vector2 min, Vector2 size, Color color, int tickCount)
    {
        Add(new Shape { Type = ShapeType.XYRect, Start = min, End = min + size, Color = color, TicksLeft = tickCount });
    }

    private static void Add(Shape shape)
    {
        shape.Layer = (short)SceneManager.GetActiveScene().buildIndex;
        s_Shapes.Add(shape);
    }
}

/// <summary>
/// Sits on the main camera. Each frame while debug drawing is on, it hands the kept shapes that the
/// cull function does not cull to the renderer, then drops the one-frame shapes.
/// </summary>
public class DebugDrawingRenderComponent : MonoBehaviour
{
    private static Func<short, bool> s_CullFunction;

    private readonly List<DebugDrawingInterface.Shape> m_LastRenderedShapes = new List<DebugDrawingInterface.Shape>();

    /// <summary>
    /// What was handed to the renderer this frame; empty while debug drawing is off.
    /// </summary>
    public IReadOnlyList<DebugDrawingInterface.Shape> LastRenderedShapes => m_LastRenderedShapes;

    /// <summary>
    /// The function gets a shape's layer and returns true to cull it.
    /// </summary>
    public static void SetCullFunction(Func<short, bool> cullFunction)
    {
        s_CullFunction = cullFunction;
    }

    private void LateUpdate()
    {
        m_LastRenderedShapes.Clear();
        if (GameCore.Exists() && GameCore.Get().EnableDebugDrawing)
        {
            foreach (DebugDrawingInterface.Shape shape in DebugDrawingInterface.Shapes)
            {
                if (s_CullFunction == null || !s_CullFunction(shape.Layer))
                {
                    m_LastRenderedShapes.Add(shape);
                }
            }
        }
        DebugDrawingInterface.EndFrame();
    }
}
