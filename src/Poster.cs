/*
 * Reveals the next poster for a score by sliding a sprite mask from a start bone to an end bone
 * over an eased duration. ShowNextForScore takes sprites score-1 and score as the current and next
 * posters, resets the mask and starts the slide.
 */
using System.Collections;
using UnityEngine;

public class Poster : MonoBehaviour {
  public Sprite[] m_sprites;
  public SpriteRenderer m_currentPoster;
  public SpriteRenderer m_nextPoster;
  public float m_maskMoveDuration;
  public SpriteMask m_mask;
  public Transform m_maskStartingBone;
  public Transform m_maskEndingBone;

  [SerializeField]
  public AnimationManager.CurveId m_easingId = AnimationManager.CurveId.EASE_OUT;

  private IEnumerator MoveMaskCoroutine(Vector3 lastPosition, Vector3 targetPosition) {
    var timer = 0f;
    while (timer <= m_maskMoveDuration) {
      // The easing is looked up from AnimationManager on every frame rather than cached.
      var normalizedTime = Singleton<AnimationManager>.Get().GetEasing(m_easingId).Evaluate(timer / m_maskMoveDuration);
      m_mask.transform.localPosition = Vector3.Lerp(lastPosition, targetPosition, normalizedTime);
      timer += Time.deltaTime;
      yield return null;
    }

    m_mask.transform.localPosition = targetPosition;
  }

  public void ShowNextForScore(int score) {
    if (m_sprites == null || m_sprites.Length == 0) {
      Debug.LogError("Poster missing sprites!");
      return;
    }

    // When the array is too short to hold index score, both renderers show the last sprite and no
    // slide runs; with 3 sprites, a score of 3 lands here.
    if (m_sprites.Length < score - 1 || m_sprites.Length <= score) {
      Debug.LogError("Poster does not have enough sprites!");
      m_currentPoster.sprite = m_sprites[m_sprites.Length - 1];
      m_nextPoster.sprite = m_sprites[m_sprites.Length - 1];
      return;
    }

    // Reset the mask
    m_mask.transform.localPosition = m_maskStartingBone.localPosition;

    // Assign sprites
    m_currentPoster.sprite = m_sprites[score - 1];
    m_nextPoster.sprite = m_sprites[score];

    // Begin animation
    StartCoroutine(MoveMaskCoroutine(m_maskStartingBone.localPosition, m_maskEndingBone.localPosition));
  }
}
