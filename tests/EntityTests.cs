/*
 * Tests of gameplay objects on the test level: blobs popped by a dash and restored on death,
 * reset-plant spawners, the platform a dash can leave, and spirits carried to a totem. Boot adds
 * the objects through a callback and waits until the player is in gameplay. Walk and Dash drive
 * the player through the input's stick and buttons, and F reads or writes private fields by
 * reflection. Objects are placed relative to the player's spawn near x 0, so each one is met as
 * the player moves.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JALVONEX.Events;
using UnityEngine;
using Xunit;

public class EntityTests
{
    /// <summary>Reads a field, or sets it first when a value is given (serialized fields are engine data).</summary>
    internal static object F(object o, string field, object value = null)
    {
        // Searches public and non-public instance fields of the runtime type. Private fields of a
        // base class are not found, and an unknown name leaves f null, so the next use throws.
        var f = o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        // A null value means read only, so F cannot set a field to null.
        if (value != null)
        {
            f.SetValue(o, value);
        }
        return f.GetValue(o);
    }

    internal static PlayerController Boot(System.Action<GameObject> extra)
    {
        TestLevel.BootInto(extra: extra);
        var pm = PlayerManager.Get();
        // Waits until the controller has a state and the game state is Gameplay, so input sent
        // afterwards is acted on.
        GameBoot.RunUntil(() => pm.GetPlayerController()?.State != null && pm._GameState == PlayerManager.GameState.Gameplay);
        return pm.GetPlayerController();
    }

    internal static void Walk(PlayerController pc, float x)
    {
        var stick = GameCore.Get().GetInput().Player.StickDirection;
        // Pushes the stick fully toward x. Mathf.Sign returns 1 at zero distance, so a walk to the
        // current x goes right. The walk stops within 0.2 units, and RunUntil fails after 600
        // frames.
        stick.SetValue(new Vector2(Mathf.Sign(x - pc.transform.position.x), 0));
        GameBoot.RunUntil(() => Mathf.Abs(pc.transform.position.x - x) < 0.2f);
        stick.SetValue(Vector2.zero);
    }

    private static void Dash(PlayerController pc, Vector2 direction)
    {
        var input = GameCore.Get().GetInput().Player;
        input.StickDirection.SetValue(direction);
        // Dash is held for exactly one frame. The helper returns only once the player state is
        // Default again, so the dash is over before the next step.
        input.Dash.Press();
        GameBoot.Run(1);
        input.Dash.Release();
        input.StickDirection.SetValue(Vector2.zero);
        GameBoot.RunUntil(() => pc.State.GetState() == PlayerState.Default);
    }

    private static GameObject Thing(GameObject root, GameLayer layer, Vector2 at)
    {
        // A 0.6 x 0.6 box with a sprite renderer, whose sprite name the checks read, and an audio
        // source.
        var go = TestLevel.Box(root, "Thing", layer, at, new Vector2(0.6f, 0.6f));
        go.AddComponent<SpriteRenderer>().material = new Material();
        go.AddComponent<AudioSource>();
        return go;
    }

    /// <summary>
    /// Returns null when the renderer has no sprite.
    /// </summary>
    private static string Sprite(Component c) => c.GetComponent<SpriteRenderer>().sprite?.name;

    [Fact]
    public void DashPopsBlobsAsTemporaryChargeDeathBringsBackOnlyTheHiveNotDeactivatableAndMoversLoop()
    {
        // lone belongs to no listed hive, hived belongs to a deactivatable hive, and mover goes
        // back and forth 2 units to the right.
        BlobComponent lone = null, hived = null, mover = null;
        // An array, so that the boot callback can fill it in.
        var related = new GameObject[1];
        var pc = Boot(root =>
        {
            lone = Thing(root, GameLayer.Blob, new Vector2(1.2f, 0.5f)).AddComponent<BlobComponent>();
            hived = Thing(root, GameLayer.Blob, new Vector2(4, 0.5f)).AddComponent<BlobComponent>();
            mover = Thing(root, GameLayer.Blob, new Vector2(-3, 4)).AddComponent<BlobComponent>();
            F(mover, "m_BlobBehaviour", BlobBehaviour.BackAndForth);
            F(mover, "m_BehaviourTargetOffset", new Vector2(2, 0));
            related[0] = new GameObject("Related");
            related[0].SetActive(false);
            var hive = new GameObject("Hive").AddComponent<BlobHive>();
            hive.transform.parent = root.transform;
            F(hive, "m_Blobs", new List<BlobComponent> { hived });
            F(hive, "m_RelatedObjects", new List<GameObject>(related));
            // Only a hive marked like this keeps its blobs popped after a death.
            hive.Deactivatebale = true;
        });
        GameBoot.Run(20);
        // A blob listed in no hive gets a hive of its own, holding only itself and not
        // deactivatable.
        Assert.Equal(new[] { hived }, hived.ParentBlobHive.Blobs);
        Assert.Equal(new[] { lone }, lone.ParentBlobHive.Blobs);
        Assert.False(lone.ParentBlobHive.Deactivatebale);

        // No dash regain on ground here: only a popped blob gives the dash back.
        pc.RegainDash(PlayerController.RegainDashContext.Default, false);
        // Dashing right from x 0 hits lone at x 1.2 first. The popped blob shows its Popped
        // sprite, loses its collider, and gives the dash back as a temporary charge.
        Dash(pc, Vector2.right);
        Assert.Equal("Mockup_East_0_Popped", Sprite(lone));
        Assert.False(lone.GetComponent<Collider2D>().enabled);
        Assert.True(pc.DashAvailable);
        Assert.Equal(PlayerController.OthColorState.TemporaryCharge, F(pc, "m_OthColorState"));
        // The second dash reaches hived at x 4, which also switches on the hive's related object.
        Dash(pc, Vector2.right);
        Assert.Equal("Mockup_East_0_Popped", Sprite(hived));
        Assert.True(related[0].activeSelf);
        Assert.True(pc.DashAvailable);

        // The respawn brings back the lone blob's hive only; the deactivatable one stays popped.
        EventManager.Get().FireEvent(new PlayerDeathEvent());
        // After the death, the lone blob gets its Default sprite and its collider back. The
        // deactivatable hive keeps its blob popped and its related object on.
        GameBoot.RunUntil(() => Sprite(lone) == "Mockup_East_0_Default");
        Assert.True(lone.GetComponent<Collider2D>().enabled);
        Assert.Equal("Mockup_East_0_Popped", Sprite(hived));
        Assert.False(hived.GetComponent<Collider2D>().enabled);
        Assert.True(related[0].activeSelf);

        // Back at its start after the respawn, at the far end after half its loop time (2 / speed 1), back after all.
        Assert.Equal(new Vector3(-3, 4, 0), mover.transform.position);
        GameBoot.Run(60);
        // Checked to one decimal place, so a small frame drift is allowed.
        Assert.Equal(-1, mover.transform.position.x, 1);
        GameBoot.Run(60);
        Assert.Equal(-3, mover.transform.position.x, 1);
    }

    [Fact]
    public void SpawnersFirePlantsOnTheirPeriodThatEndAtTheirLifetimeOrOnAColliderAndRefillTheDash()
    {
        // toPlayer fires right toward the player with m_SpawnEvery 5. toWall fires right with a
        // 0.5 lifetime, which is raised to 10 at frame 100.
        ResetPlantSpawner toPlayer = null, toWall = null;
        var pc = Boot(root =>
        {
            toPlayer = Thing(root, GameLayer.ResetPlant, new Vector2(-4, 0.5f)).AddComponent<ResetPlantSpawner>();
            toPlayer.m_SpawnedObjectDirection = Vector2.right;
            toPlayer.m_SpawnEvery = 5;
            toWall = Thing(root, GameLayer.ResetPlant, new Vector2(1, 3)).AddComponent<ResetPlantSpawner>();
            toWall.m_SpawnedObjectDirection = Vector2.right;
            toWall.m_SpawnedObjectLifetime = 0.5f;
        });
        Assert.False(pc.DashAvailable);
        // For each plant it keeps the spawner (its parent when first seen), the first and last
        // frames it was seen, and its last position.
        var seen = new Dictionary<ResetPlantComponent, (Transform spawner, int first, int last, Vector3 at)>();
        for (int frame = 0; frame < 200; ++frame)
        {
            // Raising the lifetime mid-run lets the next wall plant fly until it meets the wall
            // instead of timing out.
            if (frame == 100)
            {
                toWall.m_SpawnedObjectLifetime = 10;
            }
            foreach (var plant in Object.FindObjectsOfType<ResetPlantComponent>())
            {
                // A plant's first sighting records its parent and frame. Later sightings keep
                // those and update the last frame and position, so at is where the plant was last
                // seen.
                seen[plant] = seen.TryGetValue(plant, out var s) ? (s.spawner, s.first, frame, plant.transform.position) : (plant.transform.parent, frame, frame, plant.transform.position);
            }
            GameBoot.Run(1);
        }
        var fromWall = seen.Values.Where(v => v.spawner == toWall.transform).OrderBy(v => v.first).ToList();
        // Two wall plants in 200 frames, 120 frames apart, with m_SpawnEvery left unset on this
        // spawner.
        Assert.Equal(2, fromWall.Count);
        Assert.Equal(120, fromWall[1].first - fromWall[0].first);
        // Lifetime 0.5 s: about 3 units at 0.1 a tick; lifetime 10 s: stopped by the wall's face at x 6.
        Assert.InRange(fromWall[0].at.x, 3.7f, 4.1f);
        Assert.InRange(fromWall[1].at.x, 5.8f, 6.1f);
        // Flying from x 1 to the wall face at 6 at 0.1 a tick takes about 50 frames.
        Assert.InRange(fromWall[1].last - fromWall[1].first, 45, 55);
        // Exactly one plant comes from the left spawner. It ends near x -1, where it meets the
        // player, and refills the dash as a temporary charge.
        var fromLeft = seen.Values.Single(v => v.spawner == toPlayer.transform);
        Assert.InRange(fromLeft.at.x, -1.1f, -0.8f);
        Assert.True(pc.DashAvailable);
        Assert.Equal(PlayerController.OthColorState.TemporaryCharge, F(pc, "m_OthColorState"));
        // By frame 200 no plant is left.
        Assert.Empty(Object.FindObjectsOfType<ResetPlantComponent>());
    }

    [Fact]
    public void PlatformDashLeavesAPlatformToStandOnUntilPlatformTimeTicksPass()
    {
        var pc = Boot(null);
        GameBoot.Run(20);
        // Turns on dash regain on ground contact, so the grounded player has a dash to spend.
        PlayerManager.SetRegainDashOnGroundContact(true);
        var platformKey = GameCore.Get().GetInput().Player.Platform;
        // Holding the platform key during the dash leaves one platform, drawn by a line renderer;
        // Single fails if there are none or several.
        platformKey.Press();
        Dash(pc, Vector2.right);
        platformKey.Release();
        var platform = Object.FindObjectsOfType<LineRenderer>().Single();
        Assert.Equal(AssetManager.GetAssetData<AssetDataPlayer>().PlatformMaterial, platform.sharedMaterial);
        Assert.Equal((int)GameLayer.Platform, platform.gameObject.layer);

        // Dropped from above, the player comes to stand on it until it is gone.
        GameBoot.Run(30);
        // The player is dropped at (1, 2), above the platform.
        pc.Rigidbody.MovePosition(new Vector2(1, 2));
        GameBoot.Run(40);
        Assert.Equal(1.05f, pc.transform.position.y, 2);
        Assert.True(pc.HasGroundContact);
        // Frames it is there, the dash's last one included.
        int ticks = 71;
        // !platform uses the engine object's null check, which turns true once the platform is
        // destroyed. ++ticks is never negative, so it only counts checks. The count has to equal
        // PlatformTime.
        GameBoot.RunUntil(() => !platform || ++ticks < 0);
        Assert.Equal<long>(AssetManager.GetAssetData<AssetDataPlayer>().PlatformTime, ticks);
        GameBoot.Run(40);
        // With the platform gone, the player falls to the ground at y 0.5.
        Assert.Equal(0.5f, pc.transform.position.y, 1);
    }

    [Fact]
    public void ThreeSpiritsCarriedToATotemCompleteItAndTurnOnDashRegain()
    {
        GameObject totem = null;
        var pc = Boot(root =>
        {
            for (int i = 0; i < 3; ++i)
            {
                // Spirits sit at x -2, -3.5 and -5, so walking to -5 passes all three.
                var spirit = Thing(root, GameLayer.Trigger, new Vector2(-2 - 1.5f * i, 0.5f));
                spirit.GetComponent<BoxCollider2D>().isTrigger = true;
                spirit.AddComponent<FallenSpiritComponent>();
            }
            totem = new GameObject("Totem");
            totem.transform.parent = root.transform;
            totem.transform.position = new Vector3(4, 1, 0);
            F(totem.AddComponent<TotemComponent>(), "m_TotemMaterial", new Material());
        });
        var pm = PlayerManager.Get();
        Walk(pc, -5);
        GameBoot.Run(120);
        // m_KeyRenderers holds the renderers of the carried spirits.
        var carried = (List<SpriteRenderer>)F(pc, "m_KeyRenderers");
        Assert.Equal(3, carried.Count);
        // Carried spirits circle close to the player, wherever they were picked up.
        Assert.All(carried, key => Assert.InRange((key.transform.position - pc.transform.position).magnitude, 0f, 1f));
        Assert.False(pm.RegainDashOnGroundContact);
        Walk(pc, -1);
        // The player stops at x -1, five units short of the totem at x 4. The test waits up to 400
        // frames for dash regain to turn on.
        GameBoot.RunUntil(() => pm.RegainDashOnGroundContact, 400);
        // The carried list is emptied, and the totem ends with three placed sprites.
        Assert.Empty(carried);
        Assert.True(pc.DashAvailable);
        Assert.Equal(3, ((List<SpriteRenderer>)F(totem.GetComponent<TotemComponent>(), "m_PlacedSpiritSprites")).Count);
    }
}
