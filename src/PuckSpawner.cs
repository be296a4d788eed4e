/*
 * Puck spawner that registers itself with its parent Stage in Awake. StartPuckSpawn waits
 * m_spawnTime seconds, then creates a puck at this transform with a random speed along its up axis
 * and raises OnPuckSpawned. While a spawn is pending, the coroutine handle is set, IsAvailable is
 * false and the animator's spawning bool is true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

public class PuckSpawner : MonoBehaviour
{
    public GameObject m_puckPrefab;
    public float m_spawnTime;
    public float m_spawnCoolDown;
    public int m_maxActivePucks;
    public float m_spawnSpeedMax;

    public Animator m_animator;
    [AnimatorParam("m_animator")]
    public string m_spawningParameter;

    private Coroutine m_spawnCoroutine;

    public event Action<Puck> OnPuckSpawned;

    public bool IsAvailable
    {
        get { return !m_isSpawning; }
    }

    private bool m_isSpawning
    {
        get { return m_spawnCoroutine != null; }
    }

    private void Awake()
    {
        var stage = gameObject.GetComponentInParent<Stage>();
        if (stage == null) { return; }

        stage.RegisterPuckSpawn(this);
    }

    /// <summary>
    /// A disabled spawner drops its pending puck and reads as available again.
    /// </summary>
    private void OnDisable()
    {
        if (m_spawnCoroutine != null)
        {
            StopCoroutine(m_spawnCoroutine);
            m_spawnCoroutine = null;
        }
    }

    private void Update()
    {
        m_animator.SetBool(m_spawningParameter, m_isSpawning);
    }

    private IEnumerator SpawnPuckCoroutine(float delay)
    {
        // StartCoroutine runs this body up to its first yield before StartPuckSpawn stores the new
        // handle, so this check sees an earlier spawn that is still waiting and exits.
        if (m_isSpawning) { yield break; }

        yield return new WaitForSeconds(delay);
        // Cleared before spawning, so IsAvailable is already true again when listeners hear of the
        // puck.
        m_spawnCoroutine = null;
        SpawnPuck();
    }

    private void SpawnPuck()
    {
        var puckObject = SceneManager.Get().CreateInActiveScene(m_puckPrefab, transform.position);
        var puck = puckObject?.GetComponent<Puck>();

        if (puckObject == null || puck == null)
        {
            Debug.LogError("Can't spawn puck prefab " + m_puckPrefab + ", missing reference or Puck script.");
            return;
        }

        // The speed falls between 1 and m_spawnSpeedMax; with a max of 5 it could be, for example,
        // 3.2 units along transform.up.
        var puckStartingVelocity = UnityEngine.Random.Range(1f, m_spawnSpeedMax) * gameObject.transform.up;
        puck.SetVelocity(puckStartingVelocity);

        OnPuckSpawned?.Invoke(puck);
    }

    public void StartPuckSpawn()
    {
        m_spawnCoroutine = StartCoroutine(SpawnPuckCoroutine(m_spawnTime));
    }
}
