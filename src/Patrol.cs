/*
 * Moves this object back and forth between two bones, along x or along y, computed from elapsed
 * game time.
 */
using UnityEngine;

public class Patrol : MonoBehaviour {
    public float m_patrolSpeed = 1f;
    public Transform m_startBone;
    public Transform m_endBone;
    public bool m_moveVertical;

    void Update() {
      Vector3 newPos = transform.position;
      // PingPong bounces between 0 and the bone distance; with distance 4 and speed 1, at 5
      // seconds the object is 3 units past the start bone.
      if (m_moveVertical) {
        float tweenLength = m_endBone.position.y - m_startBone.position.y;
        newPos.y = m_startBone.position.y + Mathf.PingPong(Time.time * m_patrolSpeed, tweenLength);
      } else {
        float tweenLength = m_endBone.position.x - m_startBone.position.x;
        newPos.x = m_startBone.position.x + Mathf.PingPong(Time.time * m_patrolSpeed, tweenLength);
      }
      

      transform.position = newPos;
    }
}
