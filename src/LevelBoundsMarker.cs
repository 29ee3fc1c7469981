/*
 * Marks level bounds in the editor for the scene manager's bounds pass.
 */
using UnityEngine;

public class LevelBoundsMarker : MonoBehaviour
{

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(0, 1, 0, 0.2f);
        // The box's corner sits at the position and it spans localScale, matching the Rect built
        // from it.
        Gizmos.DrawWireCube(transform.position + transform.localScale / 2f, transform.localScale);
    }
}
