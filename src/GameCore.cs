/*
 * Acts as the scene's central driver. It owns one manager per ManagerType in a fixed array,
 * creates them at start and forwards Unity's FixedUpdate, Update and LateUpdate to each of them in
 * index order. Startup runs as a coroutine: it brings the core managers up one at a time, can
 * precompute level bounds, starts the first level, then creates the remaining managers and sets
 * m_Initialized, which every per-frame callback checks first. It also keeps a wall-clock tick
 * counter and pause flag, and saves or loads all state through one serializer pass.
 */
using JALVONEX.Events;
using JALVONEX.Misc;
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.LWRP;
using UnityEngine.UI;
using Bravibex;

[Serializable]
public class GameCore : MonoBehaviour
{
    public static System.Version VERSION = new System.Version(1, 0, 0);
    public bool m_RecalculateLevelsAndAreas = false;
    /// <summary>
    /// When set, the startup coroutine starts this level and spawn point instead of the one from
    /// AssetDataLevels; it is read once, after the core managers are up.
    /// </summary>
    [SerializeField] public static LevelID? s_StartFromLevel_Overwrite = null;
    public static int s_StartFromLevelSpawnPointID_Overwrite = 0;

    /// <summary>
    /// Assigned in Start and cleared in OnDestroy, so Get returns null before Start runs and after
    /// destruction; Exists lets callers check first.
    /// </summary>
    private static GameCore s_Instance;

    //Base-------------------------------------
    [Header("Base Values")]
    [SerializeField] bool m_Initialized;
    bool m_EnableDebugDrawing = false;
    [SerializeField] PlokothInput m_GameInput;
    public bool EnableDebugDrawing { get => m_EnableDebugDrawing; set => m_EnableDebugDrawing = value; }
    
