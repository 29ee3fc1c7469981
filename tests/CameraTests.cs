using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Shape = DebugDrawingInterface.ShapeType;

/// <summary>
/// The camera, the anchor zones, the parallax layers and the debug drawings on a booted game in
/// the test level; the player is frozen and placed by hand, so only the camera moves on its own.
/// </summary>
public class CameraTests
{
    static Vector3 Cam => Camera.main.transform.position;
    static float Size => Camera.main.orthographicSize;

    /// <summary>
    /// Boots into the test level's spawn point 0 (x 0, y 1) and freezes the player there.
    /// </summary>
    static PlayerController Boot(System.Action<GameObject> extra = null)
    {
        TestLevel.BootInto(extra: extra);
        GameBoot.RunUntil(() => PlayerManager.Get()?.GetPlayerController() != null);
        CheatManager.SetFreezePlayer(true);
        GameBoot.Run(2);
        return PlayerManager.Get().GetPlayerController();
    }

    static void Set(object o, string field, object value)
    {
        o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);
    }

    [Fact]
    public void CameraFollowsEntersZonesShakesAndZooms()
    {
        // A zone right of the ground: inner box 30 x 12 around (40, 1), zoom 2, one edge collider.
        CameraAnchorZone zone = null;
        BoxCollider2D edge = null;
        var player = Boot(root =>
        {
            var inner = TestLevel.Box(root, "Zone", GameLayer.Trigger, new Vector2(40, 1), new Vector2(30, 12));
            edge = TestLevel.Box(inner, "Edge", GameLayer.Camera, new Vector2(25, 1), new Vector2(1, 12)).GetComponent<BoxCollider2D>();
            zone = inner.AddComponent<CameraAnchorZone>();
            Set(zone, "m_ColliderInnerZone", inner.GetComponent<BoxCollider2D>());
            Set(zone, "m_CameraColliderLeft", edge);
            Set(zone, "m_CameraZoom", 2f);
        });
        Transform p = player.transform;
        Assert.Equal((Vector2)p.position, (Vector2)Cam);
        Assert.Equal(6f, Size);
        Assert.False(edge.enabled);

        // The view is 12 x 21.3 at zoom 1, so the threshold box is 2.13 wide: half a unit stays inside.
        Vector3 start = Cam;
        p.position += new Vector3(0.5f, 0, 0);
        GameBoot.Run(30);
        Assert.Equal(start, Cam);
        for (int i = 0; i < 60; ++i)
        {
            p.position += new Vector3(0.2f, 0, 0);
            GameBoot.Run(1);
            Assert.True(Cam.x <= p.position.x && Cam.x >= p.position.x - 2f, $"tick {i}: camera {Cam.x} player {p.position.x}");
        }
        Assert.Equal(start.y, Cam.y);

        // In the zone the target is the player clamped to the zone's outer box (40 +- 14.67, 1 +- 5).
        p.position = new Vector3(54.9f, 6.5f, 0);
        GameBoot.Run(1);
        Assert.True(edge.enabled);
        Vector2 target = zone.GetTargetCameraPosition(CameraManager.GetCameraColliderSize_StaticValue(), p.position);
        Assert.Equal(54.667f, target.x, 3);
        Assert.Equal(6f, target.y, 3);
        GameBoot.RunUntil(() => (Vector2)Cam == target, 400);
        Assert.Equal(3f, Size);

        // Trauma shakes the resting camera and decays by 0.05 a tick.
        CameraManager.Get().AddTrauma(0.5f);
        GameBoot.Run(1);
        Assert.NotEqual(target, (Vector2)Cam);
        GameBoot.Run(10);
        Assert.Equal(target, (Vector2)Cam);

        p.position = new Vector3(80, 1, 0);
        GameBoot.Run(61);
        Assert.False(edge.enabled);
        Assert.Equal(6f, Size);

        Assert.Equal(1f, CameraManager.Get().ZoomTo(2f, 0.5f));
        GameBoot.Run(29);
        Assert.True(Size > 3f);
        GameBoot.Run(1);
        Assert.Equal(3f, Size);
    }

    [Fact]
    public void ParallaxLayersSpanEachArea()
    {
        var player = Boot();
        var areas = AssetManager.GetAssetData<AssetDataCamera>()._ParallaxLayerDictionary;
        var layers = Object.FindObjectsOfType<SpriteRenderer>().Where(r => r.name.StartsWith("ParallaxLayer")).ToList();
        Assert.Equal(2, layers.Count);
        for (int a = 0; a < 3; ++a)
        {
            var bounds = new Rect(a * 1000 - 100, -50, 300, 100);
            areas[(AreaID)a].generated_AreaBoundsForParallax = bounds;
            player.transform.position = bounds.center;
            // Half the view (21.33 x 12): the camera goes from the bounds' min corner to the max corner.
            var half = new Vector2(32f / 3f, 6f);
            CameraManager.Get().FocusCameraOn(bounds.min + half);
            GameBoot.Run(1);
            // Each layer touches the bounds' min edges, then their max edges, and moves less than the camera.
            var low = layers.Select(l => (Vector2)l.transform.position).ToList();
            foreach (var l in layers)
            {
                Assert.StartsWith(((AreaID)a).ToString(), l.sprite.name);
                Assert.Equal(bounds.min, (Vector2)(l.transform.position - l.transform.localScale / 2));
            }
            CameraManager.Get().FocusCameraOn(bounds.max - half);
            GameBoot.Run(1);
            for (int i = 0; i < 2; ++i)
            {
                var l = layers[i];
                Assert.Equal(bounds.max, (Vector2)(l.transform.position + l.transform.localScale / 2));
                Vector2 moved = (Vector2)l.transform.position - low[i];
                Assert.True(moved.x > 0 && moved.x < bounds.width - 2 * half.x && moved.y > 0 && moved.y < bounds.height - 2 * half.y);
            }
        }
    }

    [Fact]
    public void DebugDrawingsAgeAreCulledAndShowTheGroundCheck()
    {
        Boot();
        var rendered = Camera.main.GetComponent<DebugDrawingRenderComponent>().LastRenderedShapes;
        // Kept but not handed on while debug drawing is off; End turns it on.
        DebugDrawingInterface.DrawPersistentCircleXY(Vector3.zero, 1, Color.red, 100);
        GameBoot.Run(1);
        Assert.Single(DebugDrawingInterface.Shapes);
        Assert.Empty(rendered);

        Input.PressKey(KeyCode.End);
        GameBoot.Run(1);
        Assert.Single(rendered);

        // A 3-tick line shows for ticks 1 and 2, the text one frame; the line tagged for the level
        // scene is kept but culled, as the meta scene is the active one.
        DebugDrawingInterface.DrawPersistentLine(Vector3.zero, Vector3.one, Color.red, 3);
        DebugDrawingInterface.DrawSSText("x", Vector2.zero, Color.red, 10);
        var level = SceneContext.LevelContext(LevelID.Light_BrightForest);
        DebugDrawingInterface.DrawPersistentLine(Vector3.zero, Vector3.one, Color.red, 100);
        level.Unset();
        GameBoot.Run(1);
        Assert.Equal(new[] { Shape.CircleXY, Shape.Line, Shape.SSText }, rendered.Select(s => s.Type));
        Assert.Equal(3, DebugDrawingInterface.Shapes.Count);
        GameBoot.Run(1);
        Assert.Equal(2, rendered.Count);
        GameBoot.Run(1);
        Assert.Single(rendered);

        LuaInterface.RunScriptString("SetDrawPlayerGroundCheck(true)");
        GameBoot.Run(1);
        Assert.Contains(rendered, s => s.Type == Shape.Arrow);
    }
}
