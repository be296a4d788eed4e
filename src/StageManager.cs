/*
 * Picks arenas from a pool without repeats until it runs out, builds the chosen one in the active
 * scene, and counts live pucks against a cap. EnterStageCoroutine replaces the current stage,
 * removes its prefab from the pool and resets the cap from the stage's default. Spawning then goes
 * one step at a time: each OnPuckSpawned call subscribes to that puck's score event and tries the
 * next spawn, and each score frees a slot.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class StageManager : Singleton<StageManager> {
    [Header("Stage Pool")]
    public List<GameObject> m_stages;
    /// <summary>
    /// When set, GetRandomStage always returns this prefab and ignores the pool.
    /// </summary>
    public GameObject m_debugStage;

    private Stage m_currentStage;
    private GameObject m_currentStagePrefab;
    private List<GameObject> m_availableStages;

    /// <summary>
    /// Counts spawns started, not pucks present: it rises when a spawn begins and falls only when a
    /// puck scores.
    /// </summary>
    private int m_activePuckTotal;
    private int m_activePuckMax;

    private void Awake() {
        if (!Register(this)) {
            Destroy(gameObject);
            return;
        }

        ResetStages();
    }

    private void SpawnPuckIfPossible() {
        // With a cap of 3 and 3 counted, nothing spawns until a score or IncreasePuckCount changes
        // one of them.
        if (m_activePuckTotal >= m_activePuckMax) {
            return;
        }

        PuckSpawner spawner = m_currentStage.GetAvailablePuckSpawn();
        if (spawner == null) {
            Debug.LogWarning("Ready to spawn puck but no spawn is available");
            return;
        }

        spawner.StartPuckSpawn();
        m_activePuckTotal++;
    }

    private void OnPuckScored() {
        m_activePuckTotal--;
        // Decrementing first frees the slot, so the refill keeps the count at the cap while spawns
        // are available.
        SpawnPuckIfPossible();
    }

    public void ResetStages() {
        // Copying keeps removals from the pool out of the inspector's m_stages list.
        m_availableStages = new List<GameObject>(m_stages);
    }

    public GameObject GetRandomStage() {
        if (m_debugStage != null) {
            return m_debugStage;
        }

        // When the pool is empty it is refilled, the current arena is excluded for this pick, then
        // restored so it can be drawn later. With a single arena the list is empty here, and that
        // arena is picked again.
        if (m_availableStages.Count == 0) {
            ResetStages();

            // Avoid selecting the same stage twice in a row
            m_availableStages.Remove(m_currentStagePrefab);
            GameObject randomStage = m_availableStages.Count > 0 ? m_availableStages[Random.Range(0, m_availableStages.Count)] : m_currentStagePrefab;
            m_availableStages.Add(m_currentStagePrefab);

            return randomStage;
        }
        else {
            // The integer Random.Range excludes its maximum, so the index falls in 0 to Count-1.
            return m_availableStages[Random.Range(0, m_availableStages.Count)];
        }
    }

    public IEnumerator EnterStageCoroutine(GameObject stage) {
        if (m_currentStage != null) {
            Destroy(m_currentStage.gameObject);
            // Destroy takes effect at the end of the frame, so the yield lets the old stage go
            // before the new one is created.
            yield return null; 
        }

        GameObject newStage = Singleton<SceneManager>.Get().CreateInActiveScene(stage, Vector3.zero);
        m_currentStage = newStage.GetComponent<Stage>();
        m_currentStagePrefab = stage;

        if (m_currentStage == null) {
            Debug.LogError("StageManager: The created stage '" + newStage.name + "' is missing a Stage component!");
            Destroy(newStage);
            yield break;
        }

        // Pool {A,B,C} becomes {B,C} on entering A; if the prefab is not in the pool, such as the
        // debug stage, Remove does nothing.
        m_availableStages.Remove(stage);

        m_activePuckTotal = 0;
        // The null check above guarantees a stage here, so the cap comes from that stage rather
        // than the -1 fallback.
        m_activePuckMax = GetDefaultPuckTotal();
        SpawnPuckIfPossible();
    }

    public Stage GetCurrentStage() {
        return m_currentStage;
    }

    public SpawnPoint GetSpawnInCurrentStage(int teamId, int teammateIndex) {
        return m_currentStage.GetSpawnForPlayer(teamId, teammateIndex);
    }

    public int GetScoreToWinStage() {
        // Returns -1 when no stage has been entered.
        return m_currentStage == null ? -1 : m_currentStage.m_scoreToWin;
    }

    public void OnPuckSpawned(Puck puck) {
        puck.OnPuckScored += OnPuckScored;
        SpawnPuckIfPossible();
    }

    public int GetDefaultPuckTotal() {
        if (m_currentStage == null) {
            return -1;
        }

        return m_currentStage.GetDefaultPuckTotal();
    }

    public int GetMaxPuckCount() {
        return m_activePuckMax;
    }

    public void IncreasePuckCount() {
        // Raising the cap tries a spawn at once, so one more puck can appear without waiting for a
        // score.
        m_activePuckMax++;
        SpawnPuckIfPossible();
    }
}
