/*
 * Marks a camera anchor area: when an object tagged Player enters or leaves, it notifies
 * CameraManager, and GetTargetCameraPosition clamps the player's position into a padded rectangle
 * around the zone. Start makes the inner collider a trigger and the four optional edge colliders
 * solid, then disables the edge colliders until SetCameraCollidersActive(true).
 */
using UnityEngine;

public class CameraAnchorZone : MonoBehaviour
{
  [Header("Balancing")]
  [SerializeField]
  private bool m_UseInspectorSetup = true;
  
  [SerializeField]
  private float m_Width = 30f;

  [SerializeField]
  private float m_Height = 12f;

  [SerializeField]
  private float m_EnterPaddingX = 5f;

  [SerializeField]
  private float m_EnterPaddingY = 2f;

  [SerializeField]
  private float m_CameraZoom = 1.0f;
  public float CameraZoom => m_CameraZoom;

  [SerializeField]
  private BoxCollider2D m_ColliderInnerZone;

  [SerializeField]
  private BoxCollider2D m_CameraColliderLeft;

  [SerializeField]
  private BoxCollider2D m_CameraColliderRight;

  [SerializeField]
  private BoxCollider2D m_CameraColliderTop;

  [SerializeField]
  private BoxCollider2D m_CameraColliderBottom;

  void Start()
  {
    
    // Setup runs first so the edge colliders are already solid, not triggers, whenever they are
    // later enabled.
    SetupColliders();
    SetCameraCollidersActive( false );
  }

  public void OnZoneEnter( GameObject sender )
  {
    CameraManager.Get().OnPlayerEnteredAnchorZone( this );
  }

  public void OnZoneExit( GameObject sender )
  {
    CameraManager.Get().OnPlayerLeftAnchorZone( this );
  }

  void OnTriggerEnter2D( Collider2D other )
  {
    if ( other.CompareTag( "Player" ) ) OnZoneEnter( other.gameObject );
  }

  void OnTriggerExit2D( Collider2D other )
  {
    if ( other.CompareTag( "Player" ) ) OnZoneExit( other.gameObject );
  }

  /// <summary>
  /// Uses the collider's local size rather than its world bounds, taking the larger side: a 30 by
  /// 12 zone gives 15.
  /// </summary>
  public float GetInnerZoneHalfExtend()
  {
    return Mathf.Max( m_ColliderInnerZone.size.x, m_ColliderInnerZone.size.y ) / 2.0f;
  }

  public Vector2 GetTargetCameraPosition( Vector2 cameraSize, Vector2 playerPosition )
  {
    // Outer size is the inner bounds minus the zoom-scaled camera size plus padding on both sides.
    // With bounds 30x12, camera 16x9, zoom 1 and padding 5 and 2, this gives 30-16+10=24 by
    // 12-9+4=7; zoom 2 halves the camera to 8x4.5 and gives 32 by 11.5.
    Vector2 szOuterSide = m_ColliderInnerZone.bounds.size.xy() - (cameraSize * (1.0f / m_CameraZoom)) + new Vector2( 2.0f * m_EnterPaddingX, 2.0f * m_EnterPaddingY );

    // A camera larger than the zone plus its padding makes a side negative; flipping the sign
    // keeps the Bounds size valid. OnDrawGizmos shows this case in red.
    if ( szOuterSide.x < 0 )
    {
      szOuterSide.x *= -1;
    }

    if ( szOuterSide.y < 0 )
    {
      szOuterSide.y *= -1;
    }

    var outerSquare = new Bounds( transform.position, szOuterSide.To3D_Z(0.0f) );
    // Inside the rectangle the target is the player position itself; outside it is the nearest
    // edge point.
    Vector2 targetPoint = outerSquare.ClosestPoint( playerPosition );
    if ( CameraManager.Get().DoDebugRenderering )
    {
      DebugDrawingInterface.DrawPersistentXYRect( outerSquare.min, outerSquare.size, Color.blue, 100 );
      DebugDrawingInterface.DrawPersistentPointBox( targetPoint, 0.2f, Color.blue, 100 );
    }

    return targetPoint;
  }

  void OnDrawGizmos()
  {
    Gizmos.color = new Color(1.0f, 0.4f, 0.0f, 0.3f);
    Gizmos.DrawWireCube( transform.position, m_ColliderInnerZone.bounds.size );

    // Same outer-rectangle math, but using CameraManager's static camera size and without flipping
    // negative sides.
    var outer = new Bounds( transform.position, m_ColliderInnerZone.bounds.size - (CameraManager.GetCameraColliderSize_StaticValue().To3D_Z(0.0f) * (1.0f / m_CameraZoom)) + new Vector3( 2.0f * m_EnterPaddingX, 2.0f * m_EnterPaddingY, 0.0f ) );

    if ( outer.size.x < 0 ||  outer.size.y < 0)
    {
      Gizmos.color = new Color(1.0f, 0.0f, 0.0f, 0.5f);
      Gizmos.DrawWireCube( transform.position, outer.size );
    }
    else
    {
      Gizmos.color = new Color(0.5f, 1.0f, 1.0f, 0.3f);
      Gizmos.DrawWireCube( transform.position, outer.size );
    }
  }

  private void SetupColliders()
  {

    if ( m_CameraColliderLeft != null )
    {
      m_CameraColliderLeft.isTrigger = false;
    }

    if ( m_CameraColliderRight != null )
    {
      m_CameraColliderRight.isTrigger = false;
    }

    if ( m_CameraColliderTop != null )
    {
      m_CameraColliderTop.isTrigger = false; 
    }

    if ( m_CameraColliderBottom != null )
    {
      m_CameraColliderBottom.isTrigger = false;
    }

    // There is no null check here, so the inner collider must be assigned; as a trigger it lets
    // the player pass through.
    m_ColliderInnerZone.isTrigger = true;
  }

  /// <summary>
  /// Edge colliders left unassigned are skipped.
  /// </summary>
  public void SetCameraCollidersActive( bool active )
  {
    if ( m_CameraColliderLeft != null )
    {
      m_CameraColliderLeft.enabled = active;
    }

    if ( m_CameraColliderRight != null )
    {
      m_CameraColliderRight.enabled = active;
    }

    if ( m_CameraColliderTop != null )
    {
      m_CameraColliderTop.enabled = active; 
    }

    if ( m_CameraColliderBottom != null )
    {
      m_CameraColliderBottom.enabled = active;
    }
  }

  void OnValidate()
  {
  }
}
