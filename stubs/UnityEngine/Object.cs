// Stand-in for part of the Unity engine: UnityEngine.Object with Unity's null rule, ScriptableObject (written for this project, not Unity's code).
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        private static int s_NextInstanceID;
        private readonly int m_InstanceID;
        private string m_Name = "";
        internal bool m_Destroyed;
        internal bool m_DestroyQueued;

        public Object()
        {
            m_InstanceID = Interlocked.Increment(ref s_NextInstanceID);
            EngineLoop.Internal_Register(this);
        }

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName()
        {
            return m_Name;
        }

        internal virtual void SetName(string value)
        {
            m_Name = value ?? "";
        }

        /// <summary>
        /// Unity's Object.Equals uses the same destroyed-counts-as-null rule as ==, so in Unity a
        /// destroyed object's Equals(null) is true. Here Equals is plain reference identity, so it
        /// gives false, and it can disagree with == for destroyed objects.
        /// </summary>
        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return m_InstanceID;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static implicit operator bool(Object exists)
        {
            return !(exists is null) && !exists.m_Destroyed;
        }

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = x is null || x.m_Destroyed;
            bool yNull = y is null || y.m_Destroyed;
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        // Destroys at the end of the current frame (EngineLoop.Frame).
        public static void Destroy(Object obj)
        {
            EngineLoop.Internal_Destroy(obj);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Instantiate(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Instantiate(original, parent);
        }

        // Components (and GameObjects) of active objects in loaded scenes; other objects (assets) when still alive.
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> result = new List<T>();
            foreach (Object obj in EngineLoop.Internal_AllObjects())
            {
                if (obj.m_Destroyed || !(obj is T typed))
                {
                    continue;
                }
                if (obj is GameObject go && !go.activeInHierarchy)
                {
                    continue;
                }
                if (obj is Component c && (c.m_GameObject is null || !c.m_GameObject.activeInHierarchy))
                {
                    continue;
                }
                result.Add(typed);
            }
            return result.ToArray();
        }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T so = (T)Activator.CreateInstance(typeof(T), true);
            SerializedFields.FillNulls(so);
            so.Internal_SendCreated();
            return so;
        }

        // Awake and OnEnable, as Unity sends them to a new or loaded ScriptableObject.
        internal void Internal_SendCreated()
        {
            EngineLoop.Internal_SendMessage(this, "Awake");
            EngineLoop.Internal_SendMessage(this, "OnEnable");
        }
    }
}
