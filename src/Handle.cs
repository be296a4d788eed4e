/*
 * Keeps a physics-driven object within m_maximumMovement of its starting position on each axis,
 * and flashes white when hit by a player or a falling player.
 */
using UnityEngine;

public class Handle : MonoBehaviour
{

    public float m_maximumMovement;
    Vector3 m_initialPosition;
    Rigidbody2D m_rb;
    private SpriteEffects m_vfx;

    void Awake()
    {
        m_vfx = gameObject.GetComponent<SpriteEffects>();
        m_rb = gameObject.GetComponent<Rigidbody2D>();
        if (m_rb != null)
        {
            // The start position is captured only once, here. Without a Rigidbody2D, FixedUpdate
            // does nothing.
            m_initialPosition = m_rb.position;
        }
    }

    void FixedUpdate()
    {
        if (m_rb == null)
        {
            return;
        }

        if (Mathf.Abs(m_rb.position.x - m_initialPosition.x) > m_maximumMovement
                || Mathf.Abs(m_rb.position.y - m_initialPosition.y) > m_maximumMovement)
        {
            // For example, with start (0,0), limit 1 and position (1.3, 0.4), the velocity is
            // zeroed and the body is placed at (1, 0.4).
            m_rb.velocity = Vector2.zero;
            m_rb.position = new Vector2(Mathf.Clamp(m_rb.position.x, m_initialPosition.x - m_maximumMovement, m_initialPosition.x + m_maximumMovement), Mathf.Clamp(m_rb.position.y, m_initialPosition.y - m_maximumMovement, m_initialPosition.y + m_maximumMovement));
        }
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.layer == GameConstants.Layers.Player || other.gameObject.layer == GameConstants.Layers.FallingPlayer)
        {
            m_vfx.FlashWhitePalette(0.1f);
        }
    }
}
