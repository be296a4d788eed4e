/*
 * A TeamToggle that shows which team last touched it: team 0 sets state -1, team 1 sets 1, and
 * Update pushes the state to the animator each frame. Each toggle also flashes white for 0.1 s of
 * real time, so the flash still plays under hitstop, and then switches to the team's palette.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

public class Switch : TeamToggle
{
    [Range(-1, 1)]
    public int m_state;

    [Header("Animation")]
    public Animator m_animator;
    [AnimatorParam("m_animator")]
    public string m_stateParamter;

    private SpriteEffects m_vfx;
    private Coroutine m_changeTeamCoroutine;

    private void Awake()
    {
        m_vfx = gameObject.GetComponent<SpriteEffects>();
    }

    private void Update()
    {
        m_animator.SetInteger(m_stateParamter, m_state);
    }

    private void SetState(int newState)
    {
        m_state = newState;
    }

    private IEnumerator ChangeTeamCoroutine(MatchManager.Team team)
    {
        m_vfx.FlashWhitePalette(0.1f);
        yield return new WaitForSecondsRealtime(0.1f);
        m_vfx.TogglePalette(team.Meta.PaletteNumber);
    }

    public override void ToggleForTeam(MatchManager.Team team)
    {
        base.ToggleForTeam(team);

        // Other IDs keep the previous state but still flash and recolour.
        if (team.Id == 0) { SetState(-1); }
        else if (team.Id == 1) { SetState(1); }

        m_changeTeamCoroutine = StartCoroutine(ChangeTeamCoroutine(team));
    }
}
