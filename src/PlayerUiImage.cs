/*
 * Animates a player portrait. Activating applies a team palette and plays the activate animation
 * for one second before switching to idle. Resetting returns it to grayscale idle.
 */
using System.Collections;
using UnityEngine;

public class PlayerUiImage : MonoBehaviour
{
    public UiSpriteAnimation m_idleAnimation;
    public UiSpriteAnimation m_activateAnimation;

    private Colorizer m_colorizer;

    private void Awake()
    {
        m_colorizer = gameObject.GetComponent<Colorizer>();
        Reset();
    }

    private void TriggerIdle()
    {
        m_activateAnimation.StopAnimation();
        m_idleAnimation.PlayAnimation();
    }

    private IEnumerator ActivateCoroutine()
    {
        m_activateAnimation.PlayAnimation();
        yield return new WaitForSeconds(1f);
        TriggerIdle();
    }

    public void Activate(AnimationManager.Palette teamPalette)
    {
        // Without a Colorizer, Activate changes neither the palette nor the animation.
        if (m_colorizer == null)
        {
            return;
        }

        m_colorizer.TogglePalette(teamPalette);
        // After 1 s, TriggerIdle stops the activate animation and starts the idle one.
        StartCoroutine(ActivateCoroutine());
    }

    public void Reset()
    {
        m_colorizer.TogglePalette(AnimationManager.Palette.GRAYSCALE);
        TriggerIdle();
    }
}
