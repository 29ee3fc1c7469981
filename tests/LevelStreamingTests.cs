/*
 * Level streaming tests. In the first, triggers in the start level's scene load a level, unload it
 * and run Lua when the tagged player enters, and two requests for one bundle are served by a
 * single load. In the second, level recalculation is forced on every boot frame, and level and
 * area bounds are built from each scene's markers. Scene contents are set per build index before
 * boot, so the objects are there when the game loads those scenes.
 */
using System.Collections.Generic;
using JALVONEX.Events;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LevelStreamingTests
{
    static GameObject Child(GameObject root, System.Type component, Vector3 localPosition)
    {
        // Each child gets a box collider next to the given component, to act as a trigger or
        // marker. Its position is local to the scene root.
        var child = new GameObject(component.Name, typeof(BoxCollider2D), component);
        child.transform.parent = root.transform;
        child.transform.localPosition = localPosition;
        return child;
    }

    [Fact]
    public void LevelTriggersReactToThePlayerEntering()
    {
        var log = new List<string>();
        var loaded = new List<LevelID>();
        var unloaded = new List<LevelID>();
        GameBoot.Boot(beforeStart: () =>
        {
            // Captures log lines, so that the Lua print can be found later.
            Application.logMessageReceived += (condition, stack, type) => log.Add(condition);
            EventManager.Get().AddListener<LevelLoadedEvent>(e => loaded.Add(e.Level));
            EventManager.Get().AddListener<LevelUnLoadedEvent>(e => unloaded.Add(e.Level));
            SceneManager.SetSceneContent(2, scene =>
            {
                var root = new GameObject("RootObject");
                // The load trigger's LevelToUnLoad is set to Light_BrightForest, the level the
                // test then expects to load, at build index 3.
                Child(root, typeof(LoadLevelTrigger), new Vector3(10, 0)).GetComponent<LoadLevelTrigger>().LevelToUnLoad = LevelID.Light_BrightForest;
                Child(root, typeof(UnloadLevelTrigger), new Vector3(20, 0)).GetComponent<UnloadLevelTrigger>().LevelToUnLoad = LevelID.Light_BrightForest;
                Child(root, typeof(ExecuteLuaCodeTrigger), new Vector3(30, 0)).GetComponent<ExecuteLuaCodeTrigger>().LuaString = "Print('entered')";
            });
        });
        // The first load is the start level itself.
        GameBoot.RunUntil(() => loaded.Count == 1);
        var other = new GameObject("Other", typeof(Rigidbody2D), typeof(CircleCollider2D));
        var player = new GameObject("Player", typeof(Rigidbody2D), typeof(CircleCollider2D));
        player.tag = "Player";

        // A body without the Player tag does not set off the load.
        other.GetComponent<Rigidbody2D>().MovePosition(new Vector2(10, 0));
        GameBoot.Run(3);
        Assert.Null(DynamicSceneManager.Get().GetLoadedLevelData(LevelID.Light_BrightForest));
        player.GetComponent<Rigidbody2D>().MovePosition(new Vector2(10, 0));
        GameBoot.RunUntil(() => loaded.Count == 2);
        Assert.Equal(LevelID.Light_BrightForest, loaded[1]);
        Assert.True(SceneManager.GetSceneByBuildIndex(3).isLoaded);

        player.GetComponent<Rigidbody2D>().MovePosition(new Vector2(20, 0));
        GameBoot.RunUntil(() => unloaded.Count == 1);
        Assert.Equal(LevelID.Light_BrightForest, unloaded[0]);
        Assert.False(SceneManager.GetSceneByBuildIndex(3).isLoaded);
        Assert.Null(DynamicSceneManager.Get().GetLoadedLevelData(LevelID.Light_BrightForest));

        player.GetComponent<Rigidbody2D>().MovePosition(new Vector2(30, 0));
        // Lua output reaches the log with a "LUA: " prefix.
        GameBoot.RunUntil(() => log.Contains("LUA: entered"));

        // A second request for a bundle that is still loading waits for that one load.
        int bundleCallbacks = 0;
        // Both requests are made before any frame runs. Both callbacks must run, and no asset
        // bundle message may be logged.
        AssetManager.Get().TryLoadAssetBundleForLevel(LevelID.Dark_Fall, () => ++bundleCallbacks);
        AssetManager.Get().TryLoadAssetBundleForLevel(LevelID.Dark_Fall, () => ++bundleCallbacks);
        GameBoot.RunUntil(() => bundleCallbacks == 2);
        Assert.DoesNotContain(log, line => line.Contains("asset bundle"));
    }

    [Fact]
    public void RecalculateLevelAndAreaBoundsMergesMarkersPerArea()
    {
        GameBoot.Boot(beforeStart: () =>
        {
            // Level k (build index k + 2) ends 10 to the right of its root and is bounded by a
            // 10 x 5 rect k above its root, so the levels chain 10 apart.
            for (int k = 0; k < 12; ++k)
            {
                // A for loop variable is shared by every closure made in the loop, so each scene's
                // height is copied first.
                int height = k;
                SceneManager.SetSceneContent(k + 2, scene =>
                {
                    var root = new GameObject("RootObject");
                    Child(root, typeof(EndOfSceneMarker), new Vector3(10, 0));
                    Child(root, typeof(LevelBoundsMarker), new Vector3(0, height)).transform.localScale = new Vector3(10, 5, 1);
                });
            }
        }, eachFrame: core => core.m_RecalculateLevelsAndAreas = true);

        var camera = AssetManager.GetAssetData<AssetDataCamera>()._ParallaxLayerDictionary;
        // Worked: Light holds levels k 0 to 3, spanning x 0 to 40 and y from 100 + 0 to 100 + 3 +
        // 5, which gives (0, 100, 40, 8). Each next area is 40 further right and 4 higher.
        Assert.Equal(new Rect(0, 100, 40, 8), camera[AreaID.Light].generated_AreaBoundsForParallax);
        Assert.Equal(new Rect(40, 104, 40, 8), camera[AreaID.Dark].generated_AreaBoundsForParallax);
        Assert.Equal(new Rect(80, 108, 40, 8), camera[AreaID.Psychadelic].generated_AreaBoundsForParallax);
        // Psych_Heartbreak is the twelfth level, k 11, so its root is at x 110 and its bounds
        // start 11 above the root.
        var level = AssetManager.GetAssetData<AssetDataLevels>()._LevelDataDictionary[LevelID.Psych_Heartbreak];
        Assert.Equal(new Vector2(110, 100), level.generated_SceneRootWS);
        Assert.Equal(new Rect(110, 111, 10, 5), level.generated_SceneBoundsWS);
        // Its scene, build index 13, is measured but not left loaded.
        Assert.False(SceneManager.GetSceneByBuildIndex(13).isLoaded);
    }
}
