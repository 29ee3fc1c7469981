using JALVONEX.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class StatisticManager : IManager
{
    private int m_UserID = -1;
    private string m_UserName;

    private const string PP_USER_ID = "userID";
    private const string PP_USER_NAME = "userName";

    private bool m_GameplayActive = false;
    private bool m_GameplayCompleted = false;
    private bool m_SentData = false;

    private Dictionary<LevelID, int> m_DeathCountersByLevel;
    private Dictionary<AreaID, int> m_DeathCountersByArea;

    private LevelID m_CurrentLevel;
    private float m_CurrentLevelStartTime;
    private AreaID m_CurrentArea;
    private float m_CurrentAreaStartTime;
    private Dictionary<LevelID, float> m_TimeByLevel;
    private Dictionary<AreaID, float> m_TimeByArea;

    private bool m_DrawCurrentStats;

    private string m_SourceMD5 = "SOURCE_MD5_PLACEHOLDER";

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static StatisticManager Get()
    {
        return GameCore.Get().GetManager<StatisticManager>();
    }

    [ExposeToLua]
    public static void SetDrawStats(bool value)
    {
        Get().m_DrawCurrentStats = value;
    }

    public void ToggleDrawStats()
    {
        m_DrawCurrentStats = !m_DrawCurrentStats;
    }

    public override void Initialize()
    {
        InitializeUserData();
        ResetDeathCounters();
        ResetSpeedRunTimers();

        EventManager.Get().AddListener<PlayerDeathEvent>(OnPlayerDeathEvent);
        EventManager.Get().AddListener<SpawnPointReachedEvent>(OnSpawnPointReachedEvent);
        EventManager.Get().AddListener<GameplayStartedEvent>(OnGameplayStartedEvent);
        EventManager.Get().AddListener<GameplayEndedEvent>(OnGameplayEndedEvent);

        Application.wantsToQuit += OnApplicationWantsToQuit;
    }

    public override void Uninitialize()
    {
        EventManager.Get().RemoveListener<PlayerDeathEvent>(OnPlayerDeathEvent);
        EventManager.Get().RemoveListener<SpawnPointReachedEvent>(OnSpawnPointReachedEvent);
        EventManager.Get().RemoveListener<GameplayStartedEvent>(OnGameplayStartedEvent);
        EventManager.Get().RemoveListener<GameplayEndedEvent>(OnGameplayEndedEvent);

        Application.wantsToQuit -= OnApplicationWantsToQuit;
    }

    private void InitializeUserData()
    {
        m_UserID = PlayerPrefs.GetInt(PP_USER_ID, -1);
        m_UserName = PlayerPrefs.GetString(PP_USER_NAME, "Unnamed");

        Debug.Log("UserName: " + m_UserName);

        if (m_UserID == -1)
        {
            Debug.Log("UserID requested");
            RequestUID(SetUserID);
        }
        else
        {
            Debug.Log("UserID: " + m_UserID);
        }
    }

    private void SetUserID(int userID)
    {
        m_UserID = userID;
        PlayerPrefs.SetInt(PP_USER_ID, m_UserID);
    }

    public void SetUserName(string userName)
    {
        Debug.Log("SetUserName " + userName);
        m_UserName = userName;
        PlayerPrefs.SetString(PP_USER_NAME, userName);
    }

    public string GetUserName()
    {
        return m_UserName;
    }

    private void ResetDeathCounters()
    {
        if (m_DeathCountersByLevel != null)
        {
            m_DeathCountersByLevel.Clear();
        }
        else
        {
            m_DeathCountersByLevel = new Dictionary<LevelID, int>();
        }

        if (m_DeathCountersByArea != null)
        {
            m_DeathCountersByArea.Clear();
        }
        else
        {
            m_DeathCountersByArea = new Dictionary<AreaID, int>();
        }
    }

    private void OnPlayerDeathEvent(PlayerDeathEvent e)
    {
        var currentPlayerSpawnPoint = PlayerManager.Get().GetCurrentPlayerSpawnPoint();

        // Per Level
        if (m_DeathCountersByLevel.TryGetValue(currentPlayerSpawnPoint._LevelID, out var levelDeaths))
        {
            m_DeathCountersByLevel[currentPlayerSpawnPoint._LevelID] = levelDeaths + 1;
        }
        else
        {
            m_DeathCountersByLevel.Add(currentPlayerSpawnPoint._LevelID, 1);
        }

        // Per Area
        if (m_DeathCountersByArea.TryGetValue(currentPlayerSpawnPoint._AreaID, out var areaDeaths))
        {
            m_DeathCountersByArea[currentPlayerSpawnPoint._AreaID] = areaDeaths + 1;
        }
        else
        {
            m_DeathCountersByArea.Add(currentPlayerSpawnPoint._AreaID, 1);
        }
    }

    public int GetPlayerDeathCounterByLevel(LevelID levelID)
    {
        // Returns 0 if not found
        m_DeathCountersByLevel.TryGetValue(levelID, out var deathCount);
        return deathCount;
    }

    public int GetPlayerDeathCounterByArea(AreaID areaID)
    {
        // Returns 0 if not found
        m_DeathCountersByArea.TryGetValue(areaID, out var deathCount);
        return deathCount;
    }

    public int GetPlayerDeathCounterTotal()
    {
        int count = 0;
        for (int i = 0; i < (int)AreaID.Count; i++)
        {
            count += GetPlayerDeathCounterByArea((AreaID)i);
        }
        return count;
    }

    private void ResetSpeedRunTimers()
    {
        // Start timers at game start.
        m_CurrentLevel = LevelID.Light_Intro;
        m_CurrentArea = AreaID.Light;
        m_TimeByLevel = new Dictionary<LevelID, float>();
        m_TimeByArea = new Dictionary<AreaID, float>();
    }

    private void OnSpawnPointReachedEvent(SpawnPointReachedEvent e)
    {
        // Upcoming level reached.
        if (e.SpawnPoint._LevelID > m_CurrentLevel)
        {
            // update timer for now completed level.
            float timePassed = Time.time - m_CurrentLevelStartTime;
            m_TimeByLevel.TryGetValue(m_CurrentLevel, out float totalTime);
            totalTime += timePassed;
            m_TimeByLevel[m_CurrentLevel] = totalTime;

            // Start new Timer
            m_CurrentLevel = e.SpawnPoint._LevelID;
            m_CurrentLevelStartTime = Time.time;
        }

        // Upcoming area reached.
        if (e.SpawnPoint._AreaID > m_CurrentArea)
        {
            // update timer for now completed area.
            float timePassed = Time.time - m_CurrentAreaStartTime;
            m_TimeByArea.TryGetValue(m_CurrentArea, out float totalTime);
            totalTime += timePassed;
            m_TimeByArea[m_CurrentArea] = totalTime;

            // Start new Timer
            m_CurrentArea = e.SpawnPoint._AreaID;
            m_CurrentAreaStartTime = Time.time;
        }
    }

    private void OnGameplayStartedEvent(GameplayStartedEvent e)
    {
        // Gameplay starts, so the first timer should start now.
        m_CurrentLevelStartTime = Time.time;
        m_CurrentAreaStartTime = Time.time; // Restart Other timer because otherwise loading screen will be counting.
        m_GameplayActive = true;
    }

    [ExposeToLua]
    public static void UploadTestData()
    {
        StatisticManager sm = GameCore.Get().GetManager<StatisticManager>();
        sm.UploadRunData(false);
    }

    private void OnGameplayEndedEvent(GameplayEndedEvent e)
    {
        // Level ended so stop current timers.
        float timePassed = Time.time - m_CurrentLevelStartTime;
        m_TimeByLevel.TryGetValue(m_CurrentLevel, out float totalLevelTime);
        totalLevelTime += timePassed;
        m_TimeByLevel[m_CurrentLevel] = totalLevelTime;

        timePassed = Time.time - m_CurrentAreaStartTime;
        m_TimeByArea.TryGetValue(m_CurrentArea, out float totalAreaTime);
        totalAreaTime += timePassed;
        m_TimeByArea[m_CurrentArea] = totalAreaTime;

        m_CurrentArea = AreaID.Count;
        m_CurrentLevel = LevelID.Count;

        m_GameplayActive = false;
        m_GameplayCompleted = true;

        UploadRunData(false);
    }

    public float GetTimeForCurrentLevel()
    {
        return Time.time - m_CurrentLevelStartTime;
    }

    public float GetTimeForCurrentArea()
    {
        return Time.time - m_CurrentAreaStartTime;
    }

    public float GetTimeTotal()
    {
        float totalTime = 0.0f;
        for (int i = 0; i < (int)AreaID.Count; i++)
        {
            totalTime += GetTimeForArea((AreaID)i);
        }
        return totalTime;
    }

    public float GetTimeForLevel(LevelID level)
    {
        // returns 0 if not found.
        m_TimeByLevel.TryGetValue(level, out var precedingLevelTime);

        if (m_CurrentLevel == level)
        {   // hasn't been marked completed (current level has no time in the dict)
            precedingLevelTime += Time.time - m_CurrentLevelStartTime;
        }

        return precedingLevelTime;
    }

    public float GetTimeForArea(AreaID area)
    {
        // returns 0 if not found.
        m_TimeByArea.TryGetValue(area, out var precedingAreaTime);

        if (m_CurrentArea == area)
        {   // hasn't been marked completed (current area has no time in the dict)
            precedingAreaTime += Time.time - m_CurrentAreaStartTime;
        }

        return precedingAreaTime;
    }

    public override void OnFrame()
    {
        if (!m_DrawCurrentStats)
        {
            return;
        }

        if (!m_GameplayActive)
        {
            return;
        }

        TimeSpan areaTime = TimeSpan.FromSeconds(GetTimeForCurrentArea());
        TimeSpan totalTime = TimeSpan.FromSeconds(GetTimeTotal());
        DebugDrawingInterface.DrawSSText("Deaths Total", new Vector2(5.0f, 45.0f), Color.white, 14);
        DebugDrawingInterface.DrawSSText("Current Chapter", new Vector2(5.0f, 65.0f), Color.white, 14);
        DebugDrawingInterface.DrawSSText(GetPlayerDeathCounterTotal().ToString(), new Vector2(120.0f, 45.0f), Color.white, 14);
        DebugDrawingInterface.DrawSSText(GetPlayerDeathCounterByArea(m_CurrentArea).ToString(), new Vector2(120.0f, 65.0f), Color.white, 14);

        DebugDrawingInterface.DrawSSText("Time Total", new Vector2(5.0f, 5.0f), Color.white, 14);
        DebugDrawingInterface.DrawSSText("Current Chapter", new Vector2(5.0f, 25.0f), Color.white, 14);
        DebugDrawingInterface.DrawSSText(ToHoursMinutesSeconds(totalTime), new Vector2(120.0f, 5.0f), Color.white, 14);
        DebugDrawingInterface.DrawSSText(ToHoursMinutesSeconds(areaTime), new Vector2(120.0f, 25.0f), Color.white, 14);
    }

    /// <summary>
    /// hh:mm:ss with the hours counted in full, so 90000 seconds (25 h) give 25:00:00.
    /// </summary>
    public static string ToHoursMinutesSeconds(TimeSpan time)
    {
        return ((int)time.TotalHours).ToString("00") + time.ToString(@"\:mm\:ss");
    }

    public struct LeaderBoardData
    {
        public string Rank;
        public string User;
        public string Deaths;
        public string Time;

        public LeaderBoardData(string rank, string user, string deaths, string time)
        {
            Rank = rank;
            User = user;
            Deaths = deaths;
            Time = time;
        }
    }

    public struct RunData
    {
        public DateTime QuitTimeStamp;
        public bool IsSpeedrun;
        public bool IsCompleted;
        public int QuitSavePointAreaID;
        public int QuitSavePointLevelID;
        public int DeathsTotal;
        public int DeathsChapter1;
        public int DeathsChapter2;
        public int DeathsChapter3;
        public TimeSpan TimeTotal;
        public TimeSpan TimeChapter1;
        public TimeSpan TimeChapter2;
        public TimeSpan TimeChapter3;
    }

    private RunData GetCurrentRunData()
    {
        DateTime curTime = DateTime.Now;
        PlayerSpawnPoint curPSP = PlayerManager.Get().GetCurrentPlayerSpawnPoint();
        RunData data = new RunData
        {
            QuitTimeStamp = curTime,
            IsSpeedrun = PlayerManager.Get()._GameMode == PlayerManager.GameMode.ArcadeMode,
            IsCompleted = m_GameplayCompleted,
            QuitSavePointAreaID = curPSP ? (int)curPSP._AreaID : -1,
            QuitSavePointLevelID = curPSP ? (int)curPSP._LevelID : -1,

            DeathsTotal = GetPlayerDeathCounterTotal(),
            DeathsChapter1 = GetPlayerDeathCounterByArea(AreaID.Light),
            DeathsChapter2 = GetPlayerDeathCounterByArea(AreaID.Dark),
            DeathsChapter3 = GetPlayerDeathCounterByArea(AreaID.Psychadelic),

            TimeTotal = TimeSpan.FromSeconds(GetTimeTotal()),
            TimeChapter1 = TimeSpan.FromSeconds(GetTimeForArea(AreaID.Light)),
            TimeChapter2 = TimeSpan.FromSeconds(GetTimeForArea(AreaID.Dark)),
            TimeChapter3 = TimeSpan.FromSeconds(GetTimeForArea(AreaID.Psychadelic)),
        };

        return data;
    }

    public bool OnApplicationWantsToQuit()
    {
        if (!m_GameplayActive && !m_GameplayCompleted)
        {
            Debug.Log("Quitting Application without uploading run data!");
            return true;
        }

        if (m_SentData)
        {
            return true;
        }

        UploadRunData(true);
        return false;
    }

    public void UploadRunData(bool quitApplicationAfterwards)
    {
        if (!quitApplicationAfterwards)
        {
            GameCore.Get().StartCoroutine(C_UploadRunData(GetCurrentRunData()));
        }
        else
        {
            GameCore.Get().StartCoroutine(C_UploadRunData(GetCurrentRunData(), OnUploadRunDataDone));
        }
    }

    private void OnUploadRunDataDone()
    {
        Application.wantsToQuit -= OnApplicationWantsToQuit;
        Application.Quit();
    }

    private IEnumerator C_UploadRunData(RunData data, System.Action callback = null)
    {
        List<IMultipartFormSection> formData = new List<IMultipartFormSection> {
            new MultipartFormDataSection("source_md5", m_SourceMD5),
            new MultipartFormDataSection("game_version", GameCore.VERSION.ToString()),
            new MultipartFormDataSection("user_id", m_UserID.ToString()),
            new MultipartFormDataSection("user_name", m_UserName),
            new MultipartFormDataSection("quit_timestamp", data.QuitTimeStamp.ToString("s", DateTimeFormatInfo.InvariantInfo)),
            new MultipartFormDataSection("is_speedrun", data.IsSpeedrun ? "1" : "0"),
            new MultipartFormDataSection("is_completed", data.IsCompleted ? "1" : "0"),
            new MultipartFormDataSection("quit_savepoint_area_id", data.QuitSavePointAreaID.ToString()),
            new MultipartFormDataSection("quit_savepoint_level_id", data.QuitSavePointLevelID.ToString()),

            new MultipartFormDataSection("deaths_total", data.DeathsTotal.ToString()),
            new MultipartFormDataSection("deaths_chapter1", data.DeathsChapter1.ToString()),
            new MultipartFormDataSection("deaths_chapter2", data.DeathsChapter2.ToString()),
            new MultipartFormDataSection("deaths_chapter3", data.DeathsChapter3.ToString()),

            new MultipartFormDataSection("time_total", ToHoursMinutesSeconds(data.TimeTotal)),
            new MultipartFormDataSection("time_chapter1", ToHoursMinutesSeconds(data.TimeChapter1)),
            new MultipartFormDataSection("time_chapter2", ToHoursMinutesSeconds(data.TimeChapter2)),
            new MultipartFormDataSection("time_chapter3", ToHoursMinutesSeconds(data.TimeChapter3)),
        };

        UnityWebRequest webRequest = UnityWebRequest.Post("http://www.stats-server.example/plokoth/UploadRun.php", formData);
        webRequest.chunkedTransfer = false;
        yield return webRequest.SendWebRequest();

        if (webRequest.error != null || webRequest.isNetworkError)
        {
            Debug.LogError("Error while trying to upload run data:");
            Debug.LogError("Error: " + webRequest.error);
            Debug.Log("Answer: " + webRequest.downloadHandler.text);
        }
        else
        {
            Debug.Log("Data successfully uploaded, HTTP code = " + webRequest.responseCode + ", answer = " + webRequest.downloadHandler.text);
        }
        webRequest.Dispose();

        m_SentData = true;

        callback?.Invoke();
    }

    private void RequestUID(System.Action<int> resultCallback)
    {
        GameCore.Get().StartCoroutine(C_RequestUID(resultCallback));
    }

    private IEnumerator C_RequestUID(System.Action<int> resultCallback)
    {
        int resultID = -1;

        List<IMultipartFormSection> formData = new List<IMultipartFormSection> {
            new MultipartFormDataSection("source_md5", m_SourceMD5),
            new MultipartFormDataSection("game_version", GameCore.VERSION.ToString())
        };
        UnityWebRequest webRequest = UnityWebRequest.Post("http://www.stats-server.example/plokoth/RequestUID.php", formData);

        yield return webRequest.SendWebRequest();

        if (webRequest.error != null || webRequest.isNetworkError)
        {
            Debug.LogError("Error trying to get request UID: " + webRequest.error);
            Debug.LogError("Answer: " + webRequest.downloadHandler.text);
            resultCallback(resultID);
        }
        else
        {
            Debug.Log("WebRequest posted successfully with code " + webRequest.responseCode + " with answer " + webRequest.downloadHandler.text);

            string[] splits = webRequest.downloadHandler.text.Split(':');

            if (splits.Length != 2)
            {
                Debug.LogError("Requested answer is in wrong format: " + webRequest.downloadHandler.text);
                resultCallback(resultID);
                yield break;
            }

            // Second argument is UID.
            if (!Int32.TryParse(splits[1], out resultID))
            {
                Debug.LogError("Requested UID is not of Int32 type: " + webRequest.downloadHandler.text);
                resultCallback(-1);
                yield break;
            }

            Debug.Log("Requested UID is " + resultID);
            resultCallback(resultID);
        }
    }

    public IEnumerator TryGetLeaderboardData(int startRank, int endRank, System.Action<List<LeaderBoardData>> resultCallback, System.Action failureCallback)
    {
        List<LeaderBoardData> resultData = new List<LeaderBoardData>();

        UnityWebRequest webRequest = UnityWebRequest.Get("http://www.stats-server.example/plokoth/Leaderboard.php?startRank=" + startRank + "&endRank=" + endRank);

        yield return webRequest.SendWebRequest();

        if (webRequest.error != null || webRequest.isNetworkError)
        {
            Debug.LogError("Error trying to get leaderboard data: " + webRequest.error);
            Debug.LogError("Answer: " + webRequest.downloadHandler.text);
            webRequest.Dispose();
            failureCallback();
            yield break;
        }
        else
        {
            Debug.Log("WebRequest posted successfully with code " + webRequest.responseCode + " with answer " + webRequest.downloadHandler.text);

            string[] splits = webRequest.downloadHandler.text.Split(';');

            foreach (string split in splits)
            {
                if (split == "")
                {
                    break;
                }

                string[] entries = split.Split(',');
                if (entries.Length != 4)
                {
                    Debug.LogError("Invalid Data Format For Leaderboard Entry. Expected 4 arguments, got " + entries.Length);
                    continue;
                }

                LeaderBoardData data = new LeaderBoardData(entries[0], entries[1], entries[2], entries[3]);
                resultData.Add(data);
            }

        }
        webRequest.Dispose();
        resultCallback(resultData);
    }
}
