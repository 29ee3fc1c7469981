using System;
using System.Collections.Generic;

namespace JALVONEX.Events
{
    /// <summary>
    /// Marks a class as an event that the EventManager can deliver.
    /// </summary>
    public interface IGameEvent
    {
    }

    /// <summary>
    /// Delivers each fired event to the listeners registered for its type, in the order they were added.
    /// EventManager.Get() and Singleton&lt;EventManager&gt;.Get() are the same instance.
    /// </summary>
    public class EventManager : Misc.Singleton<EventManager>
    {
        private Dictionary<Type, Delegate> m_Listeners = new Dictionary<Type, Delegate>();

        public void AddListener<T>(Action<T> listener) where T : IGameEvent
        {
            m_Listeners.TryGetValue(typeof(T), out Delegate existing);
            m_Listeners[typeof(T)] = Delegate.Combine(existing, listener);
        }

        public void RemoveListener<T>(Action<T> listener) where T : IGameEvent
        {
            if (m_Listeners.TryGetValue(typeof(T), out Delegate existing))
            {
                m_Listeners[typeof(T)] = Delegate.Remove(existing, listener);
            }
        }

        public void FireEvent<T>(T gameEvent) where T : IGameEvent
        {
            if (m_Listeners.TryGetValue(typeof(T), out Delegate listeners) && listeners != null)
            {
                ((Action<T>)listeners).Invoke(gameEvent);
            }
        }
    }
}
