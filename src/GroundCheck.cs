/*
 * Reports whether a 2D box collider has something just beneath it by sweeping its bounds downward,
 * and draws the checked area as debug rays.
 */
using UnityEngine;

public class GroundCheck : MonoBehaviour
{
    public static bool IsGrounded(BoxCollider2D collider, float checkDistance, int layerMask = -1)
    {
        // An inactive object never counts as grounded.
        if (!collider.gameObject.activeSelf)
        {
            return false;
        }
        bool result = false;
        // The default of -1 stands for the two named ground layers; any other value is used as the
        // mask as given.
        if (layerMask == -1)
        {
            layerMask = LayerMask.GetMask("Ground", "Background Platform");
        }
        // The cast box is the collider's full bounds moved down by up to checkDistance, so a hit
        // means something lies within that gap.
        RaycastHit2D hit = Physics2D.BoxCast(collider.bounds.center, collider.bounds.size, 0f, Vector2.down, checkDistance, layerMask);
        result = hit.collider != null;
        // Green means grounded and red means not; the three rays outline both sides and the bottom
        // edge of the swept area.
        Color rayColor = result ? Color.green : Color.red;
        Debug.DrawRay(collider.bounds.center + new Vector3(collider.bounds.extents.x, 0), Vector2.down * (collider.bounds.extents.y + checkDistance), rayColor);
        Debug.DrawRay(collider.bounds.center - new Vector3(collider.bounds.extents.x, 0), Vector2.down * (collider.bounds.extents.y + checkDistance), rayColor);
        Debug.DrawRay(collider.bounds.center - new Vector3(collider.bounds.extents.x, collider.bounds.extents.y + checkDistance), Vector2.right * (collider.bounds.extents.x * 2), rayColor);
        return result;
    }
}
