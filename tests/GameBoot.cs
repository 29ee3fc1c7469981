using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Boots the game on the engine stand-in through the host's meta-scene layout, one fresh game per call.
/// Web requests go through a proxy on this machine (a dead port unless a test gives its own), so the
/// address written in StatisticManager is never reached.
/// </summary>
public static class GameBoot
{
    public static GameCore Boot(string proxy = "http://127.0.0.1:9", Action beforeStart = null, Action<GameCore> eachFrame = null)
    {
        EngineLoop.Reset();
        // The event manager is the game's one static hub; a fresh game starts with no listeners.
        typeof(JALVONEX.Misc.Singleton<JALVONEX.Events.EventManager>)
            .GetField("s_Instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        HttpClient.DefaultProxy = new WebProxy(proxy);
        string dataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataPath);
        Application.SetPersistentDataPath(dataPath);
        GameCore.s_StartFromLevel_Overwrite = null;
        GameCore.s_StartFromLevelSpawnPointID_Overwrite = 0;
        beforeStart?.Invoke();
        GameCore core = MetaScene.Build();
        RunUntil(() =>
        {
            eachFrame?.Invoke(core);
            return core.GetManager(ManagerType.Statistic) != null;
        });
        return core;
    }

    /// <summary>
    /// Advances fixed frames until the condition holds; fails after maxFrames.
    /// </summary>
    public static void RunUntil(Func<bool> condition, int maxFrames = 600)
    {
        for (int i = 0; i < maxFrames; ++i)
        {
            if (condition())
            {
                return;
            }
            EngineLoop.Step();
        }
        throw new TimeoutException("condition not reached after " + maxFrames + " frames");
    }

    /// <summary>
    /// Advances frames until the condition holds, giving a web request time to be answered between
    /// them; fails after ten seconds.
    /// </summary>
    public static void RunUntilAnswered(Func<bool> condition)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (!condition())
        {
            if (clock.Elapsed.TotalSeconds > 10)
            {
                throw new TimeoutException("no answer after 10 s");
            }
            EngineLoop.Step();
            System.Threading.Thread.Sleep(2);
        }
    }

    public static void Run(int frames)
    {
        for (int i = 0; i < frames; ++i)
        {
            EngineLoop.Step();
        }
    }
}
