/*
 * Abstract player state bound to a PlayerController by Initialize; Tick returns the next state, or
 * null to stay.
 */
using UnityEngine;

public abstract class BasePlayerState
{
    protected PlayerController m_Player;

    public void Initialize(PlayerController player)
    {
        this.m_Player = player;
    }

    public abstract void Enter();
    public abstract PlayerState? Tick();
    public abstract void Exit();
    public abstract PlayerState GetState();
}
