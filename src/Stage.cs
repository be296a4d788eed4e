/*
 * Holds a stage's settings and the player and puck spawn points that its children register in
 * their own Awake. Player spawns are looked up by team and teammate index. Puck spawners are
 * handed out at random from those not mid-spawn, and each spawner's event is wired to StageManager
 * when it registers.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class Stage : MonoBehaviour
{
    public enum StageSize { SMALL, MEDIUM, LARGE }

    public StageSize Size;

    [Range(1, 4)]
    public int m_maxPlayers = 4;
    [Range(1, 4)]
    public int m_minPlayers = 1;

    public string m_displayName;
    public int m_scoreToWin = 3;
    public int m_defaultPucksActive = 1;

    private List<SpawnPoint> m_playerSpawns;
    private List<PuckSpawner> m_puckSpawns;


    private void Awake()
    {
        // Children register in their own Awake, so these lists must exist first.
        m_playerSpawns = new List<SpawnPoint>();
        m_puckSpawns = new List<PuckSpawner>();
    }

    public void RegisterPlayerSpawn(SpawnPoint spawn)
    {
        m_playerSpawns.Add(spawn);
    }

    public SpawnPoint GetSpawnForPlayer(int teamIndex, int teammateIndex)
    {
        // Returns null when no spawn matches the pair.
        return m_playerSpawns.Find((spawn) => spawn.TeamIndex == teamIndex && spawn.TeammateIndex == teammateIndex);
    }

    public void RegisterPuckSpawn(PuckSpawner spawn)
    {
        m_puckSpawns.Add(spawn);
        spawn.OnPuckSpawned += StageManager.Get().OnPuckSpawned;
    }

    public PuckSpawner GetAvailablePuckSpawn()
    {
        var availableSpawns = m_puckSpawns.Where(spawn => spawn.IsAvailable).ToList();
        
        if (availableSpawns.Count == 0) { return null; }

        // The int overload's upper bound is exclusive, so every available spawner can be picked.
        var randomIndex = Random.Range(0, availableSpawns.Count);
        return availableSpawns[randomIndex];
    }

    public int GetDefaultPuckTotal()
    {
        return m_defaultPucksActive;
    }
}
