/*
 * Boots a fresh game and checks its start-up. A per-frame hook records the first frame in which
 * each manager exists. The test then asserts that the two core managers come before the rest, that
 * the asset data is loaded, that the menu scene and build index 2 are up, and that the first level
 * load is the intro at spawn point 0. Last, the core is destroyed and must be gone and no longer
 * react to the pause input.
 */
using System.Collections.Generic;
using JALVONEX.Events;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests
{
    [Fact]
    public void GameCoreStartsManagersLoadsDataMenuAndStartLevel()
    {
        // Holds the first frame in which each manager type was seen. Zero means not seen yet,
        // since the hook's frame count starts at 1.
        var createdAtFrame = new int[(int)ManagerType.Count];
        var loadedLevels = new List<LevelLoadedEvent>();
        int frame = 0;
        // Boot clears the event manager's instance before calling beforeStart, so this listener
        // goes onto the instance the game then uses.
        GameCore core = GameBoot.Boot(beforeStart: () => EventManager.Get().AddListener<LevelLoadedEvent>(loadedLevels.Add),
            eachFrame: game =>
            {
                ++frame;
                for (int i = 0; i < (int)ManagerType.Count; ++i)
                {
                    if (createdAtFrame[i] == 0 && game.GetManager((ManagerType)i) != null)
                    {
                        createdAtFrame[i] = frame;
                    }
                }
            });

        // The two core managers come first, each initialised before the next is made; the rest follow together.
        Assert.True(createdAtFrame[(int)ManagerType.Asset] <= createdAtFrame[(int)ManagerType.DynamicScene]);
        // Types from CountCoreManagers up to Count are the other managers. Each must appear
        // strictly after DynamicScene, and all of them on one shared frame.
        for (int i = (int)ManagerType.CountCoreManagers; i < (int)ManagerType.Count; ++i)
        {
            Assert.True(createdAtFrame[(int)ManagerType.DynamicScene] < createdAtFrame[i]);
            Assert.Equal(createdAtFrame[(int)ManagerType.CountCoreManagers], createdAtFrame[i]);
        }
        Assert.True(AssetManager.Get().IsInitialized());
        Assert.True(DynamicSceneManager.Get().IsInitialized());

        Assert.NotNull(AssetManager.GetAssetData<AssetDataLevels>());
        Assert.NotNull(AssetManager.GetAssetData<AssetDataPlayer>().PlayerPrefab);
        Assert.NotNull(AssetManager.GetAssetData<AssetDataEntities>());
        Assert.NotNull(AssetManager.GetAssetData<AssetDataSound>());
        Assert.NotNull(AssetManager.GetAssetData<AssetDataCamera>());
        Assert.Equal("Startup", AssetManager.GetAssetData<AssetDataScripting>().StartUpFileName);
        Assert.NotNull(AssetManager.GetAssetData<AssetDataDebugDrawing>());

        // Boot returns once the statistic manager exists, so the first level load still has to be
        // awaited here.
        GameBoot.RunUntil(() => loadedLevels.Count > 0);
        Assert.True(SceneManager.GetSceneByBuildIndex(DynamicSceneManager.MENU_SCENE_ID).isLoaded);
        Assert.True(SceneManager.GetSceneByBuildIndex(2).isLoaded);
        Assert.Equal(LevelID.Light_Intro, loadedLevels[0].Level);
        Assert.True(loadedLevels[0].StartGameFromLevel);
        Assert.Equal(new PlayerManager.PlayerSpawnPointData(LevelID.Light_Intro, 0), loadedLevels[0].SpawnPlayerAt);

        // Destroyed, the core is gone and lets go of its input.
        var pause = core.GetInput().Player.Pause;
        // Destroy takes effect at the end of a frame, hence one step before the check.
        Object.Destroy(core.gameObject);
        GameBoot.Run(1);
        Assert.False(GameCore.Exists());
        pause.Press();
        Assert.False(core.IsPaused());
    }
}
