/*
 * A single camera that sets the pixel-perfect reference resolution from three presets, through
 * inspector buttons that also work in edit mode.
 */
using UnityEngine;
using NaughtyAttributes;
using UnityEngine.U2D;

[ExecuteInEditMode]
public class MainCamera : Singleton<MainCamera> {

  public Vector2 m_zoomedOutResolution = new Vector2(960, 540);
  public Vector2 m_defaultResolution = new Vector2(640, 360);
  public Vector2 m_zoomedInResolution = new Vector2(480, 270);
  private PixelPerfectCamera m_ppCamera;

  protected void Awake() {
    // A second instance that fails to register destroys its own object, so only the first keeps
    // the camera.
    if (!Register(this)) {
      Destroy(gameObject);
      return;
    }

    m_ppCamera = gameObject.GetComponent<PixelPerfectCamera>();
  }

  [Button]
  private void ZoomOut() {
    Zoom(m_zoomedOutResolution);
  }

  [Button]
  private void ZoomDefault() {
    Zoom(m_defaultResolution);
  }

  [Button]
  private void ZoomIn() {
    Zoom(m_zoomedInResolution);
  }

  /// <summary>
  /// A larger reference resolution shows more of the world; 960 by 540 shows twice the width of 480
  /// by 270.
  /// </summary>
  private void Zoom(Vector2 zoomLevel) {
    m_ppCamera.refResolutionX = (int)zoomLevel.x;
    m_ppCamera.refResolutionY = (int)zoomLevel.y;
  }

  public void Reset() {
    transform.position = new Vector3(0, 0, -10);
  }
}
