/*
 * Loads a menu scene and level scenes additively and switches which of them is visible. Each level
 * loads in a coroutine on the game core: its asset bundle loads first, then its scene, then the
 * scene's first root object is placed and stored by build index, and a loaded event fires.
 * Unloading undoes these steps in the same order. m_LoadedLevels records a level from the moment
 * its load begins, so the Try methods skip loads already in flight, and this list is what gets
 * saved and restored. A bounds pass loads every level, writes the generated bounds into asset data
 * and then unloads all levels again, while queued deferred-initialization actions run one per
 * frame from Tick.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using System.Diagnostics;
using JALVONEX.Events;
using Bravibex;
using Stopwatch = System.Diagnostics.Stopwatch;

public class DynamicSceneManager : IManager
{
    private const string ROOT_OBJECT_STRING = "RootObject";

    /// <summary>
    /// Build indices of the two fixed scenes; SwitchActiveMenu leaves only the MENU_SCENE_ID root
    /// active.
    /// </summary>
    public const int META_SCENE_ID = 0;
    public const int MENU_SCENE_ID = 1;

    /// <summary>
    /// Levels in the order their loads began. An entry is added before its scene loads and removed
    /// before it unloads, so the list shows requested state, not finished state.
    /// </summary>
    private List<LoadedLevelData> m_LoadedLevels = new List<LoadedLevelData>();

    /// <summary>
    /// First root GameObject of each loaded scene, keyed by build index; the Switch methods show
    /// the menu or the levels by toggling these.
    /// </summary>
    private Dictionary<int, GameObject> m_SceneRootObjects = new Dictionary<int, GameObject>();

    private SceneType m_ActiveSceneType;

    [Serializable]
    public class LoadedLevelData : Serializer.ISerializable
    {
        public LevelID _LevelID;

        public void Serialize(Serializer io)
        {
            io.Serialize("_LevelID", ref _LevelID, LevelID.Invalid);
        }

        public string ToFullRecursiveContentString()
        {
            return "LoadedLevelData: " + _LevelID.ToString();
        }
    }

    /// <summary>
    /// True while C_DeferredObjectInitialization is draining the queue, so Tick never starts a
    /// second drain.
    /// </summary>
    [SerializeField]
    bool m_CurrentlyPerformingDefferedInitialization = false;
    [SerializeField]
    Queue<Action> m_DefferedInitializationQueue = new Queue<Action>();
    public static DynamicSceneManager Get()
    {
        return (DynamicSceneManager)GameCore.Get().GetManager(ManagerType.DynamicScene);
    }

    public SceneType GetActiveSceneType()
    {
        return m_ActiveSceneType;
    }

    /// <summary>
    /// Returns the level added most recently, or LevelID.Count as a sentinel when no level is
    /// loaded.
    /// </summary>
    public LevelID GetLastLoadedLevel()
    {
        if (m_LoadedLevels.Count == 0)
        {
            return LevelID.Count;
        }
        return m_LoadedLevels[m_LoadedLevels.Count - 1]._LevelID;
    }

    public LoadedLevelData GetLoadedLevelData(LevelID levelID)
    {
        return m_LoadedLevels.Find((lld) => { return lld._LevelID == levelID; });
    }

    /// <summary>
    /// Also true while a level is still loading, because C_LoadLevelScene adds its entry before
    /// loading.
    /// </summary>
    bool IsLevelLoaded(LevelID levelID)
    {
        return GetLoadedLevelData(levelID) != null;
    }

    #region Public
    /// <summary>
    /// Finishes asynchronously: base.Initialize runs only once the menu scene has loaded.
    /// </summary>
    public override void Initialize()
    {
        GameCore.Get().StartCoroutine(C_Initialize());
    }

    public override void Uninitialize()
    {
        base.Uninitialize();
    }

    public override void Serialize(Serializer serializer)
    {
        // The scene type takes effect at once when saving and when loading; on load,
        // SwitchActiveLevel falls back to the menu if no level root exists yet.
        serializer.Serialize("ActiveSceneType", ref m_ActiveSceneType, SceneType.Menu);

        if (m_ActiveSceneType == SceneType.Menu)
        {
            SwitchActiveMenu();
        }
        else
        {
            SwitchActiveLevel();
        }

        if (serializer.IsLoading())
        {
            List<LoadedLevelData> serializeLevels = new List<LoadedLevelData>();
            serializer.Serialize("LoadedLevels", ref serializeLevels, false);

            // On load the current list is copied and unloaded; the live list is not assigned here,
            // because each load coroutine adds its own entry.
            List<LoadedLevelData> unserializeLevels = new List<LoadedLevelData>(m_LoadedLevels);
            GameCore.Get().StartCoroutine(C_UnloadRelaodLevelsDueToSerialize(unserializeLevels, serializeLevels));

        }
        else
        {
            serializer.Serialize("LoadedLevels", ref m_LoadedLevels, false);
        }

    }

    public override void Tick()
    {
        TickDeferedObjectInitialization();
    }
    #endregion

    /// <summary>
    /// Unloads all current levels at once and counts their callbacks; only when the count matches
    /// the list size do the saved levels start loading, so a level in both lists is unloaded before
    /// it loads again.
    /// </summary>
    IEnumerator C_UnloadRelaodLevelsDueToSerialize(List<LoadedLevelData> levelsToUnload,
        List<LoadedLevelData> levelsToLoad)
    {
        int unloadedCount = 0;
        foreach (var lld in levelsToUnload)
        {
            UnloadLevelAsync(lld._LevelID, () => unloadedCount++);
        }

        yield return new WaitUntil(() => unloadedCount == levelsToUnload.Count);

        levelsToUnload.Clear();

        foreach (var lld in levelsToLoad)
        {
            // Each load runs as its own coroutine and switches to level view when it finishes.
            LoadLevelDueToSerialize(lld._LevelID);
        }
    }

    public void RecalculateLevelAndAreaBounds(Action callback)
    {
        GameCore.Get().StartCoroutine(C_RecalculateLevelAndAreaBounds(callback));
    }

    /// <summary>
    /// Loads every level from Light_Intro up to Count, one after another, with
    /// calculateRootPosition set, so each level is placed at its linked level's end marker when
    /// that level is already loaded.
    /// </summary>
    IEnumerator C_RecalculateLevelAndAreaBounds(Action callback)
    {
        for (int i = (int)LevelID.Light_Intro; i < (int)LevelID.Count; i++)
        {
            LevelID lid = (LevelID)i;
            yield return C_LoadLevelScene(lid, null, false, false, null, true);
        }

        AssetDataLevels levelData = AssetManager.GetAssetData<AssetDataLevels>();
        AssetDataCamera cameraData = AssetManager.GetAssetData<AssetDataCamera>();
        // One bounding rect per area, null until the first marker for that area is found.
        Rect?[] rects = new Rect?[(int)AreaID.Count];

        // Iterate over GameObject with level bounds marker
        foreach (var lbm in UnityEngine.Object.FindObjectsOfType<LevelBoundsMarker>())
        {
            var levelAndAread = levelData.GetLevelDataForGameObject(lbm.gameObject);
            if (!levelAndAread.HasValue)
            {
                Debug.LogError("No LevelData for GameObject "
                    + lbm.gameObject.name + " in scene "
                    + lbm.gameObject.scene);
                continue;
            }

            // rootPosition is the marker's world position minus its local position, which equals
            // its parent's world position when the parent is neither rotated nor scaled.
            Vector3 localPosition = lbm.gameObject.transform.localPosition;
            Vector3 rootPosition = lbm.gameObject.transform.position - localPosition;

            // The rect starts at the marker's world position and spans its local scale, the same
            // box LevelBoundsMarker draws as a gizmo.
            Rect rect = new Rect(lbm.gameObject.transform.position.xy(), lbm.gameObject.transform.localScale.xy());

            // Grows the area's rect to enclose this one: for (0,0,10,5) and a marker rect
            // (8,2,6,6) the result spans x 0 to 14 and y 0 to 8.
            if (rects[(int)levelAndAread.Value.Item2].HasValue)
            {
                Rect r = rects[(int)levelAndAread.Value.Item2].Value;
                r.xMin = Mathf.Min(rects[(int)levelAndAread.Value.Item2].Value.xMin, rect.xMin);
                r.xMax = Mathf.Max(rects[(int)levelAndAread.Value.Item2].Value.xMax, rect.xMax);
                r.yMin = Mathf.Min(rects[(int)levelAndAread.Value.Item2].Value.yMin, rect.yMin);
                r.yMax = Mathf.Max(rects[(int)levelAndAread.Value.Item2].Value.yMax, rect.yMax);
                rects[(int)levelAndAread.Value.Item2] = r;
            }
            else
            {
                rects[(int)levelAndAread.Value.Item2] = rect;
            }

            // Each marker overwrites these per-level values, so with several markers in one level
            // the last one found wins.
            levelData._LevelDataDictionary[levelAndAread.Value.Item1].generated_SceneRootWS = rootPosition.xy();
            levelData._LevelDataDictionary[levelAndAread.Value.Item1].generated_SceneBoundsWS = rect;
        }

        for (int i = 0; i < (int)AreaID.Count; i++)
        {
            cameraData._ParallaxLayerDictionary[(AreaID)i].generated_AreaBoundsForParallax = rects[i].Value;
        }

        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(5f);

        // Unloads the levels in reverse order of loading, then reports completion.
        for (int i = (int)LevelID.Count - 1; i >= (int)LevelID.Light_Intro; i--)
        {
            LevelID lid = (LevelID)i;
            yield return C_UnloadLevelScene(lid, null);
        }

        callback();
    }

    #region Load/Unload Levels/Menues
    /// <summary>
    /// Starts play at a level: it is flagged as the start-up level, the spawn point travels with
    /// the loaded event, and the view switches to the level when done.
    /// </summary>
    public void StartGameFromLevelScene(LevelID level, int spawnPointID)
    {
        GameCore.Get().StartCoroutine(C_LoadLevelScene(level,
            SwitchActiveLevel, true, false, new PlayerManager.PlayerSpawnPointData(level, spawnPointID)));
    }

    void LoadLevelDueToSerialize(LevelID level)
    {
        GameCore.Get().StartCoroutine(C_LoadLevelScene(level, SwitchActiveLevel, false, true));
    }

    IEnumerator C_Initialize()
    {
        AsyncOperation sceneOperation = SceneManager.LoadSceneAsync(MENU_SCENE_ID, LoadSceneMode.Additive);

        yield return new WaitUntil(() => { return sceneOperation.isDone; });
        Scene scene = SceneManager.GetSceneByBuildIndex(MENU_SCENE_ID);

        // Only the first root object is kept, and its active state stands for the whole menu
        // scene.
        GameObject rootObject = scene.GetRootGameObjects()[0];
        m_SceneRootObjects.Add(MENU_SCENE_ID, rootObject);

        SwitchActiveMenu();

        base.Initialize();
    }

    /// <summary>
    /// The callback runs last, after the loaded event; isStartUpLevel, loadDueToSerialize and
    /// spawnPlayerAt go into LevelLoadedEvent, and isStartUpLevel is also passed to
    /// CalculateLevelRootPosition.
    /// </summary>
    IEnumerator C_LoadLevelScene(LevelID level, Action callback = null,
        bool isStartUpLevel = false, bool loadDueToSerialize = false,
        PlayerManager.PlayerSpawnPointData? spawnPlayerAt = null,
        bool calculateRootPosition = false)
    {
        AssetDataLevels levelAssetData = AssetManager.GetAssetData<AssetDataLevels>();

        if (!levelAssetData._LevelDataDictionary.TryGetValue(level, out AssetDataLevels.LevelData levelData))
        {
            Debug.LogError("Can not load level scene " + level + " as there is no level data entry for it.");
            yield break;
        }

        // Fallback root used when the linked level is invalid or has no level data entry.
        Vector2 rootPosition = new Vector2(0f, 100f);
        if (calculateRootPosition)
        {
            if (levelData.LinkToLevel == LevelID.Invalid)
            {
                Debug.LogWarning("LoadLevelScene " + level + "with " + levelData.LinkToLevel
                    + " as a linked level scene will result in no linked level scene.");
            }
            else
            {
                if (!levelAssetData._LevelDataDictionary.TryGetValue(levelData.LinkToLevel, out AssetDataLevels.LevelData linkedLevelData))
                {
                    Debug.LogError("LoadLevelScene " + level + "Can not load linked level scene " + levelData.LinkToLevel
                        + " as there is no level data entry for it.");
                }
                else
                {
                    rootPosition = CalculateLevelRootPosition(level, levelData.LinkToLevel,
                        linkedLevelData.SceneID,
                        isStartUpLevel);
                }
            }
        }
        else
        {
            // Without calculation, the root stored by the bounds pass is used.
            rootPosition = levelData.generated_SceneRootWS;
        }

        // Registered before the first yield so that IsLevelLoaded sees the level while it loads.
        LoadedLevelData lld = new LoadedLevelData() { _LevelID = level };
        m_LoadedLevels.Add(lld);

        // Load asset bundle
        bool assetLoadDone = false;
        AssetManager.Get().TryLoadAssetBundleForLevel(level, () =>
        {
            assetLoadDone = true;
        });

        yield return new WaitUntil(() => { return assetLoadDone; });

        AsyncOperation sceneOperation = SceneManager.LoadSceneAsync(levelData.SceneID, LoadSceneMode.Additive);
        // With activation held back, Unity stops progress at 0.9 until activation is allowed, so
        // reaching 0.9 means loading is done.
        sceneOperation.allowSceneActivation = false;

        yield return new WaitUntil(() =>
        {
            return sceneOperation.progress >= 0.9f;
        });

        sceneOperation.allowSceneActivation = true;
        yield return new WaitUntil(() =>
        {
            var thisScene = SceneManager.GetSceneByBuildIndex(levelData.SceneID);
            return thisScene.IsValid();
        });


        Scene scene = SceneManager.GetSceneByBuildIndex(levelData.SceneID);

        // Polls once per frame, up to 2500 frames, for a root object; the first one found is moved
        // to the root position at z 0.
        int tries = 0;
        GameObject rootObject = null;
        while (tries < 2500)
        {
            var rootObjects = scene.GetRootGameObjects();

            if (rootObjects.Length >= 1)
            {
                rootObject = rootObjects[0];
                rootObject.transform.position = rootPosition.To3D_Z(0f);
                Debug.Log("Found root object in level " + level + " after " + tries + " tries");
                break;
            }

            tries++;
            yield return new WaitForEndOfFrame();
        }

        if (tries >= 2500)
        {
            Debug.LogError("Could not start Level " + level + " as there seem to be no root objects, even after " + 2500 + " tries");
            yield break;
        }

        // Waits for activation to finish before storing the root and firing the event.
        yield return new WaitUntil(() =>
        {
            return sceneOperation.isDone;
        });

        m_SceneRootObjects.Add(levelData.SceneID, rootObject);

        // The loaded event fires inside this level's scene context, which is unset right after.
        var ctx = SceneContext.LevelContext(level);
        EventManager.Get().FireEvent(new LevelLoadedEvent(level, isStartUpLevel, loadDueToSerialize, spawnPlayerAt));
        ctx.Unset();

        if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// Returns the world position, without z, of the first EndOfSceneMarker in the linked level's
    /// scene, matched by build index. Returns zero if the link is invalid, the linked level is not
    /// loaded, or its scene has no marker.
    /// </summary>
    private Vector2 CalculateLevelRootPosition(LevelID levelID, LevelID linkedLevelID, int linkedLevelBuildIndex,
        bool isStartupLevel)
    {
        if (linkedLevelID == LevelID.Invalid)
        {
            return Vector2.zero;
        }

        if (!IsLevelLoaded(linkedLevelID))
        {
            return Vector2.zero;
        }

        var ctx = SceneContext.LevelContext(linkedLevelID);
        var endSceneMarkers = System.Array.FindAll(UnityEngine.Object.FindObjectsOfType<EndOfSceneMarker>(), (eosm) => { return eosm.gameObject.scene.buildIndex == linkedLevelBuildIndex; });
        ctx.Unset();

        if (endSceneMarkers.Length == 0)
        {
            Debug.LogError("There is no endSceneMarker in level " + linkedLevelID);
            return Vector2.zero;
        }

        return endSceneMarkers[0].transform.position;
    }

    IEnumerator C_UnloadLevelScene(LevelID level, Action callback = null)
    {
        if (!AssetManager.GetAssetData<AssetDataLevels>()._LevelDataDictionary.TryGetValue(level, out AssetDataLevels.LevelData levelData))
        {
            Debug.LogError("Can not load level scene " + level + " as there is no level data entry for it.");
            yield break;
        }

        // Removed before unloading, so IsLevelLoaded is false while the unload is in progress.
        m_LoadedLevels.RemoveAll((lld) => { return lld._LevelID == level; });

        AsyncOperation sceneOperation = SceneManager.UnloadSceneAsync(levelData.SceneID);
        yield return new WaitUntil(() => { return sceneOperation.isDone; });

        AssetManager.Get().TryUnloadAssetBundleForLevel(level);
        m_SceneRootObjects.Remove(levelData.SceneID);

        EventManager.Get().FireEvent(new LevelUnLoadedEvent(level));

        if (callback != null)
        {
            callback();
        }
    }

    public void SwitchActiveMenu()
    {
        foreach (var kvp in m_SceneRootObjects)
        {
            kvp.Value.SetActive(kvp.Key == MENU_SCENE_ID);
        }

        m_ActiveSceneType = SceneType.Menu;
    }

    /// <summary>
    /// Shows every level root and hides the menu; with no level root it warns and falls back to
    /// menu view.
    /// </summary>
    public void SwitchActiveLevel()
    {
        bool hasActiveLevel = false;
        foreach (var kvp in m_SceneRootObjects)
        {
            bool isMenu = kvp.Key == MENU_SCENE_ID;
            kvp.Value.SetActive(!isMenu);
            hasActiveLevel |= !isMenu;
        }

        if (!hasActiveLevel)
        {
            Debug.LogWarning("Trying to switch to active level view without a level loaded.");
            SwitchActiveMenu();
            return;
        }

        m_ActiveSceneType = SceneType.Level;
    }

    /// <summary>
    /// Skips levels whose load has already begun.
    /// </summary>
    public void TryLoadLevelAsync(LevelID level, Action callback = null)
    {
        if (!IsLevelLoaded(level))
        {
            LoadLevelAsync(level, callback);
        }
    }

    void LoadLevelAsync(LevelID level, Action callback = null)
    {
        GameCore.Get().StartCoroutine(C_LoadLevelScene(level, callback));
    }

    /// <summary>
    /// Skips levels not recorded in m_LoadedLevels.
    /// </summary>
    public void TryUnloadLevelAsync(LevelID level, Action callback = null)
    {
        if (IsLevelLoaded(level))
        {
            UnloadLevelAsync(level, callback);
        }
    }

    void UnloadLevelAsync(LevelID level, Action callback = null)
    {
        GameCore.Get().StartCoroutine(C_UnloadLevelScene(level, callback));
    }
    #endregion

    #region Defered Object Initialization
    /// <summary>
    /// Queued actions run later, one per frame, from Tick.
    /// </summary>
    public void RegisterObjectDeferedInitialization(Action initializationAction)
    {
        m_DefferedInitializationQueue.Enqueue(initializationAction);
    }

    void TickDeferedObjectInitialization()
    {
        if (m_CurrentlyPerformingDefferedInitialization || m_DefferedInitializationQueue.Count == 0)
        {
            return;
        }

        GameCore.Get().StartCoroutine(C_DeferredObjectInitialization());
    }

    IEnumerator C_DeferredObjectInitialization()
    {
        // StartCoroutine runs up to the first yield at once, so the flag is set before Tick
        // returns; actions queued during the drain are run in the same pass.
        m_CurrentlyPerformingDefferedInitialization = true;

        while (m_DefferedInitializationQueue.Count != 0)
        {
            m_DefferedInitializationQueue.Dequeue()();
            yield return null;
        }

        m_CurrentlyPerformingDefferedInitialization = false;
    }
    #endregion
}
