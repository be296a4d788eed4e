/*
 * Detects a puck reaching this goal, either by trigger or by solid contact, and reports a goal
 * against every team listed as owning it. The puck's own scoring guard decides whether a contact
 * counts, so one puck yields one flash and one report per owning team.
 */
using System.Collections;
using UnityEngine;

public class Goal : MonoBehaviour {
  public int[] m_owningTeams;

  protected SpriteEffects m_vfx;

  private const float SCORE_FLASH_LENGTH = 0.1f;

  private void Awake() {
    m_vfx = gameObject.GetComponent<SpriteEffects>();

    // Only the first owning team sets the goal's colours; an empty list leaves them unchanged.
    if (m_owningTeams.Length != 0) {
      ConfigureForTeam(m_owningTeams[0]);
    }
  }

  private void OnTriggerEnter2D(Collider2D otherCollider) {
    OnCollide(otherCollider);
  }

  private void OnCollisionEnter2D(Collision2D other) {
    OnCollide(other.collider);
  }

  private void OnCollide(Collider2D other) {
    if (other.gameObject.layer == GameConstants.Layers.Puck) {
      var puck = other.GetComponent<Puck>();
      if (puck == null) {
        return;
      }

      if (puck.TriggerScored()) {
        TriggerGoal();
      }
    }
  }
  
  protected virtual void ConfigureForTeam(int teamId) {
      var team = Singleton<MatchManager>.Get().GetOrCreateTeam(teamId);
      var colorizer = gameObject.GetComponentInChildren<Colorizer>();
      if (colorizer == null) {
        m_vfx.m_sprite.color = team.Meta.PrimaryColor;
      } else {
        colorizer.TogglePalette(team.Meta.PaletteNumber);
      }
    }

  void TriggerGoal() {
    if (m_vfx != null) {
      if (m_vfx.m_colorizer != null) {
        m_vfx.FlashWhitePalette(SCORE_FLASH_LENGTH);
      } else {
        m_vfx.FlashColor(SCORE_FLASH_LENGTH, Color.white);
      }
    }

    foreach (var team in m_owningTeams) {
      Singleton<MatchManager>.Get().GoalScoredAgainstTeam(team, 1);
    }
  }

  /// <summary>
  /// Slows time to 0.2 only when it is running at normal speed, then sets it back to 1 after 0.3
  /// real seconds.
  /// </summary>
  IEnumerator SlowTime() {
    if (Time.timeScale == 1f) {
      Time.timeScale = 0.2f;
    }

    yield return new WaitForSecondsRealtime(0.3f);
    Time.timeScale = 1f;
  }
}
