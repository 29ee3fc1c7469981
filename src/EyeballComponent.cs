using UnityEngine;

/// <summary>
/// Offsets the eye from its resting point toward the player by up to MaxMoveDistance.
/// </summary>
public class EyeballComponent : MonoBehaviour
{
    // PUBLIC
    // INSTANCE
    public float MaxMoveDistance = 0.1f;
    public float MaxMoveAtToPlayerDistance = 5f;
    //--------------

    // PRIVATE
    // INSTANCE
    private Vector2 m_StartPosition;

    private PlayerController m_Player;

    private bool m_Ready = false;
    //--------------

    // MONOBEHAVIOUR
    // UNITY
    private void Update()
    {
        // Just retry every update until the PlayerController object is set. This will make the eyeball a bit unresponsive when spawned at runtime.
        {
            if (m_Player == null)
            {
                m_Player = PlayerManager.Get()?.GetPlayerController();

                if (m_Player == null)
                {
                    return;
                }
            }
        }

        // Only interact once the player is close enough. Otherwise this component will always be updating.
        {
            if (!m_Ready)
            {
                // The rest position is captured only once the player is within 22 units. Moving
                // the object before that shifts where it rests.
                Vector2 playerToThis = m_Player.transform.position.xy() - transform.position.xy();
                if (Vector2.SqrMagnitude(playerToThis) < 22f * 22f)
                {
                    m_Ready = true;
                    m_StartPosition = transform.position.xy();
                }

                return;
            }
        }

        // Once the player is close enough start doing the magic.
        {
            Vector2 playerToThis = m_Player.transform.position.xy() - m_StartPosition;

            // The farther away from the player - the more it points in the player's direction.
            float distance = playerToThis.magnitude;
            // The offset grows linearly with distance and saturates at MaxMoveAtToPlayerDistance.
            // With the defaults, a player 2.5 units away gives 0.05.
            float distanceFactor = (Mathf.Clamp(distance / MaxMoveAtToPlayerDistance, 0f, 1f));

            // If the player stands exactly on m_StartPosition, distance is 0 and this divides by
            // zero.
            transform.position = (m_StartPosition + playerToThis / distance * distanceFactor * MaxMoveDistance).To3D_Z(0f);
        }
    }
    //--------------

    // GIZMO
    private void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position, MaxMoveDistance);
    }
    //--------------
}
