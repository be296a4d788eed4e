/*
 * Base class for objects that players toggle by touching them: a collision from either player
 * layer passes that player's team to ToggleForTeam, which records the ID and raises OnTeamToggle.
 * Overrides must call the base method for listeners to hear the toggle.
 */
using UnityEngine;

public class TeamToggle : MonoBehaviour
{

    private int m_currentTeamId = -1;
    public event System.Action<MatchManager.Team> OnTeamToggle;

    private void OnCollisionEnter2D(Collision2D other)
    {
        if (other.gameObject.layer == GameConstants.Layers.Player
            || other.gameObject.layer == GameConstants.Layers.FallingPlayer)
        {
            var player = other.gameObject.GetComponent<Player>();
            ToggleForTeam(player.GetTeam());
        }
    }

    public virtual void ToggleForTeam(MatchManager.Team team)
    {
        m_currentTeamId = team.Id;
        OnTeamToggle?.Invoke(team);
    }
}
