/*
 * Drives the match scene from MatchManager events, which it subscribes to on entering the scene
 * and drops on exit. At each stage start it resets the stage camera, stores the stage size, sizes
 * the camera mask, and hides the scoreboard camera. When play becomes active, it snaps the camera
 * to the origin and confines it to the stored size. A stage end waits, shows the scoreboard, then
 * asks the manager for the next stage. A match end shows the scoreboard and a winner notice, then
 * returns to the title scene.
 */
using Cinemachine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;
using static MatchManager;

public class GameScene : Scene
{
    public StageCamera m_stageCamera;
    public ScoreBar m_scoreBar;
    public MatchUi m_matchUi;

    [Header("Scoreboard")]
    public GameObject m_scoreboard;
    public PolygonCollider2D m_scoreboardConfiner;
    public CinemachineVirtualCamera m_scoreboardCamera;
    public List<Poster> m_scoreboardPosters;

    private MatchManager m_matchManager;
    /// <summary>
    /// Set in OnStageStart and read later by OnMatchActiveChanged, so the confiner uses the size of
    /// the stage that is currently running.
    /// </summary>
    private Stage.StageSize m_currentStageSize;

    private void Awake()
    {
        // The scoreboard camera stays inactive until ShowScoreboardCoroutine turns it on.
        m_scoreboardCamera.gameObject.SetActive(false);
    }

    public override void OnEnterScene()
    {
        m_matchManager = Singleton<MatchManager>.Get();
        m_matchManager.OnStageStart += OnStageStart;
        m_matchManager.OnMatchActiveChanged += OnMatchActiveChanged;
        m_matchManager.OnStageEnd += OnStageEnd;
        m_matchManager.OnMatchEnd += OnMatchEnd;
        // Handlers are attached before the game starts, so any event raised while StartNewGame
        // runs already reaches this scene.
        m_matchManager.StartNewGame(gameObject);
    }

    public override void OnExitScene()
    {
        m_matchManager.OnStageStart -= OnStageStart;
        m_matchManager.OnMatchActiveChanged -= OnMatchActiveChanged;
        m_matchManager.OnStageEnd -= OnStageEnd;
        m_matchManager.OnMatchEnd -= OnMatchEnd;
    }

    public void OnStageStart()
    {
        m_stageCamera.ResetConfiner();

        Stage currentStage = Singleton<StageManager>.Get().GetCurrentStage();
        m_currentStageSize = currentStage.Size;
        m_stageCamera.ConfigureMaskForStageSize(m_currentStageSize);

        m_scoreboardCamera.gameObject.SetActive(false);
    }

    private void OnMatchActiveChanged(bool isMatchActive)
    {
        if (isMatchActive)
        {
            // The camera position is forced to the origin first, so the confiner is applied from a
            // known position.
            m_stageCamera.m_camera.GetCinemachineComponent<CinemachineFramingTransposer>().ForceCameraPosition(Vector3.zero, Quaternion.identity);
            m_stageCamera.ConfigureConfinerForStageSize(m_currentStageSize);
        }
    }

    public void OnStageEnd(Team winningTeam)
    {
        StartCoroutine(OnStageEndCoroutine(winningTeam));
    }

    private void OnMatchEnd(MatchManager.Team winningTeam)
    {
        StartCoroutine(OnMatchEndCoroutine(winningTeam));
    }

    IEnumerator OnStageEndCoroutine(Team winningTeam)
    {
        yield return new WaitForSeconds(2.0f);
        // Yielding on the nested coroutine holds StartNextStage until the scoreboard has finished:
        // 2 s wait + 1 s + 2 s inside it = 5 s after the stage ends.
        yield return StartCoroutine(ShowScoreboardCoroutine(winningTeam));
        m_matchManager.StartNextStage();
    }

    IEnumerator OnMatchEndCoroutine(Team winningTeam)
    {
        yield return new WaitForSeconds(3.0f);
        yield return StartCoroutine(ShowScoreboardCoroutine(winningTeam));
        // Timeline after the match ends: 3 s wait, 3 s of scoreboard, then the 5 s notice, so the
        // title scene starts about 11 s later.
        m_matchUi.ShowNotice("Winner!", 5.0f, winningTeam);
        yield return new WaitForSeconds(5.0f);
        Singleton<SceneManager>.Get().StartScene(SceneManager.SceneType.TITLE);
    }

    IEnumerator ShowScoreboardCoroutine(Team teamToUpdate)
    {
        m_scoreboardCamera.gameObject.SetActive(true);
        yield return new WaitForSeconds(1.0f);

        // Posters are indexed by team Id, so the list order must match the team ids. The stage
        // count passed in picks the poster's next state.
        var poster = m_scoreboardPosters[teamToUpdate.Id];
        int score = Singleton<MatchManager>.Get().GetStagesForTeam(teamToUpdate.Id);
        poster.ShowNextForScore(score);

        yield return new WaitForSeconds(2.0f);
    }
}
