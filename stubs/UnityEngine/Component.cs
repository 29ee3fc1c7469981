// Stand-in for part of the Unity engine: Component, Behaviour, MonoBehaviour, Transform (written for this project, not Unity's code).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        [ThreadStatic] internal static GameObject t_PendingOwner;
        internal GameObject m_GameObject;

        // Components are made by GameObject.AddComponent / Instantiate / bundle loading, which set the owner first.
        public Component()
        {
            // A component made any other way, such as with new, gets no owner here, so gameObject
            // stays null and tag, CompareTag and GetComponent throw NullReferenceException. Unity
            // instead warns that components can't be created with new.
            m_GameObject = t_PendingOwner;
            t_PendingOwner = null;
        }

        public GameObject gameObject
        {
            get { return m_GameObject; }
        }

        public Transform transform
        {
            get { return m_GameObject?.transform; }
        }

        public string tag
        {
            get { return m_GameObject.tag; }
            set { m_GameObject.tag = value; }
        }

        internal override string GetName()
        {
            return m_GameObject is null ? base.GetName() : m_GameObject.name;
        }

        internal override void SetName(string value)
        {
            if (m_GameObject is null)
            {
                base.SetName(value);
            }
            else
            {
                m_GameObject.name = value;
            }
        }

        public bool CompareTag(string tag)
        {
            return m_GameObject.CompareTag(tag);
        }

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return m_GameObject.GetComponentInChildren<T>();
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                if (this is MonoBehaviour mb)
                {
                    EngineLoop.Internal_Refresh(mb);
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_Enabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_OnEnableSent;
        internal bool m_Started;
        internal bool m_RefreshQueued;

        // Runs the routine to its first yield now; returns null (and logs) when the object is inactive.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return EngineLoop.Internal_StartCoroutine(this, routine);
        }

        // Ends the coroutine where it waits; it runs no further.
        public void StopCoroutine(Coroutine routine)
        {
            routine.Finish();
        }
    }

    // World position = parent position + parent rotation * (parent lossyScale * localPosition).
    public class Transform : Component
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        private Vector3 m_LocalPosition = Vector3.zero;
        private Quaternion m_LocalRotation = Quaternion.identity;
        private Vector3 m_LocalScale = Vector3.one;

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }

        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set
            {
                m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
                // A body placed this way stays there: the move it had queued for the next step is dropped.
                Rigidbody2D body = m_GameObject == null ? null : m_GameObject.GetComponent<Rigidbody2D>();
                if (body != null)
                {
                    body.Internal_DropPendingMove();
                }
            }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
        }

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        public int childCount
        {
            get { return m_Children.Count; }
        }

        public Transform GetChild(int index)
        {
            // An index out of range throws the list's ArgumentOutOfRangeException here, where
            // Unity throws its own "Transform child out of bounds" exception.
            return m_Children[index];
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            return position + rotation * Vector3.Scale(lossyScale, point);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position);
            return DivideScale(local, lossyScale);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent is object && parent.m_Destroyed)
            {
                parent = null;
            }
            if (ReferenceEquals(parent, m_Parent))
            {
                return;
            }
            for (Transform t = parent; t != null; t = t.m_Parent)
            {
                if (ReferenceEquals(t, this))
                {
                    Debug.LogError("Can't parent '" + name + "' to its own child");
                    return;
                }
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            m_GameObject.m_Scene = m_GameObject.Internal_SceneData;
            Internal_SetParentRaw(parent);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                m_LocalScale = parent == null ? worldScale : DivideScale(worldScale, parent.lossyScale);
            }
            EngineLoop.Internal_RefreshHierarchy(m_GameObject);
        }

        internal void Internal_SetParentRaw(Transform parent)
        {
            m_Parent?.m_Children.Remove(this);
            m_Parent = parent;
            parent?.m_Children.Add(this);
        }

        private static Vector3 DivideScale(Vector3 v, Vector3 scale)
        {
            return new Vector3(scale.x == 0f ? 0f : v.x / scale.x, scale.y == 0f ? 0f : v.y / scale.y, scale.z == 0f ? 0f : v.z / scale.z);
        }
    }
}