    public static bool Exists()
    {
        return s_Instance != null;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public static GameCore Get()
    {
        return s_Instance;
    }

    void Start()
    {
        s_Instance = this;
        m_Initialized = false;

        Debug.Log("Starting with C# Version " + System.Environment.Version);

        InitializeInput();

        //Initialize all the managers
        InitializeCoreManagers();
    }

    void OnDestroy()
    {
        s_Instance = null;

        //Uninitialize all the managers
        UninitializeManagers();

        UninitialieInput();
    }

    void FixedUpdate()
    {
        if (!m_Initialized)
        {
            return;
        }

        if (!m_Paused)
        {
            // DateTime ticks are 100 ns, so 1,000,000 ticks is 0.1 s: the game tick counter
            // advances at most once per 100 ms of wall-clock time, whatever the fixed timestep is.
            // With DebugSound on, every tenth game tick, about once a second, fires a jump sound.
            if ((DateTime.Now.Ticks - m_LastGameTick) > 1000000)
            {
                m_LastGameTick = DateTime.Now.Ticks;
                m_GameTicks++;

                if (CheatManager.Get().DebugSound)
                {
                    if ((m_GameTicks % 10) == 0)
                    {
                        Debug.Log("SOUND!");
                        EventManager.Get().FireEvent(new PlaySoundEvent(SoundEvents.FX_Jump, this.gameObject));
                    }
                }                
            }
            // Managers are ticked on every fixed step while unpaused, not only when the game tick
            // advances; m_TickCalls counts these steps.
            OnTickManagers();
            
            m_TickCalls++;
        }
    }

    public void Update()
    {
        if (!m_Initialized)
        {
            return;
        }

        // Key-down state lasts one frame, so it is read once per frame here, not per fixed step.
        if (AcceptKeyboardInput() && Input.GetKeyDown(KeyCode.End))
        {
            m_EnableDebugDrawing = !m_EnableDebugDrawing;
        }

        // Frame and late-tick forwarding are not gated by m_Paused, so managers keep receiving
        // OnFrame and OnLateTick while the game is paused.
        OnFrameManagers();
    }

    private void LateUpdate()
    {
        if (!m_Initialized)
        {
            return;
        }

        OnLateTickManagers();
    }

    //Game input----------------------------------
    private void InitializeInput()
    {
        m_GameInput = new PlokothInput();
        m_GameInput.Player.Enable();

        // Each press of the pause action toggles the pause flag through HandleInputPause;
        // UninitialieInput removes this handler before disabling the actions.
        m_GameInput.Player.Pause.started += HandleInputPause;
        m_GameInput.Player.Pause.Enable();
    }

    private void UninitialieInput()
    {
        m_GameInput.Player.Pause.started -= HandleInputPause;
        m_GameInput.Player.Pause.Disable();

        m_GameInput.Player.Disable();
        m_GameInput = null;
    }

    /// <summary>
    /// Returns a reference to the field itself rather than its value, so an assignment through the
    /// result replaces the input instance stored here.
    /// </summary>
    public ref PlokothInput GetInput()
    {
        return ref m_GameInput;
    }

    private void HandleInputPause(InputAction.CallbackContext context)
    {
        SetPaused(!m_Paused);
    }

    //TIME---------------------------------

    [SerializeField] bool m_Paused;
    [SerializeField] GameTicks m_GameTicks;
    [SerializeField] int m_TickCalls;
    /// <summary>
    /// Wall-clock time, in DateTime ticks, of the last game tick; FixedUpdate compares it against
    /// DateTime.Now.
    /// </summary>
    [HideInInspector] long m_LastGameTick;

    public GameTicks GetCurrentTicks()
    {
        return m_GameTicks;
    }

    public int GetCurrentTickCalls()
    {
        return m_TickCalls;
    }

    private void InitializeGameTiming()
    {
        m_GameTicks = 0;
        m_TickCalls = 0;
        m_Paused = false;
        // Starting the reference time at now means the first game tick comes about 0.1 s after
        // initialization rather than at once.
        m_LastGameTick = DateTime.Now.Ticks;
    }

    public void SetPaused(bool paused)
    {
        m_Paused = paused;
    }

    public bool IsPaused()
    {
        return m_Paused;
    }

    private void SerializeGameTiming(Serializer serializer)
    {
        serializer.Serialize("Paused", ref m_Paused);
        // The stored wall-clock timestamp is restored on load, so if the save is more than 0.1 s
        // old the next unpaused fixed step advances the counter immediately.
        serializer.Serialize("LastGameTicks", ref m_LastGameTick);
        serializer.Serialize("GameTicks", ref m_GameTicks, true);
        serializer.Serialize("TickCalls", ref m_TickCalls);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public T GetManager<T>() where T : IManager
    {
        ManagerType managerType = ManagerFactory.GetManagerID<T>();
        return (T)GetManager(managerType);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public IManager GetManager(ManagerType managerType)
    {
        // Enum values at or above Count fall outside the array, so they log an error and return
        // null instead of throwing. A slot the startup coroutine has not filled yet also returns
        // null.
        if (managerType >= ManagerType.Count)
        {
            Debug.LogError("GetManager called on non existing manager");
            return null;
        }

        return m_Managers[(int)managerType];
    }

    //MUSIC--------------------------------------
    private void InitializeMusic()
    {
        SoundManager.Get().RegisterSoundRoot(GetComponent<AudioSource>());
    }

    //MANAGER STUFF--------------------------------------
    [HideInInspector, SerializeField] private IManager[] m_Managers = new IManager[(int)ManagerType.Count];

    private void InitializeCoreManagers()
    {
        // Replaces the serialized array with empty slots; the coroutine then fills the core
        // indices and OnInitializeCoreManagers fills the rest.
        m_Managers = new IManager[(int)ManagerType.Count];
        StartCoroutine(C_InitializeCoreManagers());
    }

    private IEnumerator C_InitializeCoreManagers()
    {
        //Initialize only core managers first
        //These managers are required for all other managers to work and hence can only be initialized in a staggered order
        for (int i = 0; i < (int)ManagerType.CountCoreManagers; ++i)
        {
            ManagerType managerType = (ManagerType)i;
            m_Managers[i] = ManagerFactory.CreateManager(managerType);
            m_Managers[i].Initialize();

            // Wait until manager is initialized
            yield return new WaitUntil(() => m_Managers[i].IsInitialized());
        }

        if(m_RecalculateLevelsAndAreas)
        {
            //Generate all level and all area bounds to ensure nothing has to be done at runtime
            bool recalculationDone = false;
            // The callback only sets a local flag, and the coroutine waits on it, so level startup
            // never begins while bounds are still being computed.
            GetManager<DynamicSceneManager>().RecalculateLevelAndAreaBounds(() => { recalculationDone = true; });

            yield return new WaitUntil(() => recalculationDone);
        }

        //Startup game
        if(s_StartFromLevel_Overwrite.HasValue)
        {
            GetManager<DynamicSceneManager>().StartGameFromLevelScene(s_StartFromLevel_Overwrite.Value, s_StartFromLevelSpawnPointID_Overwrite);
        }
        else
        {
            // Without an override, the start level comes from the level asset data; if it is
            // LevelID.Invalid no level is started here, yet initialization still completes.
            var dataStartLevel = AssetManager.GetAssetData<AssetDataLevels>();
            if (dataStartLevel.StartLevel != LevelID.Invalid)
            {
                GetManager<DynamicSceneManager>().StartGameFromLevelScene(dataStartLevel.StartLevel, dataStartLevel.StartSpawnPointID);
            }
        }
        
        OnInitializeCoreManagers();
    }

    private void OnInitializeCoreManagers()
    {
        // Game timing is reset only now, after the start level was requested, and m_Initialized is
        // set last so the Unity callbacks stay idle until every manager exists.
        InitializeGameTiming();
        InitializeNonCoreManagers();

        InitializeMusic();

        m_Initialized = true;
    }

    private void InitializeNonCoreManagers()
    {
        //Initialize the other managers
        for (int i = (int)ManagerType.CountCoreManagers; i < (int)ManagerType.Count; ++i)
        {
            ManagerType managerType = (ManagerType)i;
            m_Managers[i] = ManagerFactory.CreateManager(managerType);
            // Non-core managers are created and initialized in one pass without waiting on
            // IsInitialized, unlike the core ones.
            m_Managers[i].Initialize();
        }
    }

    private void UninitializeManagers()
    {
        //Uninitialize the managers
        for (int i = (int)ManagerType.Count - 1; i >= 0; --i)
        {
            m_Managers[i].Uninitialize();
        }
    }

    private void OnTickManagers()
    {
        // The menu check skips every manager, core ones included, and the same guard is repeated
        // in OnFrameManagers and OnLateTickManagers.
        if (GetManager<DynamicSceneManager>().GetActiveSceneType() == SceneType.Menu)
        {
            //Dont do a thing in Menu scene. Lets keep it static.
            return;
        }

        //Tick the managers
        for (int i = 0; i < (int)ManagerType.Count; ++i)
        {
            m_Managers[i].Tick();
        }
    }

    private void OnFrameManagers()
    {
        if (GetManager<DynamicSceneManager>().GetActiveSceneType() == SceneType.Menu)
        {
            //Dont do a thing in Menu scene. Lets keep it static.
            return;
        }

        for (int i = 0; i < (int)ManagerType.Count; ++i)
        {
            m_Managers[i].OnFrame();
        }
    }

    private void OnLateTickManagers()
    {
        if (GetManager<DynamicSceneManager>().GetActiveSceneType() == SceneType.Menu)
        {
            //Dont do a thing in Menu scene. Lets keep it static.
            return;
        }

        for (int i = 0; i < (int)ManagerType.Count; ++i)
        {
            m_Managers[i].OnLateTick();
        }
    }

    //SERIALIZATION--------------------------------------    
    private static string saveGameRelativePath = "/SaveGame.txt";
    private bool m_IsSerializing = false;

    public bool IsSerializing()
    {
        return m_IsSerializing;
    }

    public void SaveGame()
    {
        // m_IsSerializing rejects a save or load started while another is running; IsSerializing
        // exposes the flag to other code.
        if (m_IsSerializing)
        {
            return;
        }

        //Do saving
        m_IsSerializing = true;

        Debug.Log("Begin saving game ...");
        string pathToSave = Application.persistentDataPath + saveGameRelativePath;

        Serializer serializer = new Serializer();
        serializer.BeginSaving();

        // Every manager's PreSerialize runs first, then game timing and every manager's Serialize,
        // then every PostSerialize, each in index order. LoadGame runs the identical sequence, so
        // change both together to keep what is read aligned with what was written.
        for (int i = 0; i < (int)ManagerType.Count; i++)
        {
            m_Managers[i].PreSerialize(serializer);
        }

        SerializeGameTiming(serializer);

        for (int i = 0; i < (int)ManagerType.Count; i++)
        {
            m_Managers[i].Serialize(serializer);
        }

        for (int i = 0; i < (int)ManagerType.Count; i++)
        {
            m_Managers[i].PostSerialize(serializer);
        }

        byte[] saveData = serializer.EndSaving();

        // The whole file at persistentDataPath plus /SaveGame.txt is overwritten on each save.
        File.WriteAllBytes(pathToSave, saveData);
        Debug.Log("... saving game finished");

        m_IsSerializing = false;
    }

    public void LoadGame()
    {
        if (m_IsSerializing)
        {
            return;
        }

        //Do loading
        m_IsSerializing = true;

        Debug.Log("Begin loading game ...");
        string pathToLoad = Application.persistentDataPath + saveGameRelativePath;

        // A missing save file is logged as an error and the flag is cleared so a later save or
        // load can still run.
        if (!File.Exists(pathToLoad))
        {
            Debug.LogError("No save game found!");
            m_IsSerializing = false;
            return;
        }

        byte[] loadData = File.ReadAllBytes(pathToLoad);
        Serializer serializer = new Serializer();
        serializer.BeginLoading(loadData, false);

        for (int i = 0; i < (int)ManagerType.Count; i++)
        {
            m_Managers[i].PreSerialize(serializer);
        }

        SerializeGameTiming(serializer);

        for (int i = 0; i < (int)ManagerType.Count; i++)
        {
            m_Managers[i].Serialize(serializer);
        }

        for (int i = 0; i < (int)ManagerType.Count; i++)
        {
            m_Managers[i].PostSerialize(serializer);
        }

        serializer.EndLoading();

        Debug.Log("... loading game finished");
        m_IsSerializing = false;
    }

    //INPUT--------------------------------------

    public bool AcceptKeyboardInput()
    {
        // Keyboard shortcuts are accepted only while no UI element holds selection, so keys typed
        // into a selected UI control do not also toggle debug drawing.
        return EventSystem.current.currentSelectedGameObject == null;
    }

    public bool IsAnyUIElementHovered()
    {
        // True when the pointer is over any event-system object, letting callers ignore world
        // clicks that land on UI.
        return EventSystem.current.IsPointerOverGameObject();
    }
}
