/*
 * Animates a child sprite's height, and its box collider if present, toward a target size over a
 * fixed duration along an eased curve. AnimateSize is the entry point for subclasses: it restarts
 * the size coroutine from the current height and, for stationary objects, a second coroutine that
 * shifts the child down by half the change. Both coroutines use the same duration and the curve
 * cached in Awake, so they finish together.
 */
using UnityEngine;
using System.Collections;

public class Expandable : MonoBehaviour {

    public GameObject m_expander;
    [SerializeField]
    public AnimationManager.CurveId m_easingId = AnimationManager.CurveId.EASE_OUT;
    public float m_minSize = 1;
    public float m_maxSize = 99;
    public float m_growDuration = 0.6f;
    public float m_baseSize;
    public bool m_isStationary = true;

    protected SpriteRenderer m_spriteRenderer;
    protected BoxCollider2D m_collider;
    protected Vector3 m_initialSize;

    protected AnimationCurve m_easing;
    protected Coroutine m_sizeChangeCoroutine;
    protected Coroutine m_repositionCoroutine;

    protected virtual void Awake() {
      m_spriteRenderer = m_expander.GetComponent<SpriteRenderer>();
      m_initialSize = m_spriteRenderer.size;

      m_collider = m_expander.GetComponent<BoxCollider2D>();

      m_easing = Singleton<AnimationManager>.Get().GetEasing(m_easingId);
    }

    protected virtual void AnimateSize(float targetSize) {
      if (m_spriteRenderer == null) {
        return;
      }

      // A new call interrupts any running resize and restarts from the height reached so far, so
      // two coroutines never write the size at once.
      if (m_sizeChangeCoroutine != null) {
        StopCoroutine(m_sizeChangeCoroutine);
      }

      var lastSize = m_spriteRenderer.size.y;
      m_sizeChangeCoroutine = StartCoroutine(SizeChangeCoroutine(lastSize, targetSize));

      if (m_isStationary) {
        if (m_repositionCoroutine != null) {
          StopCoroutine(m_repositionCoroutine);
        }

        var lastPosition = m_expander.transform.localPosition;
        // This is half the height change, so a sprite centred on its position keeps its top edge
        // still: growing from 4 to 10 moves it down 3.
        var positionDelta = (targetSize - lastSize) / 2f;
        var targetPosition = new Vector3(lastPosition.x, lastPosition.y - positionDelta, lastPosition.z);
        m_repositionCoroutine = StartCoroutine(RepositionCoroutine(lastPosition, targetPosition));
      }
    }

    protected virtual IEnumerator SizeChangeCoroutine(float lastSize, float targetSize) {
      var timer = 0f;
      while (timer <= m_growDuration) {
        var normalizedTime = m_easing.Evaluate(timer / m_growDuration);
        var nextSize = Mathf.Lerp(lastSize, targetSize, normalizedTime);
        SetSize(nextSize);

        timer += Time.deltaTime;
        yield return null;
      }

      // The loop can end just short of the full duration, so the exact target is written once
      // after it.
      SetSize(targetSize);
    }

    protected void SetSize(float newSize) {
      // Only the height changes; the width stays at the size read in Awake.
      Vector2 newVec = new Vector2(m_initialSize.x, newSize);
      m_spriteRenderer.size = newVec;

      if (m_collider != null) {
        m_collider.size = newVec;
      }
    }

    IEnumerator RepositionCoroutine(Vector3 lastPosition, Vector3 targetPosition) {
      var timer = 0f;
      while (timer <= m_growDuration) {
        var normalizedTime = m_easing.Evaluate(timer / m_growDuration);
        m_expander.transform.localPosition = Vector3.Lerp(lastPosition, targetPosition, normalizedTime);
        timer += Time.deltaTime;
        yield return null;
      }

      m_expander.transform.localPosition = targetPosition;
    }
}
