/*
 * Pushes any rigidbody entering its trigger along its own right axis while active. Update copies
 * the active state onto the collider and the animator parameter each frame, taking it from
 * m_toggle when one is set.
 */
using UnityEngine;
using NaughtyAttributes;

public class Booster : MonoBehaviour
{
    public float m_boostPower;

    public UV m_toggle;
    
    [Header("Animation")]
    public Animator m_animator;
    
    [AnimatorParam("m_animator")]
    public string m_activeParameter;

    private bool m_isActive;
    private BoxCollider2D m_collider;
    private SpriteEffects m_vfx;

    private void Awake()
    {
        m_animator = gameObject.GetComponent<Animator>();
        m_collider = gameObject.GetComponent<BoxCollider2D>();
        m_vfx = gameObject.GetComponent<SpriteEffects>();
    }

    void Update()
    {
        // When m_toggle is set, its BinaryValue overrides SetActive and ToggleActive on the next
        // frame. Without it, m_isActive keeps whatever those methods set.
        if (m_toggle != null)
        {
            m_isActive = (m_toggle.BinaryValue == 1);
        }

        m_collider.enabled = m_isActive;
        m_animator.SetBool(m_activeParameter, m_isActive);
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!m_isActive)
        {
            return;
        }

        var rb = other.gameObject.GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            return;
        }

        Player player = other.gameObject.GetComponent<Player>();
        // Players riding the puck or sliding still get the push, but no aftertouch call.
        if (player != null && !player.IsRidingPuck && !player.IsSliding)
        {
            player.TriggerAftertouch(0.0f);
        }

        // transform.right is a unit vector, so the force magnitude equals m_boostPower whatever
        // the rotation; a power of 10 pushes with 10.
        rb.AddForce(m_boostPower * transform.right);
        m_vfx.FlashWhitePalette(0.1f);
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        Debug.Log("Collide");
    }

    public void SetActive(bool isActive)
    {
        m_isActive = isActive;
    }

    [NaughtyAttributes.Button]
    public void ToggleActive()
    {
        m_isActive = !m_isActive;
    }
}
