/*
 * Drives four outline sprites, C, M, Y and white, that normally share the team palette and can
 * split into separate palettes. FlashCMYK splits them for a realtime duration. FanOutCMYK splits
 * them and throws each outward from the root, and FixedUpdate then eases every outline back to its
 * recorded start position. The palette is chosen by writing _PaletteNumber on each outline's
 * material, and m_isFlashing stops the homing step from restoring the team palette while a flash
 * runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CMYKOutlines : MonoBehaviour
{
    public AnimationManager.Palette m_teamPalette;
    public SpriteRenderer m_cOutline, m_mOutline, m_yOutline, m_whiteOutline;
    public float m_fanNoise, m_centeringSpeed;
    /// <summary>
    /// m_outlines and m_startingPositions are parallel lists: index i in both refers to the same
    /// outline, in C, M, Y, white order.
    /// </summary>
    List<SpriteRenderer> m_outlines;
    List<Vector3> m_startingPositions;
    bool m_isFlashing;

    private const int C_PALETTE = 3;
    private const int M_PALETTE = 4;
    private const int Y_PALETTE = 5;
    private const int K_PALETTE = 6;
    private const int WHITE_PALETTE = 7;
    private const int TRANSPARENT_PALETTE = 8;

    void Awake()
    {
        m_outlines = new List<SpriteRenderer>()
        {
            m_cOutline,
            m_mOutline,
            m_yOutline,
            m_whiteOutline
        };

        m_startingPositions = new List<Vector3>();
        foreach (SpriteRenderer outline in m_outlines)
        {
            m_startingPositions.Add(outline.transform.localPosition);
        }

        Colorize(m_teamPalette);
    }

    void FixedUpdate()
    {
        for (int i = 0; i < m_outlines.Count; i++)
        {
            SpriteRenderer outline = m_outlines[i];
            Vector3 startingPosition = m_startingPositions[i];
            float xDistance = Mathf.Abs(outline.transform.localPosition.x - startingPosition.x);
            float yDistance = Mathf.Abs(outline.transform.localPosition.y - startingPosition.y);
            // Within 0.0625 on both axes the outline snaps home and returns to the team colour,
            // ending any fan-out split; a running flash keeps its split until it ends.
            if (xDistance < 0.0625 && yDistance < 0.0625)
            {
                outline.transform.localPosition = startingPosition;
                if (!m_isFlashing)
                {
                    outline.material.SetFloat("_PaletteNumber", (float)m_teamPalette);
                }
                continue;
            }
            Vector3 differenceToStartingPosition = startingPosition - outline.transform.localPosition;
            // Each physics step moves the outline by a fixed fraction of the remaining gap. With
            // m_centeringSpeed 0.1, an outline 1 unit away moves 0.1, then 0.09, and so on until
            // it falls inside the snap threshold.
            Vector3 translationVector = differenceToStartingPosition * m_centeringSpeed;
            outline.transform.Translate(translationVector);
        }
    }

    void Colorize(AnimationManager.Palette teamPalette = AnimationManager.Palette.INVALID)
    {
        // The default INVALID gives each outline its own fixed palette (3, 4, 5, 7). Any real
        // palette is applied to all four outlines.
        if (teamPalette == AnimationManager.Palette.INVALID)
        {
            m_cOutline.material.SetFloat("_PaletteNumber", C_PALETTE);
            m_mOutline.material.SetFloat("_PaletteNumber", M_PALETTE);
            m_yOutline.material.SetFloat("_PaletteNumber", Y_PALETTE);
            m_whiteOutline.material.SetFloat("_PaletteNumber", WHITE_PALETTE);
            return;
        }

        foreach (SpriteRenderer outline in m_outlines)
        {
            outline.material.SetFloat("_PaletteNumber", (float)teamPalette);
        }
    }

    IEnumerator FlashCMYKCoroutine(float duration)
    {
        m_isFlashing = true;
        Colorize();
        // The wait is in realtime, so the flash lasts its full duration even when Time.timeScale
        // is changed.
        yield return new WaitForSecondsRealtime(duration);
        m_isFlashing = false;
        Colorize(m_teamPalette);
    }

    public void FlashCMYK(float duration)
    {
        StartCoroutine(FlashCMYKCoroutine(duration));
    }

    public void ToggleTeamPalette(AnimationManager.Palette teamPalette)
    {
        m_teamPalette = teamPalette;
        Colorize(m_teamPalette);
    }

    public void FanOutCMYK(float fanOutDistance)
    {
        Colorize();
        for (int i = 0; i < m_outlines.Count; i++)
        {
            SpriteRenderer outline = m_outlines[i];
            Vector3 startingPosition = m_startingPositions[i];
            // Resetting to the start first makes the offset below independent of any fan-out still
            // in progress.
            outline.transform.localPosition = startingPosition;
            Vector3 diff = gameObject.transform.position - outline.transform.position;
            // The vector is the outline's offset from the root plus per-axis noise in
            // [-m_fanNoise, m_fanNoise]. With no noise or rotation and fanOutDistance 2, an
            // outline 0.5 right of the root moves 1 further right.
            Vector3 translationVector = new Vector3(-diff.x + Random.Range(-m_fanNoise, m_fanNoise), -diff.y + Random.Range(-m_fanNoise, m_fanNoise), -diff.z + Random.Range(-m_fanNoise, m_fanNoise));
            outline.transform.Translate(translationVector * fanOutDistance);
        }
    }

    public List<Animator> GetAnimators()
    {
        List<Animator> outlineAnimators = new List<Animator>();
        outlineAnimators.Add(m_cOutline.GetComponent<Animator>());
        outlineAnimators.Add(m_mOutline.GetComponent<Animator>());
        outlineAnimators.Add(m_yOutline.GetComponent<Animator>());
        outlineAnimators.Add(m_whiteOutline.GetComponent<Animator>());
        return outlineAnimators;
    }
}
