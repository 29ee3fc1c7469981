/*
 * Default state: gravity and resistance, a jump check, then a move, with CheckDash's result as the
 * next state.
 */
using UnityEngine;

public class PlayerStateDefault : BasePlayerState
{
    public override void Enter()
    {
    }

    public override void Exit()
    {
    }

    public override PlayerState GetState()
    {
        return PlayerState.Default;
    }

    public override PlayerState? Tick()
    {
        // Gravity is skipped only when there is ground contact and GroundedSince is 0.
        if (!m_Player.HasGroundContact || (m_Player.GroundedSince != 0))
        {
            m_Player.ApplyGravity();
        }
        
        m_Player.ApplyResistance();
        
        m_Player.CheckJump(currentlyDashing: false);

        var desiredMove = m_Player.CalculateDesiredMove();
        // PerformMove runs only if either axis reaches Mathf.Epsilon.
        if (Mathf.Abs(desiredMove.x) >= Mathf.Epsilon || Mathf.Abs(desiredMove.y) >= Mathf.Epsilon)
        {
            m_Player.PerformMove(desiredMove);
        }

        // A null result keeps this state.
        return m_Player.CheckDash();
    }
}
