/*
 * Base for game managers that keeps an initialized flag, set by Initialize and cleared by
 * Uninitialize, and offers empty tick, frame and serialization hooks for subclasses to override.
 * Serialize passes the flag by reference to the serializer under the key IsInitialized with a
 * default of false.
 */
using Bravibex;

[System.Serializable]
public class IManager
{
    public virtual void Initialize()
    {
        m_Initialized = true;
    }

    public virtual void Uninitialize()
    {
        m_Initialized = false;
    }

    public virtual void Tick()
    {

    }

    public virtual void OnLateTick()
    {

    }

    public virtual void OnFrame()
    {

    }

    public virtual void PreSerialize(Serializer serializer)
    {
        
    }

    public virtual void PostSerialize(Serializer serializer)
    {
        
    }

    public virtual void Serialize(Serializer serializer)
    {
        serializer.Serialize("IsInitialized", ref m_Initialized, false);
    }

    public bool IsInitialized()
    {
        return m_Initialized;
    }

    private bool m_Initialized;
}
