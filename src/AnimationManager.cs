/*
 * Singleton that drives screen-wide effects: hitstop by setting Time.timeScale, palette and fade
 * values written to a post-process material, and camera shake. RenderImage blits through that
 * material when post-processing is on, so palette and fade changes made by the other methods show
 * up on the next blit. Fades run as a coroutine on unscaled time, so they keep going while hitstop
 * has time frozen. Hitstop and fade each keep one coroutine handle, and starting a new one stops
 * the previous one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

public class AnimationManager : Singleton<AnimationManager>
{
    public enum Palette
    {
        INVALID = -1,
        TEAM_1, TEAM_2,
        ARENA,
        DARKENED_1, DARKENED_2, DARKENED_3, DARKENED_4,
        GRAYSCALE,
    }

    /// <summary>
    /// Each value's position, 0 to 5, is passed straight to the shader as _PaletteNumber by
    /// TogglePostProcessPalette, so reordering members changes which palette each one shows.
    /// </summary>
    public enum ColorCombo
    {
        RPG,
        RGP,
        PRG,
        PGR,
        GPR,
        GRP,
    }

    public enum CurveId
    {
        INVALID,
        LINEAR,
        EASE_OUT,
        EASE_IN,
        EASE_IN_OUT,
        EASE_IN_OUT_SLOW,
        EASE_OUT_BACK,
    }

    public List<EasingScriptableObject> m_easings;
    /// <summary>
    /// A pair's position in this list is the palette number for that left/right team pair;
    /// System.Tuple compares by value, so Contains and IndexOf match a freshly built pair.
    /// </summary>
    public List<System.Tuple<int, int>> m_palettesByTeamCombinations;

    public bool m_enablePostProcessing;
    public Material m_postProcessMaterial;
    public Material m_noPostProcessingMaterial;

    public static int MaxFade = 4;

    [Header("Debug")]
    public ColorCombo m_debugColors;
    [Range(0, 4)]
    public int m_debugFadeAmount;
    public float m_debugFadeDuration;
    [SerializeField]
    public CurveId m_fadeEasingId = CurveId.EASE_OUT;
    public float m_debugShakeDuration = 0.75f;
    public float m_debugShakeIntensity = 10f;

    /// <summary>
    /// Handle of the latest hitstop, which FreezeTime reads to cancel a pending unfreeze.
    /// </summary>
    private Coroutine m_hitstopCoroutine;

    private Coroutine m_fadeCoroutine;
    private AnimationCurve m_fadeEasing;

    /// <summary>
    /// Last ColorCombo index chosen by CyclePostProcessPalette; it starts at 0, so the first cycle
    /// selects RGP.
    /// </summary>
    private int m_paletteIterator;


    private void Awake()
    {
        if (!Register(this))
        {
            Destroy(gameObject);
            return;
        }
    }

    /// <summary>
    /// The wait is unscaled, so the pause still ends while timeScale is 0.
    /// </summary>
    private IEnumerator HitstopCoroutine(float duration)
    {
        // StartCoroutine runs this body up to its first yield before TriggerStop stores the new
        // handle, so FreezeTime stops any earlier hitstop here and that one can no longer unfreeze
        // time early.
        FreezeTime();

        yield return new WaitForSecondsRealtime(duration);

        UnfreezeTime();
    }

    protected virtual IEnumerator FadeCoroutine(float lastFade, float newFade, float duration)
    {
        var timer = 0f;
        var startTime = Time.realtimeSinceStartup;

        // The timer is sampled after each step, so the last pass may evaluate just below 1; the
        // call after the loop lands exactly on newFade. If the curve were linear, fading 0 to 4
        // over 1 s would give 2 at 0.5 s.
        while (timer <= duration)
        {
            var curveAmount = m_fadeEasing.Evaluate(timer / duration);
            var fade = Mathf.Lerp(lastFade, newFade, curveAmount);

            SetPostProcessFade(fade);

            timer = Time.realtimeSinceStartup - startTime;
            yield return null;
        }

        SetPostProcessFade(newFade);
    }

    /// <summary>
    /// Returns the Curve of the first m_easings entry whose Id matches, or null after logging an
    /// error when none does.
    /// </summary>
    public AnimationCurve GetEasing(CurveId id)
    {
        var result = m_easings.Find((easing) => easing.Id == id);

        if (result == null)
        {
            Debug.LogError("No easing found for ID " + id);
            return null;
        }

        return result.Curve;
    }

    /// <summary>
    /// Example: with the list (0,1),(1,0), ConfigureForTeams(1, 0) sets _PaletteNumber to 1; an
    /// unlisted pair logs an error and leaves the material unchanged.
    /// </summary>
    public void ConfigureForTeams(int leftTeamId, int rightTeamId)
    {
        var teamCombination = new System.Tuple<int, int>(leftTeamId, rightTeamId);

        if (!m_palettesByTeamCombinations.Contains(teamCombination))
        {
            Debug.LogError("Post process effect is missing team definitions for " + leftTeamId + " : " + rightTeamId);
            return;
        }

        var paletteIndexForCombination = m_palettesByTeamCombinations.IndexOf(teamCombination);
        m_postProcessMaterial.SetFloat("_PaletteNumber", paletteIndexForCombination);
    }

    public void RenderImage(RenderTexture src, RenderTexture dest)
    {
        // Falls back to the plain material when post-processing is off or its material is
        // unassigned, so the image still reaches dest.
        if (!m_enablePostProcessing || m_postProcessMaterial == null) {
            Graphics.Blit(src, dest, m_noPostProcessingMaterial);
            return;
        }

        Graphics.Blit(src, dest, m_postProcessMaterial);
    }

    public void TriggerStop(float duration)
    {
        m_hitstopCoroutine = StartCoroutine(HitstopCoroutine(duration));
    }

    /// <summary>
    /// This also cancels a running hitstop, so time stays frozen until UnfreezeTime is called
    /// directly.
    /// </summary>
    public void FreezeTime()
    {
        if (m_hitstopCoroutine != null) {
            StopCoroutine(m_hitstopCoroutine);
        }

        Time.timeScale = 0;
    }

    public void UnfreezeTime()
    {
        Time.timeScale = 1;
    }

    public void TogglePostProcessPalette(ColorCombo colors)
    {
        m_postProcessMaterial.SetFloat("_PaletteNumber", (int)colors);
    }

    public void CyclePostProcessPalette()
    {
        // Wraps over the six ColorCombo values, so index 5 goes back to 0.
        m_paletteIterator = (m_paletteIterator + 1) % System.Enum.GetValues(typeof(ColorCombo)).Length;
        TogglePostProcessPalette((ColorCombo)m_paletteIterator);
    }

    public void SetPostProcessFade(float fadeAmount)
    {
        m_postProcessMaterial.SetFloat("_FadeAmount", fadeAmount);
    }

    public void FadeTo(int fadeAmount, float duration)
    {
        // Example: FadeTo(7, 1) fades to 4, and FadeTo(-2, 0) sets 0 at once.
        var fade = Mathf.Clamp(fadeAmount, 0, MaxFade);

        // Stopping the running fade first keeps two coroutines from writing _FadeAmount at the
        // same time.
        if (m_fadeCoroutine != null)
        {
            StopCoroutine(m_fadeCoroutine);
        }

        if (duration <= 0)
        {
            SetPostProcessFade(fade);
            return;
        }

        m_fadeEasing = GetEasing(m_fadeEasingId);
        // Starts from the material's current value, so a fade interrupted midway carries on from
        // where it stopped instead of jumping.
        m_fadeCoroutine = StartCoroutine(FadeCoroutine(m_postProcessMaterial.GetFloat("_FadeAmount"), fade, duration));
    }

    public void ScreenShake(float duration, float intensity = 20f)
    {
        // The camera is looked up on every call; if there is none, only a warning is logged.
        var cameraObject = FindObjectOfType<StageCamera>();
        if (cameraObject == null) {
            Debug.LogWarning("No StageCamera found for screen shake");
            return;
        }

        cameraObject.Shake(duration, intensity);
    }

    [Button(null, EButtonEnableMode.Always)]
    public void DebugPPSettings()
    {
        TogglePostProcessPalette(m_debugColors);
        SetPostProcessFade(m_debugFadeAmount);
    }

    [Button(null, EButtonEnableMode.Always)]
    public void DebugFade()
    {
        // Any positive fade goes back to 0; otherwise it fades to MaxFade.
        var targetFade = m_postProcessMaterial.GetFloat("_FadeAmount") > 0 ? 0 : MaxFade;
        FadeTo(targetFade, m_debugFadeDuration);
    }

    [Button(null, EButtonEnableMode.Always)]
    public void DebugShake()
    {
        ScreenShake(m_debugShakeDuration, m_debugShakeIntensity);
    }
}
