/*
 * Drives a rigidbody toward its target's position along one axis, horizontal by default or
 * vertical when set, with a velocity proportional to the remaining gap.
 */
using UnityEngine;

public class MoveWithTarget : MonoBehaviour {

  public Transform m_targetTransform;
  public bool m_matchVertical;
  public float m_followSpeed;

  private Rigidbody2D m_rb;

  private void Awake() {
    m_rb = gameObject.GetComponent<Rigidbody2D>();
  }

  private void FixedUpdate() {
    if (m_targetTransform == null) {
      Debug.LogWarning("MoveWithTarget " + gameObject.name + " has no target trasnform.");
      return;
    }

    // Only exact equality stops it; otherwise a gap of 2 with follow speed 5 gives a speed of 10,
    // which shrinks as the gap closes.
    if ((m_rb.transform.position.x == m_targetTransform.position.x && !m_matchVertical)
      || (m_matchVertical && m_rb.transform.position.y == m_targetTransform.position.y)) {
      m_rb.velocity = Vector2.zero;
      return;
    }

    Vector3 targetVec = (m_matchVertical
      ? new Vector3(m_rb.transform.position.x, m_targetTransform.position.y, m_rb.transform.position.z)
      : new Vector3(m_targetTransform.position.x, m_rb.transform.position.y, m_rb.transform.position.z))
      - m_rb.transform.position;

    m_rb.velocity = targetVec * m_followSpeed;
  }
}
