/*
 * Switches camera framing while the player is inside this trigger: either this zone's own virtual
 * camera is switched on and off, or the shared StageCamera is given this zone's confiner on entry
 * and reset to its default on exit.
 */
using UnityEngine;
using Cinemachine;

public class CameraZone : MonoBehaviour {
  public bool m_useCamera = true;
  public PolygonCollider2D m_confiner;
  public CinemachineVirtualCamera m_camera;

  private StageCamera m_stageCamera;

  void Awake() {
    m_stageCamera = FindObjectOfType<StageCamera>();
  }

  void OnTriggerEnter2D(Collider2D other) {
    if (other.gameObject.layer == GameConstants.Layers.Player) {     
      if (m_useCamera && m_camera != null) {
        m_camera.gameObject.SetActive(true);
      } else {
        m_stageCamera.ToggleConfiner(m_confiner);
      }
    }
  }

  void OnTriggerExit2D(Collider2D other) {
    if (other.gameObject.layer == GameConstants.Layers.Player) {
      if (m_useCamera && m_camera != null) {
        m_camera.gameObject.SetActive(false);
      } else {
        m_stageCamera.ResetConfiner();
      }
    }
  }
}
