/*
 * Runs the puck: a physics body that players can ride, blast, shoot and push, and that scores once
 * when it reaches a goal. Update mirrors the rideable state into the ride trigger, the ripple
 * effect and the animator on every frame. FixedUpdate adds a damped share of a supporting moving
 * platform's velocity, and the collision callbacks track that platform. The shared release time
 * gates riding after a release or blast, and the armed flag lets the scoring sequence run a single
 * time before the object is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

public class Puck : MonoBehaviour
{
  /// <summary>
  /// One blast tier; Blast picks the tier whose minimum speed is the highest one the puck currently
  /// exceeds.
  /// </summary>
  [Serializable]
  public struct BlastLevel {
    public float MinumumMagnitude;
    public float VelModifier;
    public float FlashLength;
    public float HitstopLength;
    public bool ShouldTriggerParticles;
    public float ScreenShakeIntensity;
    public float ScreenShakeDuration;
  }

  [Header("General")]
  public GameObject m_root;
  public float m_maxRidingSpeed;
  public float m_movingPlatformDamp;
  public float m_scootPower = 3f;
  public float m_rideFlashLength = .1f;
  public float m_rideableCooldown = .1f;

  [Header("Components")]
  public CircleCollider2D m_rideTrigger;
  public ParticleSystem m_trailEmitter;
  public ParticleSystem m_ambientEmitter;
  public ParticleSystem m_blastEmitter;
  public ParticleSystem m_rippleEmitter;
  public ParticleSystem m_explodeEmitter;

  [Header("Animation")]
  public Animator m_animator;
  [AnimatorParam("m_animator")]
  public string m_isRideableAnimatorParam;
  [AnimatorParam("m_animator")]
  public string m_isRiddenAnimatorParam;

  [Header("Blastin'")]
  public List<BlastLevel> m_blastLevels;

  private bool m_armed = true;

  private Rigidbody2D m_rb;
  private SpriteRenderer m_sprite;
  private SpriteEffects m_vfx;
  private Sprite m_originalSprite;
 
  private float m_releaseTime;
  private Player m_ridingPlayer;
  private MovingPlatform m_currentPlatform;

  public event Action OnPuckScored;

  private bool m_containsPlayer { get { return m_ridingPlayer != null; } }
  /// <summary>
  /// Rideable only while each velocity axis is under the riding cap, nobody is on the puck and the
  /// ride cooldown since the last release or blast has passed.
  /// </summary>
  private bool m_isRideable { get { return Mathf.Abs(m_rb.velocity.x) < m_maxRidingSpeed
        && Mathf.Abs(m_rb.velocity.y) < m_maxRidingSpeed
        && !m_containsPlayer
        && Time.time - m_releaseTime >= m_rideableCooldown;} }

  void Awake() {
    m_rb = gameObject.GetComponent<Rigidbody2D>();
    m_vfx = gameObject.GetComponent<SpriteEffects>();
    m_originalSprite = m_vfx.GetSprite();
    ResetRideableCooldown();
  }

  void Update() {
    // The ripple plays only on the frame the trigger is about to switch from inactive to active,
    // and only while the visible root is shown.
    if (!m_rideTrigger.gameObject.activeInHierarchy && m_isRideable && m_root.activeInHierarchy) {
      m_rippleEmitter.Play();
    }
    m_rideTrigger.gameObject.SetActive(m_isRideable);
    m_animator.SetBool(m_isRideableAnimatorParam, m_isRideable);
    m_animator.SetBool(m_isRiddenAnimatorParam, m_containsPlayer);
  }

  void FixedUpdate() {
    // Platform velocity is added on every physics step while the puck sits above the platform's
    // origin, divided by the damping value; a damp of 10 adds a tenth per step.
    if (m_currentPlatform != null && transform.position.y > m_currentPlatform.transform.position.y) {
      m_rb.velocity += m_currentPlatform.GetVelocity() / m_movingPlatformDamp;
    }
  }

  void OnCollisionEnter2D(Collision2D collision) {
    if (collision.gameObject.tag == GameConstants.Tags.MovingPlatform) {
      m_currentPlatform = collision.gameObject.GetComponent<MovingPlatform>();
    }
  }

  void OnCollisionExit2D(Collision2D collision) {
    if (collision.gameObject.tag == GameConstants.Tags.MovingPlatform) {
      m_currentPlatform = null;
    }
  }

  /// <summary>
  /// m_armed makes scoring happen once, even if several goals or contacts report it; the result
  /// tells whether this call scored.
  /// </summary>
  public bool TriggerScored() {
    if (!m_armed) {
      return false;
    }
    m_armed = false;
    OnPuckScored?.Invoke();
    StartCoroutine(ScoredCoroutine());
    return true;
  }

  /// <summary>
  /// Resets the ride cooldown even when no tier applies. Thresholds of zero or less never match,
  /// because the search starts at 0. Example: with tiers at 5, 10 and 20, a speed of 12 picks 10,
  /// while a speed of 4 returns false with no other effect.
  /// </summary>
  public bool Blast() {
    ResetRideableCooldown();

    var magnitude = m_rb.velocity.magnitude;
    var highestMinimumMagnitude = 0f;
    foreach (var level in m_blastLevels) {
      if (magnitude > level.MinumumMagnitude && level.MinumumMagnitude > highestMinimumMagnitude) {
        highestMinimumMagnitude = level.MinumumMagnitude;
      }
    }
    if (highestMinimumMagnitude == 0) {
      return false;
    }
    // Find returns the first tier with that threshold, so duplicate thresholds use the earlier
    // entry.
    var matchingLevel = m_blastLevels.Find((BlastLevel level) => {  return level.MinumumMagnitude == highestMinimumMagnitude; });

    m_rb.velocity *= matchingLevel.VelModifier;

    var am = Singleton<AnimationManager>.Get();
    am.TriggerStop(matchingLevel.HitstopLength);
    am.ScreenShake(matchingLevel.ScreenShakeDuration, matchingLevel.ScreenShakeIntensity);
    m_vfx.FlashWhitePalette(matchingLevel.FlashLength);

    // A riding player is stunned and dropped only when the tier fires particles and a blast
    // emitter is assigned.
    if (matchingLevel.ShouldTriggerParticles && m_blastEmitter != null) {
      m_blastEmitter.Play();
      if (m_ridingPlayer != null) {
        m_ridingPlayer.Stun(.3f);
        m_ridingPlayer.ReleasePuck();
      }
    }

    return matchingLevel.ShouldTriggerParticles;
  }

  public void SetVelocity(Vector2 velocityVec) {
    m_rb.velocity = velocityVec;
  }

  public void AddRidingPlayer(Player player) {
    m_ridingPlayer = player;
    m_vfx.TogglePalette(m_ridingPlayer.GetTeam().Meta.PaletteNumber);
    m_vfx.FlashWhitePalette(m_rideFlashLength);

    // Velocity becomes the average of the puck's and the rider's, so a still puck picks up half
    // the player's speed.
    m_rb.velocity = (m_rb.velocity + player.GetComponent<Rigidbody2D>().velocity) / 2;
  }

  /// <summary>
  /// Restarting the cooldown keeps the puck from being ridden again at once after the rider leaves.
  /// </summary>
  public void DischargePlayer() {
    m_ridingPlayer = null;
    ResetRideableCooldown();

    m_vfx.TogglePalette(AnimationManager.Palette.ARENA);
  }

  public void Shoot(Vector2 velocity) {
    m_rb.velocity = velocity;
  }

  public void Push(Vector2 force) {
    m_rb.AddForce(force);
  }

  public void Scoot(Vector2 direction) {
    Push(m_scootPower * direction);
  }

  public float GetScaleWhenRidden() {
    return 1.2f;
  }

  public bool ContainsPlayer() {
    return m_ridingPlayer != null;
  }

  private void ResetRideableCooldown() {
    m_releaseTime = Time.time;
  }

  /// <summary>
  /// Frees any rider first, then stops the ongoing emitters, shakes the screen and plays the
  /// explosion before hiding the root and switching off physics and the collider, so the spent puck
  /// no longer collides with anything.
  /// </summary>
  private IEnumerator ScoredCoroutine() {
    if (m_ridingPlayer != null) {
      m_ridingPlayer.ReleasePuck();
    }

    if (m_ambientEmitter != null) {
      m_ambientEmitter.Stop();
    }
    if (m_trailEmitter != null) {
      m_trailEmitter.Stop();
    }
    Singleton<AnimationManager>.Get().ScreenShake(.1f, 10f);

    if (m_explodeEmitter != null) {
      m_explodeEmitter.Play();
    }

    m_root.SetActive(false);

    m_rb.simulated = false;
    gameObject.GetComponent<CircleCollider2D>().enabled = false;
    
    // Let the particle system play out
    yield return new WaitForSeconds(3);

    Destroy(gameObject);
  }
}
