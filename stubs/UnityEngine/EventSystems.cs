// Stand-in for Unity's EventSystem: which UI object is selected and whether the pointer is over UI; no input module runs; not Unity's code.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// The last enabled EventSystem is <see cref="current"/>; when it is disabled or destroyed the previous enabled
    /// one (or null) takes over.
    /// </summary>
    public class EventSystem : MonoBehaviour
    {
        private static readonly List<EventSystem> s_Enabled = new List<EventSystem>();
        private GameObject m_CurrentSelected;
        private bool m_PointerOverGameObject;

        public static EventSystem current
        {
            get
            {
                for (int i = s_Enabled.Count - 1; i >= 0; --i)
                {
                    if (s_Enabled[i] == null)
                    {
                        s_Enabled.RemoveAt(i);
                    }
                }
                return s_Enabled.Count > 0 ? s_Enabled[s_Enabled.Count - 1] : null;
            }
        }

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            m_CurrentSelected = selected;
        }

        /// <summary>False unless the stand-in's own <see cref="SetPointerOverGameObject"/> said otherwise.</summary>
        public bool IsPointerOverGameObject()
        {
            return m_PointerOverGameObject;
        }

        /// <summary>Stand-in's own: the host or a test says whether the pointer is over a UI object.</summary>
        public void SetPointerOverGameObject(bool over)
        {
            m_PointerOverGameObject = over;
        }

        private void OnEnable()
        {
            s_Enabled.Remove(this);
            s_Enabled.Add(this);
        }

        private void OnDisable()
        {
            s_Enabled.Remove(this);
        }

        private void OnDestroy()
        {
            s_Enabled.Remove(this);
        }
    }
}
