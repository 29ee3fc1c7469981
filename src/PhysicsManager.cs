using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Owns the 2D physics step: the automatic simulation is off and each tick steps it by the fixed
/// step unless it is paused. Pausing stops only the physics, not scaled time.
/// </summary>
public class PhysicsManager : IManager
{
    private bool m_SimulationPaused = false;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static PhysicsManager Get()
    {
        return (PhysicsManager)GameCore.Get().GetManager(ManagerType.Physics);
    }

    public override void Initialize()
    {
        Physics2D.autoSimulation = false;
        base.Initialize();
    }

    public override void Uninitialize()
    {
        Physics2D.autoSimulation = true;
        base.Uninitialize();
    }

    public override void Tick()
    {
        if (!m_SimulationPaused)
        {
            Physics2D.Simulate(Time.fixedDeltaTime);
        }
    }

    public void SetPhysicsSimulationPaused(bool paused)
    {
        m_SimulationPaused = paused;
    }
}
