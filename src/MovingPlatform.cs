/*
 * Reports a platform's velocity: its rigidbody's velocity if one is assigned, otherwise a fixed
 * conveyor velocity.
 */
using UnityEngine;

public class MovingPlatform : MonoBehaviour {
  public Vector2 m_conveyorVelocity;
  public Rigidbody2D m_rb;
  public Vector2 GetVelocity() {
    if (m_rb != null) {
      return m_rb.velocity;
    }
    return m_conveyorVelocity;
  }
}
