/*
 * Controls the stage's Cinemachine camera: which polygon confines it, which sprite mask is shown,
 * which objects its target group follows, and timed noise shakes. Confiner and mask choices come
 * from a per-stage-size table and are routed through ToggleConfiner and ToggleMask. Awake applies
 * the default confiner only when the camera, its 2D confiner and the target group are all present;
 * without a confiner controller, confiner changes do nothing.
 */
using UnityEngine;
using System.Collections;
using Cinemachine;
using System.Collections.Generic;
using System;

public class StageCamera : MonoBehaviour {
  [Serializable]
  public struct StageSizeDefinition {
    public Stage.StageSize Size;
    public PolygonCollider2D Confiner;
    public SpriteMask Mask;
  }

  public List<StageSizeDefinition> m_confinersBySize;
  public CinemachineVirtualCamera m_camera;
  public PolygonCollider2D m_defaultConfiner;
  public CinemachineTargetGroup m_targetGroup;
  public float m_shakeFrequencyGain;

  [SerializeField]
  public AnimationManager.CurveId m_shakeEasingId = AnimationManager.CurveId.EASE_OUT;

  private CinemachineConfiner2D m_confinerController;
  private PolygonCollider2D m_activeConfiner;
  private AnimationCurve m_shakeEasing;

  private Coroutine m_shakeCoroutine;

  void Awake() {
    if (m_camera == null) {
      return;
    }

    m_confinerController = m_camera.GetComponent<CinemachineConfiner2D>();
    if (m_confinerController == null || m_targetGroup == null) {
      Debug.LogError("LevelCamera missing vital components!");
      return;
    }

    ResetConfiner();
  }

  /// <summary>
  /// Starts at full amplitude, then eases the amplitude down to zero over the duration in real
  /// time, so slowed time does not stretch the shake.
  /// </summary>
  IEnumerator ShakeCoroutine(float duration, float intensity) {
    var cameraShake = m_camera.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
    cameraShake.m_FrequencyGain = m_shakeFrequencyGain;
    cameraShake.m_AmplitudeGain = intensity;
    // One frame for perlin noise to act
    yield return null;

    var timer = 0f;
    var startTime = Time.realtimeSinceStartup;

    while (timer <= duration) {
      var normalizedTime = m_shakeEasing.Evaluate(timer / duration);
      var intensityToSet = Mathf.Lerp(intensity, 0f, normalizedTime);
      cameraShake.m_AmplitudeGain = intensityToSet;
      timer = Time.realtimeSinceStartup - startTime;
      yield return null;
    }

    cameraShake.m_AmplitudeGain = 0f;
  }
  
  public void TrackObject(GameObject obj) {
    if (m_targetGroup == null) {
      return;
    }

    m_targetGroup.AddMember(obj.transform, 1f, 1f);
  }

  public void UntrackObject(GameObject obj) {
    if (m_targetGroup == null) {
      return;
    }


    m_targetGroup.RemoveMember(obj.transform);
  }

  public void ToggleConfiner(PolygonCollider2D newConfiner) {
    if (m_confinerController == null) {
      return;
    }

    m_activeConfiner = newConfiner;
    m_confinerController.m_BoundingShape2D = m_activeConfiner;
  }

  public void ResetConfiner() {
    ToggleConfiner(m_defaultConfiner);
  }

  public void ToggleMask(SpriteMask targetMask) {
    // Every mask under this object is disabled before the chosen one is enabled, so none of them
    // stays on besides the chosen mask.
    var allMasks = GetComponentsInChildren<SpriteMask>();
    foreach (var mask in allMasks) {
      mask.enabled = false;
    }

    targetMask.enabled = true;
  }

  public void ConfigureConfinerForStageSize(Stage.StageSize size) {
    // With no entry for the size, Find returns a default entry whose confiner is null, and that
    // clears the bounding shape.
    var def = m_confinersBySize.Find((StageSizeDefinition confiner) => { return confiner.Size == size; });
    ToggleConfiner(def.Confiner);
  }

  public void ConfigureMaskForStageSize(Stage.StageSize size) {
    var def = m_confinersBySize.Find((StageSizeDefinition confiner) => { return confiner.Size == size; });
    ToggleMask(def.Mask);
  }

  /// <summary>
  /// A new shake replaces a running one; its coroutine sets the amplitude again at once, and the
  /// easing is fetched fresh for each shake.
  /// </summary>
  public void Shake(float duration, float intensity) {
    if (m_shakeCoroutine != null) {
      StopCoroutine(m_shakeCoroutine);
    }

    m_shakeEasing = Singleton<AnimationManager>.Get().GetEasing(m_shakeEasingId);
    m_shakeCoroutine = StartCoroutine(ShakeCoroutine(duration, intensity));
  }
}
