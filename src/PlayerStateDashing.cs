using UnityEngine;

public class PlayerStateDashing : BasePlayerState
{
    public override void Enter()
    {
    }

    public override void Exit()
    {
        // Dash cleanup runs on every exit, including exits caused by a jump.
        m_Player.OnPostDash();
    }

    public override PlayerState? Tick()
    {       
        bool stateChange = false;

        // Except during a void dash, a wall jump, with its dash forces, ends the dash; a ground jump
        // cannot start while dashing.
        if (!m_Player.IsVoidDashing() && m_Player.CheckJump(currentlyDashing: true))
        {
            stateChange = true;
        }

        bool sucessfulDashMove = m_Player.PerformDash();
        // When a dash step does not finish, the dash can still end by distance, except during a
        // void dash.
        if (!sucessfulDashMove && !m_Player.IsVoidDashing())
        {
            sucessfulDashMove |= m_Player.CheckDashEndToDistance();
        }

        if (sucessfulDashMove)
        {
            stateChange = true;
        }

        if (stateChange)
        {
            return PlayerState.Default;
        }

        return null;
    }

    public override PlayerState GetState()
    {
        return PlayerState.Dashing;
    }
}
