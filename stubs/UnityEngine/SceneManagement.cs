// Stand-in for part of the Unity engine: scenes and SceneManager (written for this project, not Unity's code).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Keeps loaded scenes as records in one list, each with a handle counted up from 1, and hands
    /// out Scene values that point at a record and stop being valid once it is unloaded. A load,
    /// direct or through an operation the engine loop ticks each frame, adds a record and makes it
    /// active while its content is built; an exception from the builder is logged and the load
    /// still completes. A Single load first unloads every loaded scene by destroying its root
    /// objects at once, and an additive load puts the previous scene back as active afterwards if
    /// it is still loaded. A reset unloads everything and starts over with build index 0 loaded and
    /// active.
    /// </summary>
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    internal sealed class SceneData
    {
        internal readonly int m_Handle;
        internal readonly int m_BuildIndex;
        internal bool m_Loaded;

        internal SceneData(int handle, int buildIndex)
        {
            m_Handle = handle;
            m_BuildIndex = buildIndex;
        }

        internal string Name
        {
            get { return "Scene" + m_BuildIndex; }
        }
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData m_Data;

        internal Scene(SceneData data)
        {
            m_Data = data;
        }

        public int handle
        {
            get { return m_Data == null ? 0 : m_Data.m_Handle; }
        }

        public int buildIndex
        {
            get { return IsValid() ? m_Data.m_BuildIndex : -1; }
        }

        // "Scene<buildIndex>" (the stand-in has no scene files to take names from).
        public string name
        {
            get { return IsValid() ? m_Data.Name : null; }
        }

        public bool isLoaded
        {
            // Always equal to IsValid here, since a record joins the list only once its scene is
            // fully made, unlike Unity, where a scene still being loaded is already valid but not
            // yet loaded.
            get { return IsValid(); }
        }

        public bool IsValid()
        {
            return m_Data != null && m_Data.m_Loaded;
        }

        // Parentless objects of the scene, in the order they were made.
        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            if (IsValid())
            {
                foreach (GameObject go in EngineLoop.Internal_GameObjects)
                {
                    if (!go.m_Destroyed && go.transform.m_Parent is null && go.m_Scene == m_Data)
                    {
                        roots.Add(go);
                    }
                }
            }
            return roots.ToArray();
        }

        public bool Equals(Scene other)
        {
            return m_Data == other.m_Data;
        }

        public override bool Equals(object other)
        {
            return other is Scene scene && Equals(scene);
        }

        public override int GetHashCode()
        {
            return handle;
        }
    }

    public static class SceneManager
    {
        private static readonly List<SceneData> s_Scenes = new List<SceneData>();
        private static readonly Dictionary<int, Action<Scene>> s_Content = new Dictionary<int, Action<Scene>>();
        private static SceneData s_Active;
        private static int s_NextHandle;
        internal static int s_CreatingAssets;

        static SceneManager()
        {
            Internal_Reset();
        }

        // The scene new GameObjects join: the active one, or none while bundle assets are being made.
        internal static SceneData Internal_SceneForNewObjects
        {
            get { return s_CreatingAssets > 0 ? null : s_Active; }
        }

        internal static void Internal_Reset()
        {
            foreach (SceneData data in s_Scenes)
            {
                data.m_Loaded = false;
            }
            s_Scenes.Clear();
            s_Content.Clear();
            s_CreatingAssets = 0;
            s_Active = AddScene(0);
        }

        public static int sceneCount
        {
            get { return s_Scenes.Count; }
        }

        // Stand-in's own: what a build index holds. When that scene loads, build runs with the new scene active, so
        // the objects it creates join it (their Awake/OnEnable run after build returns). Without content a loaded
        // scene holds one empty root GameObject named after the scene. Null removes the content.
        public static void SetSceneContent(int buildIndex, Action<Scene> build)
        {
            if (build == null)
            {
                s_Content.Remove(buildIndex);
            }
            else
            {
                s_Content[buildIndex] = build;
            }
        }

        public static Scene GetActiveScene()
        {
            return new Scene(s_Active);
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid())
            {
                Debug.LogError("SetActiveScene: the scene is not loaded");
                return false;
            }
            s_Active = scene.m_Data;
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= s_Scenes.Count)
            {
                throw new ArgumentException("Invalid scene index " + index);
            }
            return new Scene(s_Scenes[index]);
        }

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            foreach (SceneData data in s_Scenes)
            {
                if (data.m_BuildIndex == buildIndex)
                {
                    return new Scene(data);
                }
            }
            return new Scene(null);
        }

        // Synchronous in the stand-in; unloads every loaded scene first and makes the new one active.
        public static void LoadScene(int sceneBuildIndex)
        {
            Internal_Load(sceneBuildIndex, LoadSceneMode.Single);
        }

        // progress 0.45, then 0.9 on the next frame; the scene is made on the frame after that (held at 0.9 while
        // allowSceneActivation is false), when isDone turns true.
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            SceneLoadOperation operation = new SceneLoadOperation(sceneBuildIndex, mode);
            EngineLoop.Internal_AddOperation(operation);
            return operation;
        }

        // The scene's objects are destroyed (OnDisable/OnDestroy) on the next frame, when isDone turns true.
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex)
        {
            Scene scene = GetSceneByBuildIndex(sceneBuildIndex);
            if (!scene.IsValid())
            {
                Debug.LogError("UnloadSceneAsync: the scene to unload is invalid");
                return null;
            }
            SceneUnloadOperation operation = new SceneUnloadOperation(scene.m_Data);
            EngineLoop.Internal_AddOperation(operation);
            return operation;
        }

        private static SceneData AddScene(int buildIndex)
        {
            SceneData data = new SceneData(++s_NextHandle, buildIndex);
            data.m_Loaded = true;
            s_Scenes.Add(data);
            return data;
        }

        internal static void Internal_Load(int buildIndex, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData old in s_Scenes.ToArray())
                {
                    Internal_Unload(old);
                }
            }
            SceneData data = AddScene(buildIndex);
            SceneData previous = s_Active;
            s_Active = data;
            EngineLoop.Internal_BeginDefer();
            try
            {
                if (s_Content.TryGetValue(buildIndex, out Action<Scene> build))
                {
                    build(new Scene(data));
                }
                else
                {
                    new GameObject(data.Name);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                if (mode == LoadSceneMode.Additive && s_Active == data && previous != null && previous.m_Loaded)
                {
                    s_Active = previous;
                }
                EngineLoop.Internal_EndDefer();
            }
        }

        internal static void Internal_Unload(SceneData data)
        {
            if (!data.m_Loaded)
            {
                return;
            }
            foreach (GameObject root in new Scene(data).GetRootGameObjects())
            {
                EngineLoop.Internal_DestroyNow(root);
            }
            data.m_Loaded = false;
            s_Scenes.Remove(data);
            if (s_Active == data)
            {
                s_Active = s_Scenes.Count > 0 ? s_Scenes[0] : null;
            }
        }

        private sealed class SceneLoadOperation : AsyncOperation
        {
            private readonly int m_BuildIndex;
            private readonly LoadSceneMode m_Mode;
            private int m_Ticks;

            internal SceneLoadOperation(int buildIndex, LoadSceneMode mode)
            {
                m_BuildIndex = buildIndex;
                m_Mode = mode;
            }

            internal override bool Internal_Tick()
            {
                m_Ticks++;
                if (m_Ticks < 3 || !allowSceneActivation)
                {
                    SetProgress(m_Ticks == 1 ? 0.45f : 0.9f);
                    return false;
                }
                Internal_Load(m_BuildIndex, m_Mode);
                SetDone();
                return true;
            }
        }

        private sealed class SceneUnloadOperation : AsyncOperation
        {
            private readonly SceneData m_Data;

            internal SceneUnloadOperation(SceneData data)
            {
                m_Data = data;
            }

            internal override bool Internal_Tick()
            {
                Internal_Unload(m_Data);
                SetDone();
                return true;
            }
        }
    }
}
