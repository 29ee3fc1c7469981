using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// A small level given to a build index through the stand-in (scene files are engine data): under one
/// root object, ground from x -20 to 20 with its top at y 0, a wall whose left face is at x 6, a kill
/// box at x -8, and spawn points 0 at x 0 and 1 at x 3, both just above the ground. A test adds its
/// own objects through extra.
/// </summary>
public static class TestLevel
{
    /// <summary>
    /// A level's build index equals its LevelID value (0 is the meta scene, 1 the menu, Light_Intro 2).
    /// </summary>
    public static void Give(int buildIndex, System.Action<GameObject> extra = null)
    {
        SceneManager.SetSceneContent(buildIndex, scene =>
        {
            var root = new GameObject("RootObject");
            Box(root, "Ground", GameLayer.AlwaysCollide, new Vector2(0, -0.5f), new Vector2(40, 1));
            Box(root, "Wall", GameLayer.AlwaysCollide, new Vector2(6.5f, 3), new Vector2(1, 6));
            Box(root, "Kill", GameLayer.AlwaysKill, new Vector2(-8, 0.5f), new Vector2(1, 1));
            SpawnPoint(root, 0, new Vector2(0, 1));
            SpawnPoint(root, 1, new Vector2(3, 1));
            extra?.Invoke(root);
        });
    }

    public static GameObject Box(GameObject root, string name, GameLayer layer, Vector2 center, Vector2 size)
    {
        var box = new GameObject(name);
        box.layer = (int)layer;
        box.transform.parent = root.transform;
        box.transform.position = center;
        box.AddComponent<BoxCollider2D>().size = size;
        return box;
    }

    public static PlayerSpawnPoint SpawnPoint(GameObject root, int index, Vector2 position)
    {
        var point = Box(root, "SpawnPoint" + index, GameLayer.Trigger, position, new Vector2(1, 2));
        point.GetComponent<BoxCollider2D>().isTrigger = true;
        point.AddComponent<AudioSource>();
        var spawnPoint = point.AddComponent<PlayerSpawnPoint>();
        spawnPoint.Index = index;
        return spawnPoint;
    }

    /// <summary>
    /// Boots the game straight into this level's spawn point 0, in gameplay (as StartFromMeta does).
    /// </summary>
    public static GameCore BootInto(LevelID level = LevelID.Light_BrightForest, System.Action<GameObject> extra = null)
    {
        return GameBoot.Boot(beforeStart: () =>
        {
            Give((int)level, extra);
            GameCore.s_StartFromLevel_Overwrite = level;
            GameCore.s_StartFromLevelSpawnPointID_Overwrite = 0;
        });
    }
}
