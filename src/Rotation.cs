/*
 * Each frame maps a UV to a speed within plus or minus the maximum and applies it, with its sign
 * flipped, as angular velocity.
 */
using UnityEngine;

public class Rotation : MonoBehaviour {
  public UV m_uv;
  public float m_maxRotationSpeed;
  public Rigidbody2D m_rb;

  private float m_rotationSpeed;

  void Update () {
    m_rotationSpeed = m_uv.CalculateFloat(-m_maxRotationSpeed, m_maxRotationSpeed);
    m_rb.angularVelocity = m_rotationSpeed * -1f;
  }
}
