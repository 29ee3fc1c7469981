using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

/// <summary>
/// Does Unity's part: lays out the meta scene, runs the engine loop in real time (the log goes to
/// standard output) and types each line read from standard input into the script console. End of
/// input quits through Application.Quit, so the game's quit handlers run.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        var lines = new BlockingCollection<string>();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Add(line);
            }
            lines.CompleteAdding();
        });
        reader.IsBackground = true;
        reader.Start();

        bool levelLoaded = false;
        JALVONEX.Events.EventManager.Get().AddListener<LevelLoadedEvent>(e =>
        {
            levelLoaded = true;
            Debug.Log("Host: level " + AssetManager.GetAssetData<AssetDataLevels>()._LevelDataDictionary[e.Level].AssetBundleName + " loaded, scenes loaded: " + LoadedScenes());
        });
        MetaScene.Build();
        var clock = System.Diagnostics.Stopwatch.StartNew();
        double lastFrame = 0;
        bool quitRequested = false;
        bool ready = false;
        while (!Application.HasQuit)
        {
            double now = clock.Elapsed.TotalSeconds;
            EngineLoop.Frame((float)(now - lastFrame));
            lastFrame = now;

            // Lines wait until the game has started, as a user would wait for the console.
            if (!ready && GameCore.Get().GetManager(ManagerType.Statistic) != null && (levelLoaded || clock.Elapsed.TotalSeconds > 10))
            {
                ready = true;
                Debug.Log("Host: base bundle data: " + AssetManager.GetAssetData<AssetDataLevels>().name + " ..., managers: " + Managers());
            }
            if (ready)
            {
                if (lines.TryTake(out string line))
                {
                    MetaScene.TypeIntoConsole(line);
                }
                else if (lines.IsCompleted && !quitRequested)
                {
                    quitRequested = true;
                    Application.Quit();
                }
            }
            Thread.Sleep(5);
        }
        return 0;
    }

    private static string LoadedScenes()
    {
        var scenes = new System.Collections.Generic.List<string>();
        for (int i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; ++i)
        {
            scenes.Add(UnityEngine.SceneManagement.SceneManager.GetSceneAt(i).buildIndex.ToString());
        }
        return string.Join(", ", scenes);
    }

    private static string Managers()
    {
        var managers = new System.Collections.Generic.List<string>();
        for (int i = 0; i < (int)ManagerType.Count; ++i)
        {
            managers.Add(GameCore.Get().GetManager((ManagerType)i).GetType().Name);
        }
        return string.Join(", ", managers);
    }
}
