/*
 * Runs a 2D platformer character that walks, jumps, slides, rides and shoots pucks, and knocks
 * other players around. FixedUpdate applies grounding, look, air control, gravity and then
 * velocity in that order, because each later step reads flags the earlier ones set. Update then
 * mirrors the resulting state onto the shield, animators and trail. Gamepad callbacks start
 * coroutines for jumping, dropping through, sliding and shooting, and these write the shared flags
 * that the expression-bodied properties combine into permissions. Input is bound only after
 * AssignGamepad has run and the match has reported itself active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using NaughtyAttributes;

public class Player : MonoBehaviour
{
    /// <summary>
    /// Gravity scale used whenever the player is not frozen, sliding or riding a puck;
    /// UpdateGravity sets it to zero in those states.
    /// </summary>
    public float m_defaultGravity = 6f;

    [Header("Components")]
    public BoxCollider2D m_groundCollider;
    public Rigidbody2D m_rb;
    public GameObject m_shield;
    public GameObject m_shieldBouncer;
    public GameObject m_lookIndicator;
    public GameObject m_lookArrow;
    public ParticleSystem m_groundParticleSystem;
    public ParticleSystem m_rippleParticleSystem;
    public ParticleSystem m_trailParticleSystem;
    public CMYKOutlines m_outlines;
    public ChildTrigger m_nearbyTrigger;
    public ChildTrigger m_playerTrigger;


    [Header("Jumping")]
    public float m_jumpSpeed;
    public float m_jumpLengthMin;
    public float m_jumpLengthMax;
    public float m_groundCheckDistance;

    public PhysicsMaterial2D m_groundedMaterial;
    public PhysicsMaterial2D m_ungroundedMaterial;

    [Header("Moving")]
    public float m_moveSpeed;
    public float m_maxSpeed;


    [Header("Sliding")] public PhysicsMaterial2D m_slidingMaterial;
    public PhysicsMaterial2D m_afterTouchMaterial;
    public float m_slideSpeed;
    public float m_slideLength;
    public float m_slideLengthMax;
    public float m_aftertouchLength;
    /// <summary>
    /// Seconds cut from the aftertouch window when it starts on the ground; TriggerAftertouch moves
    /// the start time back by this amount.
    /// </summary>
    public float m_aftertouchLengthGroundedOffset;
    public float m_aftertouchForce;

    [Header("Puck Riding")]
    public float m_ridingCenteringSpeed;
    public float m_ridingDrag;
    public float m_fireSpeed;
    public float m_fireMaxSpeed;
    public float m_fireMaxChargeTime;
    public float m_maxArrowScaleDelta;

    [Header("Colliding")]
    public float m_otherPlayerPush;
    public float m_otherPlayerBounce;

    [Header("Animation")] 
    public Animator m_animator;
    /// <summary>
    /// Animator parameter names; UpdateAnimation writes each of them to every animator in
    /// m_animators every frame.
    /// </summary>
    [AnimatorParam("m_animator")] public string m_speedParameter;
    [AnimatorParam("m_animator")] public string m_isJumpingParameter;
    [AnimatorParam("m_animator")] public string m_isFallingParameter;
    [AnimatorParam("m_animator")] public string m_isSlidingParameter;
    [AnimatorParam("m_animator")] public string m_isStunnedParameter;
    [AnimatorParam("m_animator")] public string m_isLookingParameter;

    private BoxCollider2D m_playerCollider;
    private PlayerGamepad m_gamepad;
    private MatchManager.Team m_team;

    /// <summary>
    /// Starts true in Awake and keeps m_canMove false, so the stick moves nothing until the match
    /// first becomes active.
    /// </summary>
    private bool m_isWaiting;
    private bool m_isFrozen;
    private MovingPlatform m_currentPlatform;

    private float m_jumpTime;
    private Coroutine m_jumpCoroutine;
    private bool m_isJumping;
    private bool m_canDoubleJump;
    private bool m_isGrounded;

    private bool m_airControlActive;
    /// <summary>
    /// Rounded horizontal stick value last recorded while airborne; it is reset to 0 on solid
    /// ground, so air control needs a fresh change of direction after each takeoff.
    /// </summary>
    private int m_lastAirborneX;
    private Vector2 m_lastVel;

    private float m_slideTime;
    private bool m_isSliding;
    private bool m_isStunned;
    private bool m_slideOnCooldown;

    private float m_aftertouchStartTime;

    private bool m_isFlipped;
    /// <summary>
    /// Last non-zero stick direction, used for slides, shots and facing; it starts pointing up, so
    /// a slide before any input goes straight up.
    /// </summary>
    private Vector2 m_lastActiveLookDirection = new Vector2(0, 1);
    private Vector2 m_lookDirection;

    /// <summary>
    /// Set when the stick is released after walking on the ground, so UpdateVelocity writes a zero
    /// x velocity once instead of leaving the walk speed in place.
    /// </summary>
    private bool m_shouldStopWalking;
    private bool m_wasWalking;

    private List<Puck> m_pucksInRange;
    private bool m_isAimingShot;
    private Puck m_riddenPuck;
    private float m_speedToFire;

    private List<Animator> m_animators;

    /// <summary>
    /// Jumping needs a spare air jump, or solid ground with no jump in progress, and is blocked
    /// while riding, sliding or in aftertouch.
    /// </summary>
    private bool m_canJump => !m_isRidingPuck && !m_isSliding && !m_isAftertouchActive &&
                                  (m_canDoubleJump || (!m_isJumping && m_isGrounded));

    private bool m_canShoot => !m_isStunned && m_isRidingPuck;
    private bool m_canMove => !m_isSliding && !m_isStunned && !m_isWaiting;
    private bool m_isShielded => m_isSliding;
    private bool m_isRidingPuck => m_riddenPuck != null;
    /// <summary>
    /// True for m_aftertouchLength seconds after m_aftertouchStartTime, which TriggerAftertouch
    /// sets when a slide ends or a shot is fired.
    /// </summary>
    private bool m_isAftertouchActive => Time.time - m_aftertouchStartTime < m_aftertouchLength;
    private bool m_isTrailActiveState => m_isSliding;

    /// <summary>
    /// Change in velocity since UpdateVelocity last stored m_lastVel; GroundingCoroutine uses it to
    /// detect hard landings.
    /// </summary>
    private Vector2 m_velDifference => m_rb.velocity - m_lastVel;

    public bool IsSliding => m_isSliding;
    public bool IsRidingPuck => m_isRidingPuck;

    private void Awake()
    {
        m_playerCollider = gameObject.GetComponent<BoxCollider2D>();

        m_isWaiting = true;
        m_pucksInRange = new List<Puck>();
        m_animators = m_outlines.GetAnimators();
        // The main animator joins the outline animators so UpdateAnimation drives them all with
        // the same parameters.
        m_animators.Add(m_animator);

        var cam = GameObject.FindObjectOfType<StageCamera>();
        if (cam != null) {
            cam.TrackObject(gameObject);
        }

        m_playerTrigger.OnTriggerEnter += OnPlayerTriggerEnter;
        m_nearbyTrigger.OnTriggerEnter += OnNearbyTriggerEnter;
        m_nearbyTrigger.OnTriggerExit += OnNearbyTriggerExit;
        Singleton<MatchManager>.Get().OnMatchActiveChanged += OnMatchActiveChanged;
    }

    private void OnDestroy()
    {
        // Detaches the input handlers so the gamepad actions stop calling into this object once it
        // is destroyed.
        DisablePlayerControls();
        StopAllCoroutines();

        var cam = GameObject.FindObjectOfType<StageCamera>();
        if (cam != null) {
            cam.UntrackObject(gameObject);
        }

        MatchManager matchManager = Singleton<MatchManager>.Get();
        // The match manager may already be gone during teardown, so unsubscribing happens only
        // when one is found.
        if (matchManager == null) { return; }
        matchManager.OnMatchActiveChanged -= OnMatchActiveChanged;
    }

    private void FixedUpdate()
    {
        // ReleasePuck clears m_riddenPuck without touching the layer, so a leftover RidingPlayer
        // layer is restored here on the next physics step.
        if (!m_isRidingPuck && gameObject.layer == GameConstants.Layers.RidingPlayer) {
            OnReleasePuck();
        }

        UpdateGrounding();
        UpdateLook();
        UpdateAirControl();
        UpdateGravity();

        // Runs last because it reads the grounding, look, air-control and gravity state set just
        // above.
        UpdateVelocity();
    }

    private void Update()
    {
        UpdateShield();
        UpdateAnimation();
        UpdateParticleSystems();
    }

    private void EnablePlayerControls()
    {
        // Both methods do nothing until AssignGamepad has been called. EnablePlayerControls runs
        // on every active-match event, so it detaches the handlers first and never adds them twice.
        if (m_gamepad == null) {
            return;
        }

        DisablePlayerControls();
        m_gamepad.Jump.performed += Jump;
        m_gamepad.Action.started += StartAction;
        m_gamepad.Action.performed += OnAction;
        m_gamepad.Start.performed += Pause;
    }

    private void DisablePlayerControls()
    {
        if (m_gamepad == null) {
            return;
        }

        m_gamepad.Jump.performed -= Jump;
        m_gamepad.Action.started -= StartAction;
        m_gamepad.Action.performed -= OnAction;
        m_gamepad.Start.performed -= Pause;
    }

    public void AssignGamepad(PlayerGamepad playerGamepad)
    {
        m_gamepad = playerGamepad;
    }

    public void AssignTeam(MatchManager.Team team)
    {
        m_team = team;

        // The team meta's palette number and primary colour recolour the sprite, outlines, aim
        // arrow and shield together.
        gameObject.GetComponent<Colorizer>().TogglePalette(m_team.Meta.PaletteNumber);
        m_outlines.ToggleTeamPalette(m_team.Meta.PaletteNumber);

        m_lookArrow.GetComponent<SpriteRenderer>().color = m_team.Meta.PrimaryColor;
        m_shield.GetComponent<SpriteRenderer>().color = m_team.Meta.PrimaryColor;
    }

    private void UpdateLook()
    {
        if (m_gamepad == null) {
            return;
        }

        // Visibility uses the direction from the previous physics step, because the stick is only
        // read below.
        m_lookIndicator.SetActive(m_lookDirection != Vector2.zero);

        // During a slide the look direction keeps the value it had before the slide, so aftertouch
        // and air control ignore the stick.
        if (!m_isSliding) {
            m_lookDirection = m_gamepad.Move.ReadValue<Vector2>();

            if (m_lookDirection != Vector2.zero) {
                m_lastActiveLookDirection = m_lookDirection;
                // Converts the stick to a z rotation measured clockwise from up: pushing right
                // gives atan2(1, 0) = 90 degrees, so 360 - 90 = 270; straight up gives 360, which
                // is the same as 0.
                float angle = 360 - (Mathf.Atan2(m_lookDirection.x, m_lookDirection.y) * Mathf.Rad2Deg);
                m_lookIndicator.transform.eulerAngles = new Vector3(0, 0, angle);

                if (m_isGrounded) {
                    m_wasWalking = true;
                }
            }
            else if (m_wasWalking && m_isGrounded) {
                m_shouldStopWalking = true;
                m_wasWalking = false;
            }
        }


        // Facing changes only on a clear left or right input; a last direction with an x of 0
        // keeps the current facing.
        if (!m_isFlipped && m_lastActiveLookDirection.x < 0) {
            m_isFlipped = true;
        }
        else if (m_isFlipped && m_lastActiveLookDirection.x > 0) {
            m_isFlipped = false;
        }
    }

    private void UpdateAirControl()
    {
        // Rounds the stick's x to a whole step: 0.6 rounds to 1, and 0.4 rounds to 0.
        var normalizedX = (int) Mathf.Round(m_lookDirection.x);

        // A slide cancels air control and records the current direction, so a later change of
        // direction can turn control back on.
        if (m_isSliding) {
            m_airControlActive = false;
            m_lastAirborneX = normalizedX;
            return;
        }

        // When grounded and not stunned, nothing else is needed; a stun on the ground falls
        // through, so control can be re-armed.
        if (m_isGrounded && !m_isStunned) {
            m_lastAirborneX = 0;
            return;
        }

        if (m_lookDirection != Vector2.zero && !m_airControlActive) {
            // In the air, control turns on only when the rounded direction changes away from a
            // non-zero one. For example, after leaving the ground the player pushes right, which
            // records 1; then pushing left gives -1, which differs from 1, so control activates.
            // The grounded case is reached here only while stunned.
            if (m_isGrounded || (m_lastAirborneX != 0 && m_lastAirborneX != normalizedX)) {
                m_airControlActive = true;
            }

            m_lastAirborneX = normalizedX;
        }
    }

    private void UpdateGravity()
    {
        // With gravity at zero, slide velocity is not bent downward, and only the centering force
        // holds a rider to the puck.
        if (m_isFrozen || m_isSliding || m_isRidingPuck) {
            m_rb.gravityScale = 0;
        }
        else {
            m_rb.gravityScale = m_defaultGravity;
        }
    }


    private void UpdateVelocity()
    {
        // A frozen player is held still and skips every other velocity rule.
        if (m_isFrozen) {
            m_rb.velocity = Vector2.zero;
            return;
        }

        if (m_isRidingPuck) {
            Vector2 diff = m_riddenPuck.transform.position - transform.position;
            // Keeps the rider within 0.7 units of the puck: at a distance of 1.0 the player is
            // moved 0.3 units straight toward it, leaving exactly 0.7.
            float spaceBetween = 0.7f;
            if (diff.magnitude > spaceBetween) {
                m_rb.transform.position = Vector2.MoveTowards(m_rb.transform.position, m_riddenPuck.transform.position,
                    diff.magnitude - spaceBetween);
            }

            // Applies a force toward the puck's centre, proportional to the offset, damped by
            // m_ridingDrag; drag goes back to 0 in the normal branch below.
            Vector2 centering = (m_riddenPuck.transform.position - m_rb.transform.position) * m_ridingCenteringSpeed;

            m_rb.drag = m_ridingDrag;
            m_rb.AddForce(centering);

            // While riding, stick input nudges the puck itself, except while a shot is being
            // aimed.
            if (m_lookDirection != Vector2.zero && !m_isAimingShot) {
                m_riddenPuck.Scoot(m_lookDirection);
            }

            return;
        }

        else if (m_isAftertouchActive) {
            // The push ramps linearly from zero to m_aftertouchForce across the window, so with a
            // 0.5 s window, 0.25 s in gives half force. Only the horizontal part is kept, and drag
            // is left at its previous value in this branch.
            Vector2 customPush = ((Time.time - m_aftertouchStartTime) / (m_aftertouchLength)) *
                                 m_aftertouchForce * m_lookDirection;
            customPush.y = 0;
            m_rb.AddForce(customPush);

            return;
        }

        Vector2 vel = m_rb.velocity;

        m_rb.drag = 0;

        if (m_canMove) {
            var newX = m_moveSpeed * Mathf.Round(m_lookDirection.x);
            // x is overwritten only by stick input, active air control in the air, a pending stop
            // or a platform underfoot; otherwise momentum from slides, pushes or shots carries on.
            if (newX != 0 || (!m_isGrounded && m_airControlActive || m_shouldStopWalking || m_currentPlatform != null)) {
                vel.x = newX;
                m_shouldStopWalking = false;
            }

            // Vertical speed is held at m_jumpSpeed every step while the jump coroutine keeps
            // m_isJumping set, so jump height depends on how long the button is held.
            if (m_isJumping) {
                vel.y = m_jumpSpeed;
            }
        }

        // Each axis is clamped separately: with m_maxSpeed at 10, (12, -15) becomes (10, -10), so
        // diagonal speed can exceed m_maxSpeed.
        m_rb.velocity = new Vector2(Mathf.Clamp(vel.x, -m_maxSpeed, m_maxSpeed),
            Mathf.Clamp(vel.y, -m_maxSpeed, m_maxSpeed));

        // Platform velocity is added after the clamp, and only when the player stands above the
        // platform's pivot, so a carried player can exceed m_maxSpeed.
        if (m_isGrounded && m_currentPlatform != null && transform.position.y > m_currentPlatform.transform.position.y) {
            m_rb.velocity += m_currentPlatform.GetVelocity();
        }

        // Stored for m_velDifference; the riding and aftertouch branches return before this line,
        // so the stored value can be several steps old.
        m_lastVel = m_rb.velocity;
    }


    private void UpdateShield()
    {
        // The shield shows only while sliding. The bouncer also stays up during aftertouch, where
        // it uses the aftertouch material and the Player layer; during a slide it sits on
        // FallingPlayer.
        m_shield.SetActive(m_isShielded);
        m_shieldBouncer.SetActive(m_isShielded || m_isAftertouchActive);
        m_shieldBouncer.GetComponent<Collider2D>().sharedMaterial =
            m_isAftertouchActive ? m_afterTouchMaterial : m_slidingMaterial;
        m_shieldBouncer.layer = m_isAftertouchActive ? GameConstants.Layers.Player : GameConstants.Layers.FallingPlayer;
    }


    private void UpdateAnimation()
    {
        // Facing is shown by rotating 180 degrees about y rather than by flipping the scale.
        transform.eulerAngles =
            new Vector3(transform.eulerAngles.x, m_isFlipped ? 180 : 0, transform.eulerAngles.z);

        foreach (var animator in m_animators) {
            animator.SetFloat(m_speedParameter, Mathf.Abs(m_rb.velocity.x));
            animator.SetBool(m_isJumpingParameter, m_isJumping);
            animator.SetBool(m_isFallingParameter, !m_isGrounded);
            animator.SetBool(m_isSlidingParameter, m_isSliding || m_isAftertouchActive);
            animator.SetBool(m_isStunnedParameter, m_isStunned);
            animator.SetBool(m_isLookingParameter, m_lookDirection != Vector2.zero);
        }
    }
    
    
    private void UpdateParticleSystems()
    {
        // The trail colour follows the team's primary colour once a team meta exists.
        if (m_team.Meta != null) {
            var main = m_trailParticleSystem.main;
            main.startColor = m_team.Meta.PrimaryColor;
        }
        
        var emission = m_trailParticleSystem.emission;
        var newEmission = m_isTrailActiveState && m_rb.velocity.magnitude > 0.2f;
        // Emission is written only when it changes; the trail shows while sliding and moving
        // faster than 0.2 units per second.
        if (newEmission != emission.enabled) {
            emission.enabled = newEmission;
        }
    }


    private void OnMatchActiveChanged(bool isMatchActive)
    {
        // Only the change to active is handled: it lifts m_isWaiting and binds the gamepad, which
        // does nothing if no gamepad has been assigned yet.
        if (isMatchActive) {
            m_isWaiting = false;
            EnablePlayerControls();
        }
    }

    private void OnNearbyTriggerEnter(Collider2D other)
    {
        if (other.gameObject.layer == GameConstants.Layers.Puck) {
            Debug.Log("ADD");
            // List.Add keeps duplicates and Remove drops one entry per exit, so each enter is
            // paired with its exit.
            m_pucksInRange.Add(other.gameObject.GetComponentInParent<Puck>());
        }
    }

    private void OnNearbyTriggerExit(Collider2D other)
    {
        if (other.gameObject.layer == GameConstants.Layers.Puck) {
            Debug.Log("REMOVE");
            m_pucksInRange.Remove(other.gameObject.GetComponentInParent<Puck>());
        }
    }

    private void OnPlayerTriggerEnter(Collider2D other)
    {
        if (other.gameObject.tag == GameConstants.Tags.PuckTrigger) {
            // RidePuck refuses a puck that already carries a player, so m_isRidingPuck is checked
            // again before the arrow is scaled to the puck's ridden size.
            if (!m_isRidingPuck) {
                var puck = other.gameObject.GetComponentInParent<Puck>();
                RidePuck(puck);
                if (m_isRidingPuck) {
                    ScaleLookIndicator(puck.GetScaleWhenRidden());
                }
            }
        }
        else if (other.gameObject.layer == GameConstants.Layers.PlayerTrigger) {
            var player = other.gameObject.GetComponentInParent<Player>();
            CollideWithPlayer(player);
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        int layer = collision.gameObject.layer;

        if (layer == GameConstants.Layers.Puck) {
            var puck = collision.gameObject.GetComponent<Puck>();
            // Hitting a puck mid-slide blasts it. A successful blast fans the outlines twice as
            // far (3 against 1.5), and the slide ends either way.
            if (m_isSliding) {
                var didBlast = puck.Blast();
                m_outlines.FanOutCMYK(didBlast ? 3f : 1.5f);
                StartCoroutine(EndSlideCoroutine());
            }
        }
        else if (layer == GameConstants.Layers.Player || layer == GameConstants.Layers.FallingPlayer) {
            var otherPlayer = collision.gameObject.GetComponent<Player>();
            CollideWithPlayer(otherPlayer);
        }
        else if (layer == GameConstants.Layers.Bouncer) {
            // Bouncers stun the player for 0.2 s unless the player is sliding.
            if (!m_isSliding) {
                Stun(0.2f);
            }
        }
        else if (layer == GameConstants.Layers.Toggle) {
            if (m_isSliding) {
                StartCoroutine(EndSlideCoroutine());
            }
        }
        else if (collision.gameObject.tag == GameConstants.Tags.MovingPlatform) {
            m_currentPlatform = collision.gameObject.GetComponent<MovingPlatform>();
        }
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        if (collision.gameObject.tag == GameConstants.Tags.MovingPlatform) {
            // Leaving any platform-tagged object clears the current platform, even if another
            // platform is still touching.
            m_currentPlatform = null;
        }
    }

    private void CollideWithPlayer(Player otherPlayer)
    {
        if (otherPlayer == null) {
            return;
        }

        // Points from the other player to this one; negated, it pushes the other player away.
        Vector2 awayVec = transform.position - otherPlayer.transform.position;

        // A slide hits harder, with a 0.5 s stun and m_otherPlayerBounce, and ends unless the
        // other player is sliding too. A plain touch gives a 0.1 s stun and m_otherPlayerPush, and
        // does nothing to a sliding player. The push applies even when Stun refuses.
        if (m_isSliding) {
            otherPlayer.Stun(0.5f);
            otherPlayer.Push(awayVec * -1 * m_otherPlayerBounce);

            if (!otherPlayer.IsSliding) {
                StartCoroutine(EndSlideCoroutine());
            }
        }
        else if (!otherPlayer.IsSliding) {
            otherPlayer.Stun(0.1f);
            otherPlayer.Push(awayVec * -1 * m_otherPlayerPush);
        }
    }

    public void Jump(InputAction.CallbackContext context)
    {
        if (m_canJump) {
            // Holding down while pressing jump drops through instead: the player spends 0.2 s on
            // the FallingPlayer layer, and no jump or air jump is used.
            if (Mathf.Round(m_lookDirection.y) == -1) {
                StartCoroutine(FallCoroutine(0.2f));
            }
            else {
                // A double jump ends the jump still running, so its end can't cut the new one short.
                if (m_jumpCoroutine != null) {
                    StopCoroutine(m_jumpCoroutine);
                }
                m_jumpCoroutine = StartCoroutine(JumpCoroutine());
            }
        }
    }

    IEnumerator FallCoroutine(float duration)
    {
        gameObject.layer = GameConstants.Layers.FallingPlayer;
        yield return new WaitForSeconds(duration);
        // A slide or puck ride started during the drop may have changed the layer, so only the
        // drop's own layer is reverted.
        if (gameObject.layer == GameConstants.Layers.FallingPlayer) {
            gameObject.layer = GameConstants.Layers.Player;
        }
    }

    IEnumerator JumpCoroutine()
    {
        m_isJumping = true;
        m_groundParticleSystem.Stop();
        m_groundParticleSystem.Play();
        // A jump from the ground leaves one air jump, and a jump in the air uses it up until
        // GroundingCoroutine sets it again on landing.
        m_canDoubleJump = m_isGrounded;
        m_jumpTime = Time.time;
        m_airControlActive = true;

        // The jump lasts at least m_jumpLengthMin, then continues while the button is held, up to
        // m_jumpLengthMax counted from the start.
        yield return new WaitForSeconds(m_jumpLengthMin);

        while (m_gamepad.Jump.IsPressed() && Time.time - m_jumpTime < m_jumpLengthMax) {
            yield return null;
        }

        m_isJumping = false;
    }


    private void UpdateGrounding()
    {
        // The ground probe collider is switched off while riding or sliding.
        m_groundCollider.gameObject.SetActive(!m_isRidingPuck && !m_isShielded);
        var prevGrounded = m_isGrounded;
        // Moving upward faster than 4 units per second never counts as grounded, so the first
        // steps of a jump are not taken for a landing.
        var newGrounded = !m_isRidingPuck && m_rb.velocity.y <= 4f &&
                          GroundCheck.IsGrounded(m_groundCollider, m_groundCheckDistance, -1);
        if (newGrounded && !prevGrounded) {
            StartCoroutine(GroundingCoroutine());
        }

        m_isGrounded = newGrounded;
        m_rb.sharedMaterial = m_isGrounded ? m_groundedMaterial : m_ungroundedMaterial;
    }

    IEnumerator GroundingCoroutine()
    {
        m_canDoubleJump = true;

        // Landing dust plays only on a hard landing: falling at -12 and stopping at 0 gives a
        // change of 12, which is above the threshold of 10.
        if (m_rb.velocity.y <= 0 && m_velDifference.y > 10) {
            m_groundParticleSystem.Stop();
            m_groundParticleSystem.Play();
        }

        yield break;
    }

    public void StartAction(InputAction.CallbackContext context)
    {
        // On press only: while riding this starts a shot; otherwise it starts a slide, unless the
        // slide cooldown is still running.
        if (m_isSliding || m_isAimingShot) {
            return;
        }

        if (m_canShoot) {
            StartCoroutine(ChargeShotCoroutine(context));
        }
        else if (!m_slideOnCooldown) {
            StartCoroutine(SlideCoroutine());
        }
    }

    public void OnAction(InputAction.CallbackContext context)
    {
        // ChargeShotCoroutine already fires the shot and clears the aiming flag on press, so the
        // shot is not fired twice.
        if (m_isAimingShot && m_isRidingPuck) {
            ShootPuck();
        }
    }

    IEnumerator SlideCoroutine()
    {
        m_isSliding = true;
        m_slideOnCooldown = true;
        m_wasWalking = false;
        m_slideTime = Time.time;
        gameObject.layer = GameConstants.Layers.FallingPlayer;

        // Launch speed is the last stick direction times m_slideSpeed, so a half-tilted stick
        // gives a slower slide.
        var boost = m_lastActiveLookDirection * m_slideSpeed;
        m_rb.velocity = boost;

        // The slide lasts at least m_slideLength, then continues while Action is held, up to
        // m_slideLengthMax counted from the start.
        yield return new WaitForSeconds(m_slideLength);

        while (m_gamepad.Action.IsPressed() && Time.time - m_slideTime < m_slideLengthMax) {
            yield return null;
        }

        // Ending runs as its own coroutine so collisions can end the slide early through the same
        // path.
        StartCoroutine(EndSlideCoroutine());
    }

    IEnumerator EndSlideCoroutine()
    {
        // Several enders can race: the timer, a puck, a toggle or a player hit. Only the first one
        // still finds m_isSliding set and goes on.
        if (!m_isSliding) {
            yield break;
        }

        m_isSliding = false;
        gameObject.layer = GameConstants.Layers.Player;
        TriggerAftertouch();

        yield return new WaitForSeconds(m_aftertouchLength);

        // The cooldown lasts the aftertouch window and then until the player is grounded or
        // jumping.
        while (!m_isGrounded && !m_isJumping) {
            yield return null;
        }

        m_slideOnCooldown = false;
    }

    private void RidePuck(Puck puck)
    {
        // Null pucks and pucks already carrying a player are refused.
        if (puck == null || puck.ContainsPlayer()) {
            return;
        }

        m_riddenPuck = puck;
        m_riddenPuck.AddRidingPlayer(this);
        gameObject.layer = GameConstants.Layers.RidingPlayer;
    }

    public void ReleasePuck()
    {
        if (m_riddenPuck == null) {
            return;
        }

        // The layer is left as RidingPlayer here; FixedUpdate restores it on the next physics
        // step.
        m_riddenPuck.DischargePlayer();
        m_riddenPuck = null;
    }

    private void OnReleasePuck()
    {
        gameObject.layer = GameConstants.Layers.Player;
    }

    IEnumerator ChargeShotCoroutine(InputAction.CallbackContext context)
    {
        m_isAimingShot = true;
        // Fires at m_fireMaxSpeed straight away; the context is not read.
        m_speedToFire = m_fireMaxSpeed;
        ShootPuck();

        yield break;
    }

    private void ShootPuck()
    {
        if (!m_isAimingShot) {
            return;
        }

        m_isAimingShot = false;

        if (!m_isRidingPuck) {
            return;
        }

        // Recoil sends the player back at half the shot speed: a speed of 20 facing (1, 0) fires
        // the puck at (20, 0) and the player at (-10, 0). Aftertouch starts after the release.
        var shootVec = m_speedToFire * m_lastActiveLookDirection;
        m_riddenPuck.Shoot(shootVec);
        m_rb.velocity = shootVec * -0.5f;
        ReleasePuck();
        TriggerAftertouch();
    }

    private void ScaleLookIndicator(float scaleValue)
    {
        var scale = new Vector3(scaleValue, scaleValue, scaleValue);
        m_lookIndicator.transform.localScale = scale;
    }

    IEnumerator StunCoroutine(float stunSeconds)
    {
        // A stun also cancels aiming and air control.
        m_isAimingShot = false;
        m_airControlActive = false;
        m_isStunned = true;
        yield return new WaitForSeconds(stunSeconds);
        m_isStunned = false;
    }

    private void Pause(InputAction.CallbackContext context)
    {
        PauseMenu.Pause(context.action.activeControl);
    }

    public MatchManager.Team GetTeam()
    {
        return m_team;
    }

    public bool Stun(float stunSeconds)
    {
        // Refused while already stunned or while sliding, so stuns never stack; the bool tells the
        // caller whether it took effect.
        if (m_isStunned || m_isSliding) {
            return false;
        }

        m_outlines.FanOutCMYK(1f);
        StartCoroutine(StunCoroutine(stunSeconds));
        return true;
    }

    public bool Push(Vector2 pushVec)
    {
        // The force is passed on to the ridden puck as well, so rider and puck are pushed
        // together; the method always reports true.
        m_rb.AddForce(pushVec);

        if (m_isRidingPuck) {
            m_riddenPuck.Push(pushVec);
        }

        return true;
    }

    public void TriggerAftertouch(float customOffset = 0)
    {
        // A grounded start moves the start time back by m_aftertouchLengthGroundedOffset: with a
        // 0.5 s window and a 0.2 s offset, the push lasts 0.3 s and begins at 40% strength. A
        // positive customOffset starts the window later and lengthens it.
        var aftertouchOffset = GroundCheck.IsGrounded(m_shieldBouncer.GetComponent<BoxCollider2D>(),
            m_groundCheckDistance, -1)
            ? m_aftertouchLengthGroundedOffset
            : 0;
        m_aftertouchStartTime = Time.time - aftertouchOffset + customOffset;
    }
}
