/*
 * Slides a score marker along a track between two edge bones according to the match's score
 * difference, easing over a fixed real-time duration. It subscribes to MatchManager events in
 * Awake and unsubscribes in OnDestroy: score changes move the marker, stage start recentres this
 * object, and match activity toggles camera tracking.
 */
using System.Collections;
using UnityEngine;

public class ScoreBar : MonoBehaviour {
  public Transform m_leftEdgeBone;
  public Transform m_rightEdgeBone;
  public float m_moveDuration;
  public GameObject m_root;

  [SerializeField]
  public AnimationManager.CurveId m_easingId = AnimationManager.CurveId.EASE_OUT;

  private float m_progressUv;
  private MatchManager m_matchManager;
  private AnimationCurve m_easing;

  private Coroutine m_repositionCoroutine;

  private void Awake() {
    var mm = Singleton<MatchManager>.Get();
    mm.OnScoreChanged += OnScoreChanged;
    mm.OnStageStart += OnStageStart;
    mm.OnMatchActiveChanged += OnMatchActiveChanged;

    m_matchManager = Singleton<MatchManager>.Get();
    m_easing = Singleton<AnimationManager>.Get().GetEasing(m_easingId);
  }

  private void OnDestroy() {
    var mm = Singleton<MatchManager>.Get();

    if (mm == null) {
      return;
    }

    mm.OnScoreChanged -= OnScoreChanged;
    mm.OnStageStart -= OnStageStart;
    mm.OnMatchActiveChanged -= OnMatchActiveChanged;
  }

  private void OnStageStart() {
    transform.localPosition = new Vector3(0, 0, transform.localPosition.z);
  }

  void OnMatchActiveChanged(bool isActive) {
    gameObject.GetComponent<TrackWithCamera>().EnableTracking(isActive);
  }

  void OnScoreChanged(MatchManager.Team team, int newScore, int newScoreDiff) {
    var scoreToWin = m_matchManager.GetScoreToWin();
    // Maps the difference onto 0 to 1 across the track: with 4 to win, a difference of 2 gives
    // 0.75 and a difference of minus 4 gives 0.
    m_progressUv = (float)newScoreDiff / scoreToWin / 2f + 0.5f;

    Vector3 trackLength = m_rightEdgeBone.localPosition - m_leftEdgeBone.localPosition;
    Vector3 targetPosition = m_leftEdgeBone.localPosition + trackLength * m_progressUv;
    targetPosition.z = 10;

    // A newer score interrupts the slide and restarts it from wherever the marker currently is.
    if (m_repositionCoroutine != null) {
      StopCoroutine(m_repositionCoroutine);
    }
    

    m_repositionCoroutine = StartCoroutine(RepositionCoroutine(m_root.transform.localPosition, targetPosition));
  }

  IEnumerator RepositionCoroutine(Vector3 lastPosition, Vector3 targetPosition) {
    var timer = 0f;
    // Real time keeps the slide at full speed while the time scale is slowed or stopped.
    var startTime = Time.realtimeSinceStartup;
    while (timer <= m_moveDuration) {
      var normalizedTime = m_easing.Evaluate(timer / m_moveDuration);
      m_root.transform.localPosition = Vector3.Lerp(lastPosition, targetPosition, normalizedTime);
      timer = Time.realtimeSinceStartup - startTime;
      yield return null;
    }

    m_root.transform.localPosition = targetPosition;
  }
}
