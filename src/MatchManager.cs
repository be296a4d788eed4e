/*
 * Singleton that owns the teams, per-stage scores and stage wins, and runs each stage from setup
 * to result. Teams are built lazily from m_availableTeams through GetOrCreateTeam and keyed by
 * their index in that list. StartNewGame clears stage wins and runs NewStageCoroutine, which
 * resets scores, enters a random stage, spawns every team member and only then sets IsMatchActive.
 * Goals arrive through GoalScoredAgainstTeam, which updates scores, raises OnScoreChanged and then
 * either ends the stage or adds a puck. Stage end raises OnStageEnd or OnMatchEnd and waits for a
 * caller to run StartNextStage.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

public class MatchManager : Singleton<MatchManager>
{
    /// <summary>
    /// This is a value type, but PlayerIds is a list reference, so every copy returned by GetTeam
    /// or GetOrCreateTeam shares one list with the stored entry; adding to it through a copy
    /// changes the team.
    /// </summary>
    public struct Team
    {
        public int Id;
        public TeamScriptableObject Meta;
        public List<int> PlayerIds;
    }

    public static bool SinglePlayerEnabled = true;

    public List<TeamScriptableObject> m_availableTeams;
    public int m_maxPlayersPerTeam;

    /// <summary>
    /// When true, a stage is won by leading by GetScoreToWin; when false, by reaching that score.
    /// </summary>
    public bool m_scoreByDiff = true;

    public int m_stagesToWinMatch;

    /// <summary>
    /// Goals needed for each extra puck in WillTriggerMultipuck.
    /// </summary>
    public int m_goalsPerMultipuck = 1;

    [Header("Debug")]
    public int m_debugScoreToWinStage;

    private Dictionary<int, Team> m_teams = new Dictionary<int, Team>();

    /// <summary>
    /// Seeded for teams 0 and 1, so score lookups and the team 0 minus team 1 gap work before any
    /// team exists.
    /// </summary>
    private Dictionary<int, int> m_scoreByTeam = new Dictionary<int, int>() {
        {0, 0},
        {1, 0},
    };

    private Dictionary<int, int> m_stagesWonByTeam = new Dictionary<int, int>() {
        {0, 0},
        {1, 0},
    };


    private bool m_isMatchActive;

    public bool IsMatchActive
    { 
        get { return m_isMatchActive; }

        // Every assignment raises OnMatchActiveChanged, even when the value is unchanged.
        private set {
            m_isMatchActive = value;
            OnMatchActiveChanged?.Invoke(m_isMatchActive);
        }
    }

    public delegate void ScoreChangedHandler(Team team, int newScore, int newScoreDiff);

    public event System.Action<bool> OnMatchActiveChanged;
    public event System.Action OnStageStart;
    public event System.Action<Team> OnStageEnd;
    public event System.Action<Team> OnMatchEnd;
    public event ScoreChangedHandler OnScoreChanged;

    private GameObject m_gameScene;
    private MatchUi m_ui;
    /// <summary>
    /// Counts the players spawned by the latest NewStageCoroutine, not the players assigned to
    /// teams.
    /// </summary>
    private int m_totalPlayers;

    private void Awake()
    {
        if (!Register(this))
        {
            Destroy(gameObject);
            return;
        }

        ResetTeams();
    }

    private void CreateNewTeam(int teamId)
    {
        if (m_teams.ContainsKey(teamId))
        {
            Debug.LogError("Attempting to create a new team when a team exists with ID " + teamId);
            return;
        }

        // Meta comes from the same index in m_availableTeams, so teamId must be a valid index;
        // GetOrCreateTeam checks the upper bound before calling this.
        m_teams[teamId] = new Team() {
            Id = teamId,
            Meta = m_availableTeams[teamId],
            PlayerIds = new List<int>(),
        };

        m_scoreByTeam[teamId] = 0;
    }

    private IEnumerator NewStageCoroutine()
    {
        ResetScore();
        
        var stageManager = StageManager.Get();
        var stageObject = stageManager.GetRandomStage();
        // Waits for StageManager to finish entering the stage before anything is spawned.
        yield return StartCoroutine(stageManager.EnterStageCoroutine(stageObject));

        OnStageStart?.Invoke();

        // WaitForSeconds uses scaled time, so a freeze through timeScale also holds the kickoff.
        yield return new WaitForSeconds(0.5f);

        var readySetGoStep = 0.7f;
        // The UI is optional; without RegisterUi the countdown text is skipped, but the timing
        // stays the same.
        if (m_ui != null) { m_ui.ShowKickoffText(readySetGoStep); }

        yield return new WaitForSeconds(readySetGoStep);

        m_totalPlayers = 0;
        var playerInputManager = PlayerInputManager.Get();
        foreach (var team in m_teams.Values)
        {
            foreach (var playerId in team.PlayerIds)
            {
                var playerGamepad = playerInputManager.GetGamepadById(playerId);

                // The spawn is chosen by team ID and the TeammateIndex set in AddPlayerToTeam,
                // then raised 0.5 units above the marker.
                var spawnLocation = stageManager.GetSpawnInCurrentStage(team.Id, playerGamepad.TeammateIndex).transform.position;
                spawnLocation.y += 0.5f;

                var playerObject = SceneManager.Get().CreateInActiveScene(playerGamepad.PlayerPrefab, spawnLocation);
                playerObject.name = "Player " + playerGamepad.Id;

                var player = playerObject.GetComponent<Player>();
                player.AssignGamepad(playerGamepad);
                player.AssignTeam(team);

                m_totalPlayers += 1;
            }
        }

        yield return new WaitForSeconds(readySetGoStep);

        // Set last, after one more step, so GoalScoredAgainstTeam ignores goals scored during
        // kickoff.
        IsMatchActive = true;
    }

    private IEnumerator NewGameCoroutine()
    {
        ResetStagesWon();
        StageManager.Get().ResetStages();
        // Runs the stage setup inline as a nested coroutine, so StartNewGame and StartNextStage
        // share one path.
        yield return NewStageCoroutine();
    }

    private IEnumerator StageEndCoroutine(Team winningTeam)
    {
        // Cleared first so that further goals are ignored while the result is handled.
        IsMatchActive = false;

        m_stagesWonByTeam[winningTeam.Id] += 1;
        
        // Example: with m_stagesToWinMatch 2, a team's first stage win raises OnStageEnd and its
        // second raises OnMatchEnd; nothing here starts the next stage.
        if (m_stagesWonByTeam[winningTeam.Id] >= m_stagesToWinMatch)
        {
            OnMatchEnd?.Invoke(winningTeam);
        } else {
            OnStageEnd?.Invoke(winningTeam);
        }

        yield break;
    }

    public void StartNewGame(GameObject gameScene)
    {
        m_gameScene = gameScene;
        StartCoroutine(NewGameCoroutine());
    }

    public void StartNextStage()
    {
        StartCoroutine(NewStageCoroutine());
    }

    public bool AddPlayerToTeam(int teamId, PlayerGamepad playerGamepad, bool bypassGamepadAssignment = false)
    {
        var team = GetOrCreateTeam(teamId);

        // Id -1 is GetOrCreateTeam's sentinel for a team index beyond m_availableTeams.
        if (team.Id < 0) { return false; }

        if (team.PlayerIds.Contains(playerGamepad.Id)) { return false; }

        if (team.PlayerIds.Count >= m_maxPlayersPerTeam)
        {
            Debug.LogWarning("MatchManager: Can't add player to team because this team has the max number of players.");
            return false;
        }

        // With bypass set, the gamepad keeps its existing Team and TeammateIndex and is only added
        // to the ID list.
        if (!bypassGamepadAssignment)
        {
            playerGamepad.Team = team;
            // TeammateIndex is the lowest slot that no teammate holds, so teammates get 0, 1 and
            // so on in join order, and a player joining after one has left takes the freed slot.
            var teammateIndex = 0;
            while (team.PlayerIds.Exists(id => PlayerInputManager.Get().GetGamepadById(id).TeammateIndex == teammateIndex)) { teammateIndex++; }
            playerGamepad.TeammateIndex = teammateIndex;
        }

        team.PlayerIds.Add(playerGamepad.Id);

        return true;
    }

    public bool RemovePlayer(int playerId)
    {
        if (m_teams.Count == 0)
        {
            Debug.LogWarning("MatchManager: No teams, cannot remove player.");
            return false;
        }

        // Removes the ID from the first team that lists it; the gamepad's Team and TeammateIndex
        // are left as they were.
        foreach (var team in m_teams.Values)
        {
            if (team.PlayerIds.Contains(playerId))
            {
                team.PlayerIds.Remove(playerId);
                return true;
            }
        }

        Debug.LogWarning("MatchManager: Cannot find player to remove: ID " + playerId);

        return false;
    }

    public int GetTotalPlayers()
    {
        return m_totalPlayers;
    }

    public int GetTeamCount()
    {
        return m_availableTeams.Count;
    }

    /// <summary>
    /// Throws KeyNotFoundException for a team that has not been created yet.
    /// </summary>
    public Team GetTeam(int teamId)
    {
        return m_teams[teamId];
    }

    public void ResetTeams()
    {
        // Drops the teams and their player lists; scores and stage wins are untouched.
        m_teams = new Dictionary<int, Team>();
    }

    public Team GetOrCreateTeam(int teamId)
    {
        if (!m_teams.ContainsKey(teamId))
        {
            if (m_availableTeams.Count <= teamId)
            {
                Debug.LogWarning("MatchManager: Can't create new team for player because there are no more teams available.");
                // A sentinel with Id -1 and null Meta and PlayerIds, so callers must check Id
                // before using it.
                return new Team { Id = -1 };
            }

            CreateNewTeam(teamId);
        }

        return m_teams[teamId];
    }

    /// <summary>
    /// Returns the live dictionary, not a copy.
    /// </summary>
    public Dictionary<int, int> GetScore()
    {
        return m_scoreByTeam;
    }

    public int GetTotalGoals()
    {
        var totalGoals = 0;
        // Sums keys 0 to Count-1, which are the team indices in order.
        for (var i = 0; i < m_scoreByTeam.Count; i++)
        {
            totalGoals += m_scoreByTeam[i];
        }

        return totalGoals;
    }

    public int GetScoreForTeam(int teamId)
    {
        if (!m_scoreByTeam.ContainsKey(teamId)) { return 0; }

        return m_scoreByTeam[teamId];
    }

    /// <summary>
    /// A positive debug value overrides the stage's score to win; zero or less defers to
    /// StageManager.
    /// </summary>
    public int GetScoreToWin()
    {
        if (m_debugScoreToWinStage <= 0)
        {
            return StageManager.Get().GetScoreToWinStage();
        }

        return m_debugScoreToWinStage;
    }

    public int GetStagesForTeam(int teamId)
    {
        if (!m_stagesWonByTeam.ContainsKey(teamId)) { return 0; }

        return m_stagesWonByTeam[teamId];
    }

    public int GetStagesToWin()
    {
        return m_stagesToWinMatch;
    }

    public bool IsStagePoint()
    {
        // Example: a score to win of 3 gives a margin of 2, so 2-0 or 0-2 is a stage point but 3-0
        // is not, since the check is exact equality. The gap is used even when m_scoreByDiff is
        // false.
        var scoreDiff = Mathf.Abs(m_scoreByTeam[0] - m_scoreByTeam[1]);
        var margin = GetScoreToWin() - 1;

        return scoreDiff == margin;
    }

    public bool IsMatchPointForTeam(Team team)
    {
        // Checks the size of the gap and this team's stage wins, not which side leads.
        return IsStagePoint() && m_stagesWonByTeam[team.Id] == m_stagesToWinMatch - 1;
    }

    public void ModifyScoreForTeam(int teamId, int delta)
    {
        // An unseen ID gets a zero entry before the delta is applied.
        if (!m_scoreByTeam.ContainsKey(teamId))
        {
            Debug.LogWarning("Attempting to modify score for an invalid team ID: " + teamId + ". Counting score anyway");
            m_scoreByTeam[teamId] = 0;
        }

        m_scoreByTeam[teamId] += delta;
        var newScoreDiff = m_scoreByTeam[0] - m_scoreByTeam[1];

        OnScoreChanged?.Invoke(m_teams[teamId], m_scoreByTeam[teamId], newScoreDiff);

        // && binds tighter than ||, so this reads as: gap mode with the gap reached, or total mode
        // with this team's score reached. Example: with 3 to win in gap mode, 4-1 ends the stage
        // and 3-2 does not.
        if (m_scoreByDiff && Mathf.Abs(newScoreDiff) >= GetScoreToWin()
            || !m_scoreByDiff && m_scoreByTeam[teamId] >= GetScoreToWin())
        {
            StartCoroutine(StageEndCoroutine(m_teams[teamId]));
            // Returns before the multipuck check, so a stage-winning goal never adds a puck.
            return;
        }

        if (WillTriggerMultipuck())
        {
            StageManager.Get().IncreasePuckCount();
        }
    }

    public bool WillTriggerMultipuck()
    {
        var stageManager = StageManager.Get();
        if (stageManager.GetCurrentStage() == null) { return false; }

        var currentMaxPucks = stageManager.GetMaxPuckCount();
        var startingPucks = stageManager.GetDefaultPuckTotal();
        var totalGoals = GetTotalGoals();
        // Integer division already floors, so 5 goals with m_goalsPerMultipuck 2 gives 2 extra
        // pucks.
        var currentExtraPucks = Mathf.FloorToInt(totalGoals / m_goalsPerMultipuck);
        var newTotalPucks = startingPucks + currentExtraPucks;

        // Example: 1 starting puck, 3 goals and 1 goal per puck give 4 in total, above a current
        // max of 3, so one more puck is ready.
        var multipuckReady = newTotalPucks > currentMaxPucks;

        // No new pucks are added on a stage point or outside active play.
        return (!IsStagePoint() && IsMatchActive) && multipuckReady;
    }

    public void GoalScoredAgainstTeam(int defendingTeamId, int delta)
    {
        if (!IsMatchActive) { return; }

        // Every created team except the defender gets the delta; with two teams that is a single
        // ModifyScoreForTeam call.
        foreach (var teamId in m_teams.Keys)
        {
            if (teamId == defendingTeamId) { continue; }
            ModifyScoreForTeam(teamId, delta);
        }
    }

    public void ResetScore()
    {
        // Zeroes keys 0 to Count-1 and reports a zero gap for each existing team, so listeners
        // reset their displays.
        for (var i = 0; i < m_scoreByTeam.Count; i++)
        {
            m_scoreByTeam[i] = 0;

            if (m_teams.ContainsKey(i))
            {
                OnScoreChanged?.Invoke(m_teams[i], m_scoreByTeam[i], 0);
            }
        }
    }

    public void ResetStagesWon()
    {
        for (var i = 0; i < m_stagesWonByTeam.Count; i++)
        {
            m_stagesWonByTeam[i] = 0;
        }
    }

    public void RegisterUi(MatchUi ui)
    {
        m_ui = ui;
    }
}
