/*
 * Relays MatchManager score changes to its own OnScoreChanged delegate, flipping the gap's sign
 * for team 1 so that a positive gap means its own team leads. Example: with team 1 ahead 1-3,
 * MatchManager sends -2 and this forwards 2.
 */
using UnityEngine;

public class ScoreListener : MonoBehaviour
{
    public int m_owningTeamId;
    public MatchManager.ScoreChangedHandler OnScoreChanged;

    protected virtual void Awake()
    {
        MatchManager.Get().OnScoreChanged += OnScoreChangedHandler;
    }

    protected virtual void OnDestroy()
    {
        var matchManager = MatchManager.Get();
        // MatchManager may already be gone during teardown.
        if (matchManager == null) { return; }

        matchManager.OnScoreChanged -= OnScoreChangedHandler;
    }

    protected virtual void OnScoreChangedHandler(MatchManager.Team team, int newScore, int newScoreDiff)
    {
        if (OnScoreChanged == null)
        {
            Debug.Log("ScoreDependentItem: No callback for OnScoreChanged on " + gameObject.name);
        }

        if (m_owningTeamId == 1)
        {
            newScoreDiff *= -1;
        }

        OnScoreChanged?.Invoke(team, newScore, newScoreDiff);
    }
}
