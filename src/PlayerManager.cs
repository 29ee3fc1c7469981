/*
 * Listens through EventManager for level loads, level unloads and player deaths, and answers no
 * events until Initialize has added those listeners. Each loaded level adds its spawn points,
 * reset-plant spawners, totems and blob hives to lists, which are pruned by level ID on unload. A
 * load can also spawn the player, open the menu or start gameplay, and place the player at a spawn
 * point read from a save. Each Tick, once a player exists, runs the menu check, the player unless
 * it is dying, the spawn-point check and then every entity. A death runs a coroutine that fades
 * the screen out, resets the player and entities, and fades it back in.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JALVONEX.Events;
using Bravibex;

/// <summary>
/// Owns the player and the entities of the loaded levels: spawns, ticks, respawns and saves the
/// player, and runs the game from the menu through the intro into gameplay.
/// </summary>
public class PlayerManager : IManager
{
    /// <summary>
    /// TickMenu moves Menu to Intro and StartGameplay sets Gameplay; the state is also saved and
    /// loaded.
    /// </summary>
    public enum GameState
    {
        Menu,
        Intro,
        Gameplay
    }

    /// <summary>
    /// TickMenu picks ArcadeMode only when the menu's current option is ArcadeMode, and NormalMode
    /// otherwise.
    /// </summary>
    public enum GameMode
    {
        NormalMode,
        ArcadeMode
    }

    /// <summary>
    /// Names a spawn point by its level and its PlayerSpawnPoint.Index.
    /// </summary>
    public struct PlayerSpawnPointData
    {
        public LevelID Level;
        public int Index;

        public PlayerSpawnPointData(LevelID level, int index)
        {
            Level = level;
            Index = index;
        }
    }

    /// <summary>
    /// A placed platform and the ticks it has left.
    /// </summary>
    private class Platform
    {
        public GameObject PlatformObject;
        /// <summary>
        /// Counted down once per TickEntities; a platform added with a PlatformTime of 3 goes 2, 1,
        /// 0 and is destroyed in the third tick.
        /// </summary>
        public GameTicks TicksLeft;
    }

    private GameState m_GameState = GameState.Menu;
    private GameMode m_GameMode = GameMode.NormalMode;
    /// <summary>
    /// Off until StartGameplay, and off again for the whole respawn fade.
    /// </summary>
    private bool m_AcceptPlayerInput = false;
    private bool m_RegainDashOnGroundContact = false;

    private PlayerController m_PlayerController;
    private PlayerSpawnPoint m_CurrentPlayerSpawnPoint;
    /// <summary>
    /// Set from death until the reset at the spawn point; the player is not ticked meanwhile, so it
    /// cannot die again.
    /// </summary>
    private bool m_PlayerDying = false;
    /// <summary>
    /// Set by loading a save game; the player is reset there once that level is loaded again.
    /// </summary>
    private PlayerSpawnPointData? m_SpawnPlayerAtAfterLoad;
    private MenuHandler m_MenuHandler;
    /// <summary>
    /// Set by GetNextSpiritTargetPosition, so PlaceSpiritsAtTotem hands the spirit to the totem
    /// chosen when its flight began, even if the player has moved since.
    /// </summary>
    private TotemComponent m_SpiritTargetTotem;

    /// <summary>
    /// These lists are filled per loaded level and pruned by level ID on unload; spawned reset
    /// plants come in through RegisterSpawnedResetPlant instead, and platforms are only removed by
    /// ticks or ResetEntities.
    /// </summary>
    private List<PlayerSpawnPoint> m_PlayerSpawnPoints = new List<PlayerSpawnPoint>();
    private List<BlobHive> m_BlobHives = new List<BlobHive>();
    private List<ResetPlantSpawner> m_ResetPlantSpawners = new List<ResetPlantSpawner>();
    private List<ResetPlantComponent> m_SpawnedResetPlants = new List<ResetPlantComponent>();
    private List<TotemComponent> m_Totems = new List<TotemComponent>();
    private List<Platform> m_Platforms = new List<Platform>();

    public GameState _GameState => m_GameState;
    public GameMode _GameMode => m_GameMode;
    public bool AcceptPlayerInput { get => m_AcceptPlayerInput; set => m_AcceptPlayerInput = value; }
    public bool RegainDashOnGroundContact { get => m_RegainDashOnGroundContact; set => m_RegainDashOnGroundContact = value; }

    public static PlayerManager Get()
    {
        return (PlayerManager)GameCore.Get().GetManager(ManagerType.Player);
    }

    /// <summary>
    /// Also gives the player's dash back or takes it, so the dash matches the flag at once.
    /// </summary>
    public static void SetRegainDashOnGroundContact(bool regainDash)
    {
        var playerManager = Get();
        playerManager.m_RegainDashOnGroundContact = regainDash;

        // Both branches use the player controller directly, so a player must have been spawned
        // first.
        if (regainDash)
        {
            playerManager.m_PlayerController.RegainDash(PlayerController.RegainDashContext.Default);
        }
        else
        {
            playerManager.m_PlayerController.TakeDash();
        }
    }

    #region Public
    public override void Initialize()
    {
        EventManager.Get().AddListener<LevelLoadedEvent>(OnLevelLoadedEvent);
        EventManager.Get().AddListener<LevelUnLoadedEvent>(OnLevelUnLoadedEvent);
        EventManager.Get().AddListener<PlayerDeathEvent>(OnPlayerDeathEvent);

        base.Initialize();
    }

    public override void Uninitialize()
    {
        // Delegate.Remove matches on target and method, so these method groups remove the exact
        // listeners Initialize added.
        EventManager.Get().RemoveListener<LevelLoadedEvent>(OnLevelLoadedEvent);
        EventManager.Get().RemoveListener<LevelUnLoadedEvent>(OnLevelUnLoadedEvent);
        EventManager.Get().RemoveListener<PlayerDeathEvent>(OnPlayerDeathEvent);

        base.Uninitialize();
    }

    public override void Tick()
    {
        // A start level without the asked spawn point leaves the game without a player.
        if (m_PlayerController == null)
        {
            return;
        }

        // The menu is checked before the player ticks, and the player still ticks while the menu
        // is up.
        if (m_GameState == GameState.Menu)
        {
            TickMenu();
        }

        if (!m_PlayerDying)
        {
            m_PlayerController.Tick();
        }

        // Runs after the player has moved this tick, so a spawn point is reached in the tick the
        // player overlaps it.
        TickPlayerSpawnPoints();
        TickEntities();
    }

    /// <summary>
    /// Keeps the current spawn point by level and index; loading resets the player there once
    /// that level is loaded again.
    /// </summary>
    public override void Serialize(Serializer serializer)
    {
        // The struct is a local copy, so the Serialize calls read from and write into its fields
        // and never into the spawn point itself.
        var spawnPoint = new PlayerSpawnPointData(m_CurrentPlayerSpawnPoint._LevelID, m_CurrentPlayerSpawnPoint.Index);
        serializer.Serialize("SpawnPointLevel", ref spawnPoint.Level, LevelID.Invalid);
        serializer.Serialize("SpawnPointIndex", ref spawnPoint.Index, 0);
        serializer.Serialize("GameMode", ref m_GameMode, GameMode.NormalMode);
        serializer.Serialize("GameState", ref m_GameState, GameState.Menu);
        serializer.Serialize("RegainDashOnGroundContact", ref m_RegainDashOnGroundContact, false);

        // The player is not moved here; OnLevelLoadedEvent looks up the stored index when a level
        // with the stored ID loads.
        if (serializer.IsLoading())
        {
            m_SpawnPlayerAtAfterLoad = spawnPoint;
        }
    }

    public PlayerController GetPlayerController()
    {
        return m_PlayerController;
    }

    public PlayerSpawnPoint GetCurrentPlayerSpawnPoint()
    {
        return m_CurrentPlayerSpawnPoint;
    }

    /// <summary>
    /// The player draws every tick, so one tick keeps a drawing until the next one replaces it.
    /// </summary>
    public int GetDebugDrawTickCountForPlayer()
    {
        return 1;
    }

    /// <summary>
    /// Called by the intro clip through MenuHandler.OnCutSceneFinished.
    /// </summary>
    public void OnIntroCutsceneFinished()
    {
        // The player becomes visible before gameplay starts in the area of the current spawn
        // point.
        m_PlayerController.SetVisible(true);
        StartGameplay(m_CurrentPlayerSpawnPoint._AreaID);
    }
    #endregion

    #region Game States
    private void TickMenu()
    {
        if (!m_MenuHandler._StartGameViaConfirmButton)
        {
            return;
        }

        // Cleared at once, so one confirm press starts the sequence only once.
        m_MenuHandler._StartGameViaConfirmButton = false;
        m_GameMode = m_MenuHandler.CurrentMenuOption == MenuHandler.MenuOption.ArcadeMode ? GameMode.ArcadeMode : GameMode.NormalMode;
        m_GameState = GameState.Intro;
        // The intro runs from here; OnIntroCutsceneFinished later moves the game to Gameplay.
        m_MenuHandler.StartGameSequence();
    }

    private void StartGameplay(AreaID area)
    {
        m_GameState = GameState.Gameplay;
        // Input is on before GameplayStartedEvent goes out, so its listeners already see it
        // enabled.
        AcceptPlayerInput = true;

        EventManager.Get().FireEvent(new GameplayStartedEvent());
        SoundManager.Get().FitSoundToArea(area);
    }
    #endregion

    #region Levels
    private void OnLevelLoadedEvent(LevelLoadedEvent e)
    {
        // Kept in a local list as well, so the index searches below look only at this level's
        // spawn points.
        var playerSpawnPoints = FindInLevel<PlayerSpawnPoint>(e.Level);
        m_PlayerSpawnPoints.AddRange(playerSpawnPoints);
        m_ResetPlantSpawners.AddRange(FindInLevel<ResetPlantSpawner>(e.Level));
        m_Totems.AddRange(FindInLevel<TotemComponent>(e.Level));
        RegisterBlobHives(e.Level);

        if (e.SpawnPlayerAt.HasValue)
        {
            // Find yields null when no spawn point has the index; SpawnPlayer then logs and
            // returns, and Tick does nothing while no player exists.
            SpawnPlayer(playerSpawnPoints.Find((spawnPoint) => spawnPoint.Index == e.SpawnPlayerAt.Value.Index), e.SpawnPlayerAt.Value);
        }

        if (e.StartGameFromLevel)
        {
            var levelData = AssetManager.GetAssetData<AssetDataLevels>();
            // The intro level starts in the menu, which waits for its confirm button.
            if (e.Level == levelData.LevelWithIntroCutscene)
            {
                // The first MenuHandler found among active objects, or null if there is none.
                m_MenuHandler = Object.FindObjectsOfType<MenuHandler>().FirstOrDefault();
            }
            else
            {
                // The indexer throws KeyNotFoundException for a level missing from the dictionary.
                StartGameplay(levelData._LevelDataDictionary[e.Level].Area);
            }
        }

        // A save naming another level keeps waiting until that level loads.
        if (m_SpawnPlayerAtAfterLoad.HasValue && m_SpawnPlayerAtAfterLoad.Value.Level == e.Level)
        {
            // The pending spawn point is looked up by index before it is cleared.
            m_CurrentPlayerSpawnPoint = playerSpawnPoints.Find((spawnPoint) => spawnPoint.Index == m_SpawnPlayerAtAfterLoad.Value.Index);
            m_SpawnPlayerAtAfterLoad = null;
            m_PlayerController.Reset(m_CurrentPlayerSpawnPoint.transform.position);
        }
    }

    private void OnLevelUnLoadedEvent(LevelUnLoadedEvent e)
    {
        // Platforms are not tied to a level and are left untouched here.
        m_PlayerSpawnPoints.RemoveAll((spawnPoint) => spawnPoint._LevelID == e.Level);
        m_BlobHives.RemoveAll((blobHive) => blobHive._LevelID == e.Level);
        m_ResetPlantSpawners.RemoveAll((spawner) => spawner._LevelID == e.Level);
        m_SpawnedResetPlants.RemoveAll((resetPlant) => resetPlant._LevelID == e.Level);
        m_Totems.RemoveAll((totem) => totem._LevelID == e.Level);
    }

    /// <summary>
    /// Components of active objects in the level's scene.
    /// </summary>
    private static List<T> FindInLevel<T>(LevelID level) where T : Component
    {
        int sceneID = AssetManager.GetAssetData<AssetDataLevels>()._LevelDataDictionary[level].SceneID;
        // FindObjectsOfType returns only active objects; those are kept whose scene build index
        // equals the level's SceneID.
        return new List<T>(System.Array.FindAll(Object.FindObjectsOfType<T>(), (component) => component.gameObject.scene.buildIndex == sceneID));
    }

    /// <summary>
    /// A blob that no hive lists gets a hive of its own.
    /// </summary>
    private void RegisterBlobHives(LevelID level)
    {
        var blobHives = FindInLevel<BlobHive>(level);

        foreach (var blob in FindInLevel<BlobComponent>(level))
        {
            // Checks each blob against every hive, including single-blob hives added earlier in
            // this loop.
            if (blobHives.Exists((blobHive) => blobHive.Blobs.Contains(blob)))
            {
                continue;
            }

            // The new hive sits on the blob's own object and is kept only in the manager's list.
            var singleBlobHive = blob.gameObject.AddComponent<BlobHive>();
            singleBlobHive.FitForSingleBlob(blob);
            blobHives.Add(singleBlobHive);
        }

        m_BlobHives.AddRange(blobHives);
    }
    #endregion

    #region Player
    private void SpawnPlayer(PlayerSpawnPoint spawnPoint, PlayerSpawnPointData spawnPlayerAt)
    {
        if (spawnPoint == null)
        {
            Debug.LogError("Could not spawn the player as level " + spawnPlayerAt.Level + " has no PlayerSpawnPoint with index " + spawnPlayerAt.Index);
            return;
        }

        m_CurrentPlayerSpawnPoint = spawnPoint;

        // The player joins the meta scene, so it survives the levels unloading around it.
        var ctx = SceneContext.MetaContext();
        var playerObject = Object.Instantiate(AssetManager.GetAssetData<AssetDataPlayer>().PlayerPrefab);
        ctx.Unset();

        m_PlayerController = playerObject.GetComponent<PlayerController>();
        m_PlayerController.Reset(spawnPoint.transform.position);
    }

    private void TickPlayerSpawnPoints()
    {
        foreach (var spawnPoint in m_PlayerSpawnPoints)
        {
            // The first other spawn point in list order that touches the player wins; the return
            // stops the loop once the current one changes.
            if (spawnPoint != m_CurrentPlayerSpawnPoint && spawnPoint.CollidesWithPlayer(m_PlayerController))
            {
                SetCurrentPlayerSpawnPoint(spawnPoint);
                return;
            }
        }
    }

    private void SetCurrentPlayerSpawnPoint(PlayerSpawnPoint spawnPoint)
    {
        var previousSpawnPoint = m_CurrentPlayerSpawnPoint;
        m_CurrentPlayerSpawnPoint = spawnPoint;

        // Fired on every change, whether or not the spawn point is visualized.
        EventManager.Get().FireEvent(new SpawnPointReachedEvent(spawnPoint));

        if (spawnPoint._IsVizualized)
        {
            var playerData = AssetManager.GetAssetData<AssetDataPlayer>();

            EventManager.Get().FireEvent(new PlaySoundEvent(SoundEvents.FX_Event_FirePlant, spawnPoint.gameObject));
            // The spawn point before may have been unloaded with its level.
            if (previousSpawnPoint != null && previousSpawnPoint._IsVizualized)
            {
                EventManager.Get().FireEvent(new PlaySoundEvent(SoundEvents.FX_Event_StopFirePlant, previousSpawnPoint.gameObject));
            }

            // Parented to the spawn point, so the effect is destroyed along with it; the offset is
            // applied in world space afterwards.
            var firePlant = Object.Instantiate(playerData.FirePlantParticleSystem, spawnPoint.transform);
            firePlant.transform.position = spawnPoint.transform.position + playerData.SavePointEffectOffset;
        }

        // The sound is refitted only when the area changes.
        if (previousSpawnPoint._AreaID != spawnPoint._AreaID)
        {
            SoundManager.Get().FitSoundToArea(spawnPoint._AreaID);
        }
    }

    private void OnPlayerDeathEvent(PlayerDeathEvent e)
    {
        // Set before the coroutine starts, so the next Tick already skips the player.
        m_PlayerDying = true;
        GameCore.Get().StartCoroutine(C_RespawnPlayer());
    }

    /// <summary>
    /// Fades the screen out, resets the player and the level's entities, and fades back in.
    /// </summary>
    private IEnumerator C_RespawnPlayer()
    {
        var playerData = AssetManager.GetAssetData<AssetDataPlayer>();
        var cameraManager = CameraManager.Get();

        AcceptPlayerInput = false;
        cameraManager.AddTrauma(AssetManager.GetAssetData<AssetDataCamera>().TraumaOnPlayerDeath);

        var effectRenderer = cameraManager.GetEffectRenderer();
        effectRenderer.material = playerData.ScreenDeathTransitionMaterial;
        effectRenderer.enabled = true;
        int mixFactorPropertyID = Shader.PropertyToID("_MixFactor");

        float time = 0f;
        // With a length of 0.5 and frames of 0.2 s the mix goes 0.4, 0.8, 1.2; the line after the
        // loop sets exactly 1, and a length of 0 skips the loop.
        while (time < playerData.ScreenDeathTransitionLength1stHalf)
        {
            time += Time.deltaTime;
            effectRenderer.material.SetFloat(mixFactorPropertyID, time / playerData.ScreenDeathTransitionLength1stHalf);
            yield return new WaitForEndOfFrame();
        }
        effectRenderer.material.SetFloat(mixFactorPropertyID, 1f);

        // The player and entities are reset while the screen is fully covered; clearing the dying
        // flag lets Tick run the player again.
        m_PlayerController.Reset(m_CurrentPlayerSpawnPoint.transform.position);
        m_PlayerDying = false;
        ResetEntities();

        time = 0f;
        while (time < playerData.ScreenDeathTransitionLength2ndHalf)
        {
            time += Time.deltaTime;
            effectRenderer.material.SetFloat(mixFactorPropertyID, 1f - time / playerData.ScreenDeathTransitionLength2ndHalf);
            yield return new WaitForEndOfFrame();
        }
        effectRenderer.material.SetFloat(mixFactorPropertyID, 0f);
        effectRenderer.enabled = false;

        // Input returns only after the fade-in has finished.
        AcceptPlayerInput = true;
    }
    #endregion

    #region Entities
    private void TickEntities()
    {
        foreach (var blobHive in m_BlobHives)
        {
            blobHive.TickBlobMovement();
        }

        foreach (var spawner in m_ResetPlantSpawners)
        {
            spawner.Tick();
        }

        // Backwards, as finished plants are removed on the way.
        for (int i = m_SpawnedResetPlants.Count - 1; i >= 0; --i)
        {
            // A true result from TickMovement means the plant is finished and is removed.
            if (m_SpawnedResetPlants[i].TickMovement())
            {
                RemoveResetPlant(m_SpawnedResetPlants[i]);
            }
        }

        for (int i = m_Platforms.Count - 1; i >= 0; --i)
        {
            m_Platforms[i].TicksLeft--;
            if (m_Platforms[i].TicksLeft <= 0)
            {
                Object.Destroy(m_Platforms[i].PlatformObject);
                m_Platforms.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// After a respawn: hives that are not deactivatable come back, every blob starts its movement
    /// again, spawned plants and platforms go and the spawners start over.
    /// </summary>
    private void ResetEntities()
    {
        foreach (var blobHive in m_BlobHives)
        {
            // Hives marked Deactivatebale keep their popped state; the others undo what PopBlob
            // did.
            if (!blobHive.Deactivatebale)
            {
                blobHive.SetBlobStates(BlobState.Default);
                blobHive.SetRelatedObjectsActive(false);
            }
            // Movement restarts for every hive, deactivatable or not.
            blobHive.ResetBlobMovements();
        }

        foreach (var resetPlant in m_SpawnedResetPlants)
        {
            Object.Destroy(resetPlant.gameObject);
        }
        m_SpawnedResetPlants.Clear();

        foreach (var spawner in m_ResetPlantSpawners)
        {
            spawner.ResetSpawnTimer();
        }

        foreach (var platform in m_Platforms)
        {
            Object.Destroy(platform.PlatformObject);
        }
        m_Platforms.Clear();
    }

    public void PopBlob(BlobComponent blob)
    {
        var blobHive = blob.ParentBlobHive;
        // Popping one blob sets the whole hive to Destroyed and turns its related objects on.
        blobHive.SetBlobStates(BlobState.Destroyed);
        blobHive.SetRelatedObjectsActive(true);

        // A one-blob hive plays the small sound, a larger one the big sound.
        EventManager.Get().FireEvent(new PlaySoundEvent(blobHive.Blobs.Count == 1 ? SoundEvents.FX_SmallBlop : SoundEvents.FX_BigBlob, blob.gameObject));
        CameraManager.Get().AddTrauma(AssetManager.GetAssetData<AssetDataCamera>().TraumaOnBlobPop);
        m_PlayerController.RegainDash(PlayerController.RegainDashContext.TemporaryReset);
    }

    public void RegisterSpawnedResetPlant(ResetPlantComponent resetPlant)
    {
        m_SpawnedResetPlants.Add(resetPlant);
    }

    public void PopResetPlant(ResetPlantComponent resetPlant)
    {
        RemoveResetPlant(resetPlant);
        m_PlayerController.RegainDash(PlayerController.RegainDashContext.TemporaryReset);
    }

    private void RemoveResetPlant(ResetPlantComponent resetPlant)
    {
        // Shared by the tick and the pop paths: the plant changes state, leaves the list and is
        // destroyed.
        resetPlant.TransitionToState(ResetPlantState.Destroyed, true);
        m_SpawnedResetPlants.Remove(resetPlant);
        Object.Destroy(resetPlant.gameObject);
    }

    /// <summary>
    /// A solid platform along the dash, PlatformWidth thick, that lasts PlatformTime ticks.
    /// </summary>
    public void AddPlatform(PlatformData platformData)
    {
        var playerData = AssetManager.GetAssetData<AssetDataPlayer>();
        var dash = platformData.End - platformData.Start;

        var platformObject = new GameObject("~ Platform");
        platformObject.layer = (int)GameLayer.Platform;
        // For Start (0,0) and End (4,3) the center is (2,1.5), the rotation is about 36.87 degrees
        // around z, and the collider below is 5 long.
        platformObject.transform.position = ((platformData.Start + platformData.End) / 2f).To3D_Z(0);
        platformObject.transform.rotation = Quaternion.FromToRotation(Vector3.right, dash.To3D_Z(0));

        var collider = platformObject.AddComponent<BoxCollider2D>();
        collider.size = new Vector2(dash.magnitude, playerData.PlatformWidth);

        var lineRenderer = platformObject.AddComponent<LineRenderer>();
        lineRenderer.material = playerData.PlatformMaterial;
        lineRenderer.startWidth = playerData.PlatformWidth;
        lineRenderer.endWidth = playerData.PlatformWidth;
        lineRenderer.positionCount = 2;
        // LineRenderer uses world space by default, so the dash ends are given as is and not
        // relative to the rotated object.
        lineRenderer.SetPosition(0, platformData.Start.To3D_Z(0));
        lineRenderer.SetPosition(1, platformData.End.To3D_Z(0));

        m_Platforms.Add(new Platform { PlatformObject = platformObject, TicksLeft = playerData.PlatformTime });
    }
    #endregion

    #region Spirits
    public void CollectFallenSpirit(FallenSpiritComponent fallenSpirit)
    {
        m_PlayerController.CollectFallenSpirit(fallenSpirit.transform.position, fallenSpirit.SpiritColor, fallenSpirit.SpiritMidColor);
    }

    public bool ShouldPlayerPlaceSpiritsAtTotem()
    {
        return GetTotemInReach() != null;
    }

    /// <summary>
    /// The totem in reach is remembered, so the spirit flying there is handed to it on arrival.
    /// </summary>
    public Vector3 GetNextSpiritTargetPosition()
    {
        // The totem is picked and remembered here, so the placement goes to it later.
        m_SpiritTargetTotem = GetTotemInReach();
        return m_SpiritTargetTotem.GetNextSpiritTargetPositionQueueStateIncrement();
    }

    public void PlaceSpiritsAtTotem(SpriteRenderer spirit)
    {
        m_SpiritTargetTotem.AddSpirit(spirit);
    }

    private TotemComponent GetTotemInReach()
    {
        var keyPlaceDistance = AssetManager.GetAssetData<AssetDataPlayer>().KeyPlaceDistance;
        // Compares squared distances in the XY plane: with KeyPlaceDistance 2, a totem at (1,1.5)
        // from the player gives 3.25, which is within 4; the first such totem in list order is
        // returned.
        return m_Totems.Find((totem) => (totem.transform.position.xy() - m_PlayerController.transform.position.xy()).sqrMagnitude <= keyPlaceDistance * keyPlaceDistance);
    }
    #endregion
}
