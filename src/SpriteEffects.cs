/*
 * Flashes a sprite for a real-time duration, either to the grayscale palette through its Colorizer
 * or to a solid tint colour, and then restores the previous palette or colour. One m_isFlashing
 * flag is shared by both effects, so any flash request made while another is running is dropped.
 * The remaining methods pass straight through to the sprite or the colorizer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SpriteEffects : MonoBehaviour
{
    private bool m_isFlashing;
    private AnimationManager.Palette m_originalPalette;
    private Color m_originalColor;

    public SpriteRenderer m_sprite;
    public Colorizer m_colorizer;

    private IEnumerator FlashWhitePaletteCoroutine(float duration)
    {
        if (m_colorizer == null)
        {
            Debug.LogWarning(gameObject.name + ": SpriteEffects is missing its Colorizer");
            yield break;
        }

        m_isFlashing = true;
        // The palette is saved before the swap, so the end of the flash restores it rather than
        // leaving grayscale.
        m_originalPalette = m_colorizer.m_paletteNumber;

        m_colorizer.TogglePalette(AnimationManager.Palette.GRAYSCALE);
        // The wait uses real time, so the flash still ends when Time.timeScale is zero.
        yield return new WaitForSecondsRealtime(duration);
        m_colorizer.TogglePalette(m_originalPalette);

        m_isFlashing = false;
    }

    private IEnumerator FlashColorCoroutine(float duration, Color color)
    {
        m_isFlashing = true;
        m_originalColor = m_sprite.color;
        m_sprite.color = color;

        yield return new WaitForSecondsRealtime(duration);

        m_sprite.color = m_originalColor;
        m_isFlashing = false;
    }

    public void FlashWhitePalette(float duration)
    {
        // A request made during a flash is ignored, not queued, and this also applies to a
        // FlashColor call made during a palette flash.
        if (m_isFlashing)
        {
            return;
        }

        StartCoroutine(FlashWhitePaletteCoroutine(duration));
    }

    public void FlashColor(float duration, Color color)
    {
        if (m_isFlashing)
        {
            return;
        }

        StartCoroutine(FlashColorCoroutine(duration, color));
    }

    public Color GetColor()
    {
        return m_sprite.color;
    }

    public Sprite GetSprite()
    {
        return m_sprite.sprite;
    }

    public void SetSprite(Sprite newSprite)
    {
        m_sprite.sprite = newSprite;
    }

    public Color SetColor(Color color)
    {
        return m_sprite.color = color;
    }

    public void TogglePalette(AnimationManager.Palette palette)
    {
        if (m_colorizer == null)
        {
            Debug.LogWarning("No colorizer present when trying to call TogglePalette on " + gameObject.name);
            return;
        }

        m_colorizer.TogglePalette(palette);
    }
}
