// Stand-in for part of the Unity engine: GameObject (active state, layer, tag, scene, components) (written for this project, not Unity's code).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Mimics Unity's GameObject over a plain component list: components are built by
    /// Internal_Attach with their owner already set, behaviours are handed to EngineLoop, and
    /// activeInHierarchy comes from the activeSelf of the parent chain plus whether the root's
    /// scene is loaded.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal SceneData m_Scene;
        private Transform m_Transform;
        private string m_Tag = "Untagged";
        private int m_Layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, SceneManager.Internal_SceneForNewObjects)
        {
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, SceneData scene)
        {
            this.name = name;
            m_Scene = scene;
            m_Transform = (Transform)Internal_Attach(typeof(Transform));
            EngineLoop.Internal_RegisterGameObject(this);
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public int layer
        {
            get { return m_Layer; }
            // Any int is stored here, while Unity rejects a layer outside 0..31 with an error.
            set { m_Layer = value; }
        }

        public string tag
        {
            get { return m_Tag; }
            // Any other string is stored as given here, while Unity throws when the tag is not
            // defined in the project's tag list.
            set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        // False for prefabs and other assets, which are in no scene.
        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !Internal_ActiveChain)
                {
                    return false;
                }
                SceneData scene = Internal_SceneData;
                return scene != null && scene.m_Loaded;
            }
        }

        // activeSelf of this object and every parent (scene membership not considered).
        internal bool Internal_ActiveChain
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                {
                    if (!t.m_GameObject.m_ActiveSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        internal SceneData Internal_SceneData
        {
            get
            {
                Transform t = m_Transform;
                while (t.m_Parent != null)
                {
                    t = t.m_Parent;
                }
                return t.m_GameObject.m_Scene;
            }
        }

        public Scene scene
        {
            get { return new Scene(m_Destroyed ? null : Internal_SceneData); }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed)
            {
                return;
            }
            m_ActiveSelf = value;
            EngineLoop.Internal_RefreshHierarchy(this);
        }

        public bool CompareTag(string tag)
        {
            // A plain string comparison here; Unity reports an error when the tag is not defined.
            return m_Tag == tag;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (c is T typed)
                {
                    return typed;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        // Depth first from this object, through objects whose activeSelf chain is on.
        public T GetComponentInChildren<T>()
        {
            FindInChildren(this, out T found);
            return found;
        }

        private static bool FindInChildren<T>(GameObject go, out T found)
        {
            found = default(T);
            if (!go.Internal_ActiveChain)
            {
                return false;
            }
            foreach (Component c in go.m_Components)
            {
                if (c is T typed)
                {
                    found = typed;
                    return true;
                }
            }
            foreach (Transform child in go.m_Transform.m_Children)
            {
                if (FindInChildren(child.m_GameObject, out found))
                {
                    return true;
                }
            }
            return false;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        // Adds missing [RequireComponent] types first; Awake/OnEnable run now when the object is active.
        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed || componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract || componentType == typeof(Transform))
            {
                Debug.LogError("AddComponent failed: can't add a component of type '" + componentType + "' to '" + name + "'");
                return null;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                Type required = require.m_Type0;
                if (required != null && !required.IsAbstract && required != typeof(Transform) && GetComponent(required) == null)
                {
                    AddComponent(required);
                }
            }
            Component component = Internal_Attach(componentType);
            if (component is MonoBehaviour mb)
            {
                EngineLoop.Internal_Refresh(mb);
            }
            return component;
        }

        // Creates the component with its gameObject already set (visible in its constructor); sends no message.
        internal Component Internal_Attach(Type componentType)
        {
            Component component;
            Component.t_PendingOwner = this;
            try
            {
                component = (Component)Activator.CreateInstance(componentType, true);
            }
            catch (Exception e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
            finally
            {
                Component.t_PendingOwner = null;
            }
            component.m_GameObject = this;
            SerializedFields.FillNulls(component);
            m_Components.Add(component);
            if (component is MonoBehaviour mb)
            {
                EngineLoop.Internal_AddBehaviour(mb);
            }
            return component;
        }

        // Calls the method on every enabled MonoBehaviour of this object (one argument when value != null).
        public void SendMessage(string methodName, object value)
        {
            if (!activeInHierarchy)
            {
                return;
            }
            foreach (Component c in m_Components.ToArray())
            {
                // Disabled behaviours are skipped here, while Unity's SendMessage also calls
                // methods on disabled scripts; nor does this stub report an error when no
                // behaviour has the method, as Unity does by default.
                if (c is MonoBehaviour mb && !mb.m_Destroyed && mb.enabled)
                {
                    EngineLoop.Internal_SendMessage(mb, methodName, value);
                }
            }
        }
    }
}
