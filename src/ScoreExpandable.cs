/*
 * Resizes an Expandable with the score gap reported by the ScoreListener on the same object. The
 * size moves down from m_baseSize as the gap grows and up as it falls, clamped to m_minSize and
 * m_maxSize.
 */
using UnityEngine;

public class ScoreExpandable : Expandable
{
    protected float m_sizeIncrement;

    protected override void Awake()
    {
        base.Awake();

        gameObject.GetComponent<ScoreListener>().OnScoreChanged += OnScoreChanged;

        var stageLength = Mathf.Max(1, MatchManager.Get().GetScoreToWin() - 1);
        // Step per goal, so that scoreToWin-1 goals span base to max; for example, base 1, max 2
        // and 3 to win give 0.5. Mathf.Max keeps the divisor nonzero when the score to win is 1.
        m_sizeIncrement = 1f / stageLength * (m_maxSize - m_baseSize);

        AdjustSizeToScore(0);
    }

    private void OnScoreChanged(MatchManager.Team team, int newScore, int newScoreDiff)
    {
        AdjustSizeToScore(newScoreDiff);
    }

    protected virtual void AdjustSizeToScore(int scoreDiff)
    {
        if (Mathf.Abs(scoreDiff) < MinDiffToProcess() || Mathf.Abs(scoreDiff) > MaxDiffToProcess()) { return; }

        // Continuing the example: a gap of -2 gives 1 + 0.5 * 2 = 2, the max.
        var size = Mathf.Clamp(m_baseSize + (m_sizeIncrement * scoreDiff * -1), m_minSize, m_maxSize);
        AnimateSize(size);
    }

    protected int MaxDiffToProcess()
    {
        return (int)Mathf.Round((m_maxSize - m_baseSize) / m_sizeIncrement);

    }

    protected int MinDiffToProcess()
    {
        return (int)Mathf.Round((m_baseSize - m_minSize) / m_sizeIncrement) * -1;

    }
}
