using System;

namespace Bravibex
{
    // usefull for e.g. begin and end tracing enclosing scopes
    public struct ScopedHelper : IDisposable
    {
        private ScopedHelperFunction m_ScopedHelperFunction;

        public ScopedHelper(ScopedHelperFunction fun)
        {
            m_ScopedHelperFunction = fun;
        }

        public void Dispose()
        {
            // Runs the callback on every Dispose call; a default-constructed instance holds a null
            // callback, so disposing it throws.
            m_ScopedHelperFunction();
        }

        // disable warning of unused constructor 
        public void DisableUnusedWarning()
        {
        }
    }
}
