/*
 * Grows to m_maxSize when its controlling toggle reports the owning team and shrinks to m_minSize
 * for any other team. It starts small and tinted with the owning team's palette.
 */
using UnityEngine;

public class TeamToggleExpandable : Expandable
{
    public TeamToggle m_controllingToggle;
    public int m_owningTeamId;

    private MatchManager.Team m_owningTeam;

    protected override void Awake()
    {
        base.Awake();
        m_controllingToggle.OnTeamToggle += OnTeamToggle;

        // GetTeam throws if the owning team has not been created, so that team must exist before
        // this Awake runs.
        m_owningTeam = MatchManager.Get().GetTeam(m_owningTeamId);
        m_expander.GetComponent<Colorizer>().TogglePalette(m_owningTeam.Meta.PaletteNumber);
        AnimateSize(m_minSize);
    }

    private void OnTeamToggle(MatchManager.Team team)
    {
        if (team.Id != m_owningTeamId)
        {
            AnimateSize(m_minSize);
            return;
        }

        AnimateSize(m_maxSize);
    }
}
