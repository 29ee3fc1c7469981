// Stand-in for the Input System package's InputAction: no devices are read; the host or a test feeds each action; not the package's code.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    // An action holding one value (a float for buttons, a Vector2 for sticks), fed by the stand-in's own device calls
    // Press (1f), Release (0f) and SetValue: a non-default value fires started (on the first actuation) then performed,
    // the default value fires canceled (if it was actuated). Callbacks fire only while the action is enabled. Disable
    // cancels an actuated action and drops its value.
    public class InputAction
    {
        public struct CallbackContext
        {
            private readonly InputAction m_Action;

            internal CallbackContext(InputAction action)
            {
                m_Action = action;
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

        // The current value; default when nothing was fed. A float action read as Vector2 (or the reverse) throws, as
        // a mismatched read does in the package.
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

        public void Press()
        {
            SetValue(1f);
        }

        public void Release()
        {
            SetValue(0f);
        }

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
