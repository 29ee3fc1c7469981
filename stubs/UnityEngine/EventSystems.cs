// Stand-in for Unity's EventSystem: which UI object is selected and whether the pointer is over UI; no input module runs; not Unity's code.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    // The last enabled EventSystem is current; when it is disabled or destroyed the previous enabled one (or null)
    // takes over.
    public class EventSystem : MonoBehaviour
    {
        private static readonly List<EventSystem> s_Enabled = new List<EventSystem>();
        private GameObject m_CurrentSelected;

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

        // No pointer is read: never over a UI object.
        public bool IsPointerOverGameObject()
        {
            return false;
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
