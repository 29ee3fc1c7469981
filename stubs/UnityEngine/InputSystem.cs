// Stand-in for the Input System package's InputAction: no devices are read; the host or a test feeds each action; not the package's code.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// An action holding one value (a float for buttons, a Vector2 for sticks). The stand-in's own device calls feed it:
    /// <list type="bullet">
    /// <item><see cref="Press"/>: value 1f; fires started then performed (started only if it was not already actuated).</item>
    /// <item><see cref="Release"/>: value 0f; fires canceled if it was actuated.</item>
    /// <item><see cref="SetValue{T}"/>: any value; a non-default value fires started (on the first actuation) then
    /// performed, the default value fires canceled (if it was actuated).</item>
    /// </list>
    /// Callbacks fire only while the action is enabled. Disable cancels an actuated action and drops its value.
    /// </summary>
    public class InputAction
    {
        public struct CallbackContext
        {
            private readonly InputAction m_Action;

            internal CallbackContext(InputAction action)
            {
                m_Action = action;
            }

            public InputAction action
            {
                get { return m_Action; }
            }

            public TValue ReadValue<TValue>() where TValue : struct
            {
                return m_Action == null ? default(TValue) : m_Action.ReadValue<TValue>();
            }
        }

        private readonly string m_Name;
        private bool m_Enabled;
        private object m_Value;
        private bool m_Actuated;

        public InputAction(string name = null)
        {
            m_Name = name;
        }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public string name
        {
            get { return m_Name; }
        }

        public bool enabled
        {
            get { return m_Enabled; }
        }

        public void Enable()
        {
            m_Enabled = true;
        }

        public void Disable()
        {
            if (!m_Enabled)
            {
                return;
            }
            bool wasActuated = m_Actuated;
            m_Actuated = false;
            m_Value = null;
            if (wasActuated)
            {
                canceled?.Invoke(new CallbackContext(this));
            }
            m_Enabled = false;
        }

        /// <summary>The current value; default when nothing was fed. A float action read as Vector2 (or the
        /// reverse) throws, as a mismatched read does in the package.</summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (m_Value == null)
            {
                return default(TValue);
            }
            if (m_Value is TValue value)
            {
                return value;
            }
            if (m_Value is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(TValue)))
            {
                return (TValue)Convert.ChangeType(m_Value, typeof(TValue), System.Globalization.CultureInfo.InvariantCulture);
            }
            throw new InvalidOperationException("Cannot read value of type '" + typeof(TValue).Name + "' from action '" + m_Name + "' holding a '" + m_Value.GetType().Name + "'");
        }

        /// <summary>Stand-in's own device call: a button goes down (value 1f).</summary>
        public void Press()
        {
            SetValue(1f);
        }

        /// <summary>Stand-in's own device call: a button goes up (value 0f).</summary>
        public void Release()
        {
            SetValue(0f);
        }

        /// <summary>Stand-in's own device call: the control now reads <paramref name="value"/>.</summary>
        public void SetValue<T>(T value) where T : struct
        {
            bool wasActuated = m_Actuated;
            m_Value = value;
            m_Actuated = !EqualityComparer<T>.Default.Equals(value, default(T));
            if (!m_Enabled)
            {
                return;
            }
            var context = new CallbackContext(this);
            if (m_Actuated)
            {
                if (!wasActuated)
                {
                    started?.Invoke(context);
                }
                performed?.Invoke(context);
            }
            else if (wasActuated)
            {
                canceled?.Invoke(context);
            }
        }
    }
}
