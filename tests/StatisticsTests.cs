/*
 * Runs the statistics and leaderboard code against a local StatServer started on a free port. The
 * constructor starts the server and records log messages, and Dispose undoes both. Boot builds the
 * menu scene with a MenuHandler whose fields Wire fills in, adds spawn points to two levels, and
 * points the game's proxy at the server. The tests check that the user id and name are stored and
 * reused, that bad answers are logged, that deaths and times are counted per level and area, that
 * the leaderboard is ranked and paged, and that quitting during gameplay waits for the upload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using JALVONEX.Events;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Option = MenuHandler.MenuOption;

public class StatisticsTests : IDisposable
{
    /// <summary>
    /// Port 0 leaves the choice of port to the system; Boot reads the real one back from Port.
    /// </summary>
    private readonly StatServer m_Server = new StatServer(0);
    private readonly List<string> m_Log = new List<string>();
    private MenuHandler m_Menu;

    public StatisticsTests()
    {
        m_Server.Start();
        Application.logMessageReceived += OnLog;
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        m_Server.Stop();
    }

    /// <summary>
    /// Entries are added under a lock on the list, so the test thread can read while messages are
    /// added.
    /// </summary>
    private void OnLog(string condition, string stack, LogType type)
    {
        lock (m_Log)
        {
            m_Log.Add(condition);
        }
    }

    /// <summary>
    /// Counts log lines that begin with a given prefix, working on a copy of the list.
    /// </summary>
    private int Logged(string start) => m_Log.ToArray().Count(e => e.StartsWith(start));

    /// <summary>
    /// The menu scene holds a wired MenuHandler (after the root that the scene manager switches off for
    /// levels); Light_Intro (2) and Dark_Fall (6) hold a spawn point, Dark_Fall's covering the player.
    /// </summary>
    private GameCore Boot(string proxy = null, string dataPath = null)
    {
        // Without an explicit proxy, the game talks to this test's server; a custom data path is
        // set before the game starts and reads its stored prefs.
        GameCore core = GameBoot.Boot(proxy ?? "http://127.0.0.1:" + m_Server.Port, () =>
        {
            if (dataPath != null)
            {
                Application.SetPersistentDataPath(dataPath);
            }
            SceneManager.SetSceneContent(1, scene =>
            {
                new GameObject("RootObject");
                m_Menu = Wire(new GameObject("Menu").AddComponent<MenuHandler>());
                // Five rows, as many as one leaderboard page fills.
                m_Menu.LeaderboardEntryComponents = Enumerable.Range(0, 5).Select(i => Wire(new GameObject("Row").AddComponent<LeaderboardEntryComponent>())).ToList();
            });
            SceneManager.SetSceneContent(2, scene => SpawnPoint(new Vector2(5f, 5f), 1f));
            // The Dark_Fall spawn point is 100 units wide around the origin, so the player is
            // inside it as soon as that level loads.
            SceneManager.SetSceneContent(6, scene => SpawnPoint(Vector2.zero, 100f));
        });
        // Boot is done only when a player exists and the menu has filled in the user name field.
        GameBoot.RunUntil(() => PlayerManager.Get().GetPlayerController() != null && m_Menu.MenuUserName.text != "");
        return core;
    }

    private static void SpawnPoint(Vector2 offset, float size)
    {
        var spawnPoint = new GameObject("SpawnPoint");
        spawnPoint.transform.parent = new GameObject("RootObject").transform;
        var box = spawnPoint.AddComponent<BoxCollider2D>();
        box.offset = offset;
        box.size = Vector2.one * size;
        spawnPoint.AddComponent<AudioSource>();
        spawnPoint.AddComponent<PlayerSpawnPoint>();
    }

    /// <summary>Gives every referenced component its own object, as the scene file would.</summary>
    private static T Wire<T>(T component) where T : Component
    {
        // Component fields get a new object with that component, GameObject fields a new object,
        // List<TextMeshPro> fields an empty list, and float fields 1; any other field keeps its
        // value.
        foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            object value = typeof(Component).IsAssignableFrom(field.FieldType) ? new GameObject(field.Name).AddComponent(field.FieldType)
                : field.FieldType == typeof(GameObject) ? new GameObject(field.Name)
                : field.FieldType == typeof(List<TextMeshPro>) ? new List<TextMeshPro>()
                : field.FieldType == typeof(float) ? 1f : field.GetValue(component);
            field.SetValue(component, value);
        }
        return component;
    }

    /// <summary>Confirms the menu option and lets the intro clip finish, as the user and the clip would.</summary>
    private void StartGameplay(Option option)
    {
        // Sets the option, confirms it, waits until the intro animator is told to start, then ends
        // the cut scene by hand.
        m_Menu.SetMenuOption(option);
        m_Menu.StartGameViaConfirmButton();
        GameBoot.RunUntil(() => m_Menu.IntroAnimator.GetBool("startAnimation"));
        m_Menu.OnCutSceneFinished();
        GameBoot.Run(1);
    }

    private void CompleteRun(Option option, string user, int seconds, int deaths)
    {
        // Each run boots afresh, sets its user name, fires its deaths, lets seconds*60 frames
        // pass, ends gameplay and waits for the upload.
        Boot();
        m_Menu.MenuUserName.text = user;
        m_Menu.SubmitUserName();
        StartGameplay(option);
        for (int i = 0; i < deaths; ++i)
        {
            EventManager.Get().FireEvent(new PlayerDeathEvent());
        }
        GameBoot.Run(seconds * 60);
        EventManager.Get().FireEvent(new GameplayEndedEvent());
        // The target count is taken before the upload arrives, so the wait ends on this run's
        // upload and no earlier one.
        WaitForRun(m_Server.Runs.Count + 1);
    }

    private IReadOnlyDictionary<string, string> WaitForRun(int count)
    {
        GameBoot.RunUntilAnswered(() => m_Server.Runs.Count >= count);
        // count is one-based, so the run returned is the count-th upload received.
        return m_Server.Runs[count - 1];
    }

    /// <summary>
    /// One "rank,user,deaths,time" entry per row, joined with semicolons.
    /// </summary>
    private string Rows => string.Join(";", m_Menu.LeaderboardEntryComponents.Select(r => r.TextRank.text + "," + r.TextUser.text + "," + r.TextDeaths.text + "," + r.TextTime.text));

    private bool[] ActiveContexts => new[] { m_Menu.MenuContextNormal, m_Menu.MenuContextLeaderboard, m_Menu.MenuContextControls }.Select(c => c.gameObject.activeSelf).ToArray();

    [Fact]
    public void UserIdAndNameAreStoredAndReusedAndUploadTestDataSendsThem()
    {
        // A fresh data directory keeps prefs from other runs out; the second Boot reuses it to
        // show what was stored.
        string dataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataPath);
        Boot(dataPath: dataPath);
        Assert.Equal("Unnamed", m_Menu.MenuUserName.text);
        m_Menu.MenuUserName.text = "Ada";
        m_Menu.SubmitUserName();
        GameBoot.RunUntilAnswered(() => PlayerPrefs.GetInt("userID", -1) != -1);
        Assert.Equal(1, PlayerPrefs.GetInt("userID"));

        Boot(dataPath: dataPath);
        Assert.Equal("Ada", m_Menu.MenuUserName.text);
        // An empty name is refused: the field and the stored name both keep "Ada".
        m_Menu.MenuUserName.text = "";
        m_Menu.SubmitUserName();
        Assert.Equal(("Ada", "Ada"), (m_Menu.MenuUserName.text, PlayerPrefs.GetString("userName")));
        GameBoot.Run(30);
        MetaScene.TypeIntoConsole("UploadTestData()");
        IReadOnlyDictionary<string, string> run = WaitForRun(1);
        // Only one id request across both boots, so the second boot reused the stored id.
        Assert.Equal(new[] { "POST RequestUID.php", "POST UploadRun.php" }, m_Server.Requests);
        Assert.Equal(("1", "Ada", "1.0.0", "0", "0"), (run["user_id"], run["user_name"], run["game_version"], run["is_speedrun"], run["is_completed"]));
        Assert.Equal(("0", "2", "0", "00:00:00"), (run["quit_savepoint_area_id"], run["quit_savepoint_level_id"], run["deaths_total"], run["time_chapter2"]));
    }

    [Fact]
    public void WrongAnswerOrNoServerLogsTheErrorAndLeavesIdAtMinusOne()
    {
        // Each case answers one connection with a raw HTTP body: one lacks the UID form, the other
        // has a UID that is not an integer.
        foreach (var (answer, error) in new[] { ("welcome", "Requested answer is in wrong format: welcome"), ("UID:seven", "Requested UID is not of Int32 type: UID:seven") })
        {
            var wrong = new TcpListener(IPAddress.Loopback, 0);
            wrong.Start();
            wrong.AcceptTcpClientAsync().ContinueWith(t =>
            {
                using TcpClient client = t.Result;
                client.GetStream().Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + answer.Length + "\r\nConnection: close\r\n\r\n" + answer));
            });
            Boot("http://127.0.0.1:" + ((IPEndPoint)wrong.LocalEndpoint).Port);
            GameBoot.RunUntilAnswered(() => Logged(error) > 0);
            wrong.Stop();
            // The default 0 passed to GetInt shows that -1 was written, not merely left missing.
            Assert.Equal(-1, PlayerPrefs.GetInt("userID", 0));
        }

        // Nothing is expected to answer on this port, so the id request fails.
        Boot("http://127.0.0.1:9");
        GameBoot.RunUntilAnswered(() => Logged("Error trying to get request UID") > 0);
        Assert.Equal(-1, PlayerPrefs.GetInt("userID", 0));
    }

    [Fact]
    public void DeathsAndTimesAddUpPerLevelAndAreaAreDrawnAndUploadedAtTheEnd()
    {
        GameCore core = Boot();
        StatisticManager stats = StatisticManager.Get();
        StartGameplay(Option.NormalMode);
        // 120 frames in Light_Intro, then one death before Dark_Fall loads, whose spawn point is
        // entered at once.
        GameBoot.Run(120);
        EventManager.Get().FireEvent(new PlayerDeathEvent());
        DynamicSceneManager.Get().TryLoadLevelAsync(LevelID.Dark_Fall);
        GameBoot.RunUntil(() => PlayerManager.Get().GetCurrentPlayerSpawnPoint()._LevelID == LevelID.Dark_Fall);
        float lightTime = stats.GetTimeForArea(AreaID.Light);
        GameBoot.Run(60);
        EventManager.Get().FireEvent(new PlayerDeathEvent());
        GameBoot.Run(60);
        EventManager.Get().FireEvent(new PlayerDeathEvent());

        // Traced: one death in Light_Intro, two in Dark_Fall, so the areas hold 1 and 2 and the
        // total is 3.
        Assert.Equal((1, 2, 1, 2, 3), (stats.GetPlayerDeathCounterByLevel(LevelID.Light_Intro), stats.GetPlayerDeathCounterByLevel(LevelID.Dark_Fall),
            stats.GetPlayerDeathCounterByArea(AreaID.Light), stats.GetPlayerDeathCounterByArea(AreaID.Dark), stats.GetPlayerDeathCounterTotal()));
        Assert.InRange(lightTime, 2f, 2.5f);
        Assert.Equal((lightTime, lightTime), (stats.GetTimeForArea(AreaID.Light), stats.GetTimeForLevel(LevelID.Light_Intro)));
        Assert.InRange(stats.GetTimeForArea(AreaID.Dark), 2f, 2.2f);
        Assert.Equal(lightTime + stats.GetTimeForArea(AreaID.Dark), stats.GetTimeTotal(), 3);

        core.EnableDebugDrawing = true;
        MetaScene.TypeIntoConsole("SetDrawStats(true)");
        GameBoot.Run(2);
        // Totals against the current chapter: 3 deaths against Dark's 2, and 4 seconds against 2.
        Assert.Equal(new[] { "Deaths Total", "Current Chapter", "3", "2", "Time Total", "Current Chapter", "00:00:04", "00:00:02" },
            Camera.main.GetComponent<DebugDrawingRenderComponent>().LastRenderedShapes.Select(s => s.Text));

        EventManager.Get().FireEvent(new GameplayEndedEvent());
        IReadOnlyDictionary<string, string> run = WaitForRun(1);
        GameBoot.Run(2);
        // Ending gameplay empties the drawn stats.
        Assert.Empty(Camera.main.GetComponent<DebugDrawingRenderComponent>().LastRenderedShapes);
        Assert.Equal(("0", "1", "1", "6"), (run["is_speedrun"], run["is_completed"], run["quit_savepoint_area_id"], run["quit_savepoint_level_id"]));
        // Chapter 1 holds the Light deaths and chapter 2 the Dark ones; the run quit in level 6 of
        // area 1.
        Assert.Equal(("3", "1", "2", "0"), (run["deaths_total"], run["deaths_chapter1"], run["deaths_chapter2"], run["deaths_chapter3"]));
        Assert.Equal(("00:00:04", "00:00:02", "00:00:02"), (run["time_total"], run["time_chapter1"], run["time_chapter2"]));
    }

    [Fact]
    public void CompletedArcadeRunsAreRankedAndTheMenuShowsPagesAndClearsTheBoard()
    {
        // Ranked by time and then by deaths: Faster (1 s, 1 death) comes before Fast (1 s, 2
        // deaths), which comes before Slow (3 s); the normal-mode run does not appear.
        CompleteRun(Option.ArcadeMode, "Slow", 3, 0);
        CompleteRun(Option.ArcadeMode, "Fast", 1, 2);
        CompleteRun(Option.ArcadeMode, "Faster", 1, 1);
        CompleteRun(Option.NormalMode, "Normal", 1, 0);
        Boot();
        int requests = m_Server.Requests.Count;
        Assert.Equal("NormalMode True False False", m_Menu.CurrentMenuOption + " " + string.Join(" ", ActiveContexts));

        m_Menu.SetMenuOption(Option.ArcadeMode);
        // Five frames in, both contexts are shown while the leaderboard is partway through fading
        // in.
        GameBoot.Run(5);
        Assert.Equal(new[] { true, true, false }, ActiveContexts);
        Assert.InRange(m_Menu.MenuContextLeaderboard.alpha, 0.1f, 0.9f);
        GameBoot.RunUntilAnswered(() => m_Menu.LeaderboardEntryComponents[0].TextRank.text != "" && !ActiveContexts[0]);
        // Empty slots show "/" in each column.
        Assert.Equal("1,Faster,1,00:00:01;2,Fast,2,00:00:01;3,Slow,0,00:00:03;4,/,/,/;5,/,/,/", Rows);
        m_Menu.SetMenuOption(Option.Controls);
        GameBoot.Run(30);
        m_Menu.SetMenuOption(Option.ArcadeMode);
        GameBoot.Run(30);
        Assert.Equal(new[] { false, true, false }, ActiveContexts);
        Assert.Equal(1f, m_Menu.MenuContextLeaderboard.alpha);
        // Away and back before the fade ends: the older fade-out does not hide it again.
        m_Menu.SetMenuOption(Option.Controls);
        GameBoot.Run(3);
        m_Menu.SetMenuOption(Option.ArcadeMode);
        GameBoot.Run(30);
        Assert.Equal(new[] { false, true, false }, ActiveContexts);
        // However often the option changes, the board is fetched only once.
        Assert.Equal(new[] { "GET Leaderboard.php" }, m_Server.Requests.Skip(requests).Where(r => r.StartsWith("GET")));

        // Going back from the first page moves to the page with ranks 21 to 25, and going forward
        // returns to rank 1 and then to rank 6.
        m_Menu.DecrementLeaderboardPage();
        GameBoot.RunUntilAnswered(() => Rows.StartsWith("21"));
        Assert.Equal("21,/,/,/;22,/,/,/;23,/,/,/;24,/,/,/;25,/,/,/", Rows);
        m_Menu.IncrementLeaderboardPage();
        GameBoot.RunUntilAnswered(() => Rows.StartsWith("1,Faster"));
        m_Menu.IncrementLeaderboardPage();
        GameBoot.RunUntilAnswered(() => Rows.StartsWith("6"));

        m_Server.Stop();
        m_Menu.DecrementLeaderboardPage();
        GameBoot.RunUntilAnswered(() => Logged("Error trying to get leaderboard data") > 0);
        // With the server gone, going back from ranks 6 to 10 shows ranks 1 to 5 with placeholders
        // only.
        Assert.Equal("1,/,/,/;2,/,/,/;3,/,/,/;4,/,/,/;5,/,/,/", Rows);
        // A failed fetch answers through its failure callback alone.
        int fetched = 0, failed = 0;
        m_Menu.StartCoroutine(StatisticManager.Get().TryGetLeaderboardData(0, 4, rows => ++fetched, () => ++failed));
        GameBoot.RunUntilAnswered(() => failed == 1);
        Assert.Equal(0, fetched);
    }

    [Fact]
    public void QuitingInGameplayWaitsForTheUploadAndQuitsOnceItIsAnswered()
    {
        // Quitting from the menu takes effect at once.
        Boot();
        Application.Quit();
        Assert.True(Application.HasQuit);

        Boot();
        StartGameplay(Option.NormalMode);
        Application.Quit();
        // During gameplay the quit waits for the upload, which arrives marked as not completed.
        Assert.False(Application.HasQuit);
        GameBoot.RunUntilAnswered(() => Application.HasQuit);
        Assert.Equal(1, Logged("Data successfully uploaded"));
        Assert.Equal("0", WaitForRun(1)["is_completed"]);

        Boot();
        StartGameplay(Option.NormalMode);
        EventManager.Get().FireEvent(new GameplayEndedEvent());
        GameBoot.RunUntilAnswered(() => Logged("Data successfully uploaded") == 2);
        // The upload from GameplayEndedEvent has already finished, so the quit is immediate and no
        // third run is sent.
        Application.Quit();
        Assert.True(Application.HasQuit);
        Assert.Equal(2, m_Server.Runs.Count);
    }
}
