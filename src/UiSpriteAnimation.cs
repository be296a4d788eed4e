/*
 * Steps an Image through a sprite array, showing one frame every m_speed seconds and wrapping to
 * the start. Playing while already running does nothing; an optional random first frame varies the
 * cycle. Stopping, or destroying the object, ends the loop, and the frame index is kept for the
 * next play.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UiSpriteAnimation : MonoBehaviour
{
    public Image m_image;
    public Sprite[] m_spriteArray;
    /// <summary>
    /// Seconds between frames: .02 gives about 50 frames per second.
    /// </summary>
    public float m_speed = .02f;
    public bool m_playOnAwake;
    public bool m_randomStart;

    /// <summary>
    /// Kept across stops, so a later play resumes from this frame unless m_randomStart picks a new
    /// one.
    /// </summary>
    private int m_index;
    private Coroutine m_animationCoroutine;
    private bool m_isAnimating;

    private void Awake()
    {
        if (m_playOnAwake)
        {
            PlayAnimation();
        }
    }

    private void OnDestroy()
    {
        if (m_animationCoroutine != null)
        {
            StopCoroutine(m_animationCoroutine);
        }
    }

    private IEnumerator AnimationCoroutine()
    {
        while (m_isAnimating)
        {
            // Wraps before the read: with 4 sprites, index 4 becomes 0.
            if (m_index >= m_spriteArray.Length)
            {
                m_index = 0;
            }

            m_image.sprite = m_spriteArray[m_index];
            m_index++;
            yield return new WaitForSeconds(m_speed);
        }
    }

    public void PlayAnimation()
    {
        // Only one loop runs at a time; a second call changes nothing.
        if (m_isAnimating)
        {
            return;
        }

        if (m_randomStart)
        {
            // The integer overload excludes the maximum, so the start is a valid index from 0 to
            // Length-1.
            m_index = Random.Range(0, m_spriteArray.Length);
        }
        m_isAnimating = true;
        m_animationCoroutine = StartCoroutine(AnimationCoroutine());
    }

    public void StopAnimation()
    {
        // The loop is stopped at once, so a Play right after starts the only running loop.
        m_isAnimating = false;
        if (m_animationCoroutine != null)
        {
            StopCoroutine(m_animationCoroutine);
        }
    }
}
