/*
 * Owns the game's asset bundles and a table of asset data objects keyed by their type. Initialize
 * loads the base bundle from streaming assets, registers each IAssetDataObject in it, then loads
 * the bundle's remaining assets, while Uninitialize clears the tables and unloads every bundle.
 * Level bundles load asynchronously in a coroutine run on GameCore, with callbacks queued per
 * level until that load ends. The static GetAssetData<T> turns the type into its enum value and
 * reads the table of the manager registered with GameCore.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using System.Runtime.CompilerServices;

public class AssetManager : IManager
{
    private const bool USE_ASSET_BUNDLES = true;
    private const string PATH_BASE_BUNDLE = "bundles/base";
    private const string PATH_LEVEL_BUNDLES = "bundles/levels/";

    public override void Initialize()
    {
        // Loading runs before base.Initialize, so IsInitialized turns true only after the base
        // bundle load has finished or failed.
        LoadStartupAssetBundleAndAssetData();

        base.Initialize();
    }

    public override void Uninitialize()
    {
        m_GeneralAssetBundle = null;

        m_LevelAssetBundles.Clear();
        m_AssetDataObjects.Clear();

        // Passing true also destroys objects loaded from the bundles, so any asset handed out
        // earlier is no longer usable.
        AssetBundle.UnloadAllAssetBundles(true);

        base.Uninitialize();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static AssetManager Get()
    {
        return (AssetManager)GameCore.Get().GetManager(ManagerType.Asset);
    }

    public IAssetDataObject GetAssetData(AssetDataObjectType assetDataType)
    {
        IAssetDataObject assetDataObject;
        // A type with no entry leaves the out value null, and null is returned.
        m_AssetDataObjects.TryGetValue(assetDataType, out assetDataObject);
        return assetDataObject;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T GetAssetData<T>() where T : IAssetDataObject
    {
        AssetDataObjectType assetDataType = AssetDataObjectTypeHelper.GetEnumType<T>();
        // The cast assumes the entry stored under that enum value is a T; a missing entry comes
        // back as null.
        return (T)Get().GetAssetData(assetDataType);
    }

    public void TryUnloadAssetBundleForLevel(LevelID level)
    {
        if (!m_LevelAssetBundles.TryGetValue(level, out AssetBundle levelBundle))
        {
            Debug.LogError("Could not unload asset bundle for level " + level.ToString() + ": It was not loaded before");
            return;
        }

        // Assets loaded from this bundle are destroyed along with it before the level is
        // forgotten.
        levelBundle.Unload(unloadAllLoadedObjects: true);
        m_LevelAssetBundles.Remove(level);
    }

    private void LoadStartupAssetBundleAndAssetData()
    {
        m_GeneralAssetBundle = AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, PATH_BASE_BUNDLE));
        if (m_GeneralAssetBundle == null)
        {
            Debug.LogError("Could not load base asset bundle");
            return;
        }

        LoadAllAssetDataObjectsFromAssetBundle(m_GeneralAssetBundle);
        m_GeneralAssetBundle.LoadAllAssets();
    }

    private void LoadAllAssetDataObjectsFromAssetBundle(AssetBundle bundle)
    {
        // Clearing first means a second call replaces the table rather than adding to it.
        m_AssetDataObjects.Clear();
        IAssetDataObject[] assetDataObjects = bundle.LoadAllAssets<IAssetDataObject>();
        foreach (IAssetDataObject assetDataObj in assetDataObjects)
        {
            // Add throws on a duplicate key, so the bundle may hold at most one data object per
            // AssetDataObjectType.
            m_AssetDataObjects.Add(assetDataObj.GetAssetDataType(), assetDataObj);
        }
    }
    private void LoadAllAssetDataObjectsFromResources()
    {
        IAssetDataObject LoadAssetData(AssetDataObjectType assetDataType)
        {
            // The path is the enum name appended, e.g. Levels reads Data/AssetDataLevels; a
            // missing or mistyped asset gives null through the as cast.
            return Resources.Load("Data/AssetData" + assetDataType.ToString()) as IAssetDataObject;
        }

        m_AssetDataObjects.Clear();
        for (int i = 0; i < (int)AssetDataObjectType.Count; ++i)
        {
            AssetDataObjectType assetDataType = (AssetDataObjectType)i;
            // The indexer overwrites, so a null result is stored rather than throwing.
            m_AssetDataObjects[assetDataType] = LoadAssetData(assetDataType);
        }
    }

    public void TryLoadAssetBundleForLevel(LevelID level, Action callback = null)
    {
        // An already loaded level completes at once, and a request for a level still loading
        // waits for that load, so repeated requests never load the same bundle twice.
        if (m_LevelAssetBundles.ContainsKey(level))
        {
            callback?.Invoke();
            return;
        }
        if (m_LoadingLevelCallbacks.ContainsKey(level))
        {
            // += chains this callback onto the pending ones; a null callback leaves the chain
            // unchanged.
            m_LoadingLevelCallbacks[level] += callback;
            return;
        }

        //Get Name of Asset Bundle from AssetDataLevels
        AssetDataLevels assetDataLevels = GetAssetData<AssetDataLevels>();
        if (!assetDataLevels._LevelDataDictionary.TryGetValue(level, out AssetDataLevels.LevelData levelData))
        {
            Debug.LogError("LevelDataDictionary contains no LevelData for level " + level.ToString());
            // The callback still runs here, even though nothing was loaded.
            callback?.Invoke();
            return;
        }

        // Recording the level before the coroutine starts makes later requests join this load
        // instead of starting another.
        m_LoadingLevelCallbacks.Add(level, callback);
        GameCore.Get().StartCoroutine(C_LoadAssetBundleForLevel(level, levelData));       
    }

    System.Collections.IEnumerator C_LoadAssetBundleForLevel(LevelID level, AssetDataLevels.LevelData levelData)
    {
        AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(Path.Combine(Application.streamingAssetsPath, PATH_LEVEL_BUNDLES + levelData.AssetBundleName));
        yield return new WaitUntil(() => request.isDone);
        // The pending callbacks are removed before the result is checked, so the level no longer
        // counts as loading whatever the outcome.
        Action callback = m_LoadingLevelCallbacks[level];
        m_LoadingLevelCallbacks.Remove(level);

        if (request.assetBundle == null)
        {
            Debug.LogError("Could not load level asset bundle for level " + level.ToString());
            yield break;
        }

        if (!request.assetBundle.isStreamedSceneAssetBundle)
        {
            // Assets cannot be loaded from a streamed scene bundle, so only ordinary bundles are
            // loaded eagerly.
            request.assetBundle.LoadAllAssets();
        }
        m_LevelAssetBundles.Add(level, request.assetBundle);

        callback?.Invoke();
    }

    /// <summary>
    /// Static and separate from the manager's table, so it can read one data object from Resources,
    /// e.g. Sound reads Data/AssetDataSound.
    /// </summary>
    public static IAssetDataObject LoadAssetDataUnmanagedEditor(AssetDataObjectType assetDataType)
    {
        return Resources.Load("Data/AssetData" + assetDataType.ToString()) as IAssetDataObject;
    }

    private Dictionary<LevelID, AssetBundle> m_LevelAssetBundles = new Dictionary<LevelID, AssetBundle>();
    // The callbacks of every request for a level whose bundle is still loading.
    private Dictionary<LevelID, Action> m_LoadingLevelCallbacks = new Dictionary<LevelID, Action>();

    private Dictionary<AssetDataObjectType, IAssetDataObject> m_AssetDataObjects = new Dictionary<AssetDataObjectType, IAssetDataObject>();
    private AssetBundle m_GeneralAssetBundle;
}
