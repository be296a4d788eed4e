/*
 * Passes the match's score difference to a tilemap material's shader and animates the change each
 * time the score changes. Awake subscribes to the score event. Each event stops any running
 * transition and starts an eased real-time coroutine, which writes the width, the maximum score
 * and the interpolated difference to the material every frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class SplitColorizer : Colorizer
{
    public int m_halfWidthInTiles = 19;
    public float m_scoreAnimationDuration = 1f;

    private int m_scoreToWin = 3;
    private float m_currentScoreDiff;
    private float m_lastScoreDiff;

    private Coroutine m_scoreDiffTransitionCoroutine;
    private AnimationCurve m_easing;

    protected override void Awake()
    {
        base.Awake();

        m_easing = Singleton<AnimationManager>.Get().GetEasing(AnimationManager.CurveId.EASE_OUT);
        // The handler is removed again in OnDestroy, so events stop reaching it after this object
        // is destroyed.
        Singleton<MatchManager>.Get().OnScoreChanged += OnScoreChangedHandler;
    }

    private void OnDestroy()
    {
        MatchManager matchManager = Singleton<MatchManager>.Get();
        // When Get finds no manager during teardown, there is no event left to unsubscribe from.
        if (matchManager == null)
        {
            return;
        }

        matchManager.OnScoreChanged -= OnScoreChangedHandler;
    }

    private void OnScoreChangedHandler(MatchManager.Team team, int newScore, int newScoreDiff)
    {
        SetScoreValues(Singleton<MatchManager>.Get().GetScoreToWin(), newScoreDiff);
    }

    private void SetScoreValues(int scoreToWin, int currentScoreDiff)
    {
        m_scoreToWin = scoreToWin;
        // The previous target becomes the start of the animation. A score change that arrives
        // mid-transition therefore starts from the old target, not from the value currently shown.
        m_lastScoreDiff = m_currentScoreDiff;
        m_currentScoreDiff = currentScoreDiff;

        if (m_scoreDiffTransitionCoroutine != null)
        {
            StopCoroutine(m_scoreDiffTransitionCoroutine);
        }

        m_scoreDiffTransitionCoroutine = StartCoroutine(TransitionScoreDiffCoroutine(m_lastScoreDiff, m_currentScoreDiff));
    }

    private IEnumerator TransitionScoreDiffCoroutine(float lastScoreDiff, float newScoreDiff)
    {
        float timer = 0;
        float startTime = Time.realtimeSinceStartup;

        while (timer <= m_scoreAnimationDuration)
        {
            float playTime = timer / m_scoreAnimationDuration;
            float evalTime = m_easing.Evaluate(playTime);
            float scoreDiff =  Mathf.Lerp(lastScoreDiff, newScoreDiff, evalTime);
            SplitColorize(scoreDiff);

            // Real time is used, so the transition still runs when Time.timeScale is zero. The
            // loop exits once the elapsed time passes the duration, and the last call sets the
            // exact target.
            timer = Time.realtimeSinceStartup - startTime;
            yield return null;
        }

        SplitColorize(newScoreDiff);
    }

    private void SplitColorize(float scoreDiff)
    {
        if (m_tilemapRenderer == null)
        {
            return;
        }

        Material mat = m_tilemapRenderer.material;
        mat.SetFloat("_ObjectWidth", m_halfWidthInTiles);
        mat.SetFloat("_ScoreDiffMax", m_scoreToWin);
        mat.SetFloat("_ScoreDiff", scoreDiff);
    }

    public override void TogglePalette(AnimationManager.Palette palette = AnimationManager.Palette.INVALID)
    {
        // The flag is cleared before the base call, so the base class never reassigns the
        // tilemap's material; it still sets the palette float on whatever material is there.
        m_shouldTryToLoadMaterial = false;
        base.TogglePalette(palette);

        SplitColorize(m_currentScoreDiff);
    }

}
