/*
 * Shows match messages on a world-space canvas bound to the first camera found. On wake it hides
 * every element, registers with MatchManager and subscribes to stage, score and end events; if no
 * camera is found it does none of this. Centered popups, top notices and win overlays share one
 * coroutine slot, so starting any of them cancels the one still showing. The kickoff Ready/Set/Go
 * sequence runs on its own coroutine. Each stage start cancels the current message and hides
 * everything.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using static MatchManager;

public class MatchUi : MonoBehaviour
{
    public Canvas m_canvas;
    public GameObject m_popupContainer;
    public TextMeshProUGUI m_popupTitle;
    public TextMeshProUGUI m_popupTeamName;
    public GameObject m_noticeContainer;
    public TextMeshProUGUI m_noticeTitle;
    public GameObject m_noticeTeamContainer;
    public TextMeshProUGUI m_noticeTeamName;
    public GameObject m_readyText;
    public GameObject m_setText;
    public GameObject m_goText;
    public GameObject m_stageWonOverlay;
    public GameObject m_matchWonOverlay;

    private Camera m_camera;
    /// <summary>
    /// The popup, notice or overlay coroutine currently running; each new one stops this before
    /// replacing it.
    /// </summary>
    private Coroutine m_popupCoroutine;

    private void Awake()
    {
        var camera = FindObjectOfType<Camera>();
        if (camera == null)
        {
            return;
        }

        m_camera = camera;
        m_canvas.worldCamera = m_camera;

        HideAll();

        // Listen for events on the manager
        MatchManager matchManager = Singleton<MatchManager>.Get();
        matchManager.RegisterUi(this);
        matchManager.OnStageStart += OnStageStart;
        matchManager.OnScoreChanged += OnScoreChanged;
        matchManager.OnStageEnd += OnStageEnd;
        matchManager.OnMatchEnd += OnMatchEnd;
    }

    private void OnDestroy()
    {
        MatchManager matchManager = Singleton<MatchManager>.Get();
        // When no manager is found, coroutines keep running and no handlers are removed.
        if (matchManager == null)
        {
            return;
        }

        StopAllCoroutines();
        matchManager.OnStageStart -= OnStageStart;
        matchManager.OnScoreChanged -= OnScoreChanged;
        matchManager.OnStageEnd -= OnStageEnd;
        matchManager.OnMatchEnd -= OnMatchEnd;
    }

    private void OnStageStart()
    {
        if (m_popupContainer == null)
        {
            Debug.LogWarning("MatchUi is missing a popup container.");
            return;
        }

        if (m_popupCoroutine != null)
        {
            StopCoroutine(m_popupCoroutine);
        }

        HideAll();
    }

    private void OnScoreChanged(Team team, int newScore, int newScoreDiff)
    {
        MatchManager manager = Singleton<MatchManager>.Get();
        // Checks in priority order: match point, then stage point, then multipuck. The first two
        // fire only when the score moved. For example, a diff of 0 at match point skips down to
        // the multipuck check.
        if (manager.IsMatchPointForTeam(team) && Mathf.Abs(newScoreDiff) > 0)
        {
            ShowNotice("MATCH point!!", 2.0f);
            return;
        }
        if (manager.IsStagePoint() && Mathf.Abs(newScoreDiff) > 0)
        {
            ShowNotice("Stage point!", 2.0f);
            return;
        }
        if (manager.WillTriggerMultipuck())
        {
            ShowNotice("Multipuck!", 2.0f);
            return;
        }
    }

    private void OnStageEnd(Team team)
    {
        // Lasts 2 s, the same as GameScene's wait before it shows the scoreboard; the match
        // overlay's 3 s matches that scene's match-end wait.
        ShowOverlay(m_stageWonOverlay, 2.0f);
    }

    private void OnMatchEnd(Team team)
    {
        ShowOverlay(m_matchWonOverlay, 3.0f);
    }

    private IEnumerator ShowPopupCoroutine(string title, Team? optionalTeam, float duration, bool isNotice = false)
    {
        if (m_popupContainer == null)
        {
            yield break;
        }

        HideAll();

        GameObject container = isNotice ? m_noticeContainer : m_popupContainer;
        TextMeshProUGUI titleObj = isNotice ? m_noticeTitle : m_popupTitle;
        TextMeshProUGUI teamNameObj = isNotice ? m_noticeTeamName : m_popupTeamName;
        // Popups have no separate team container, so their team name text itself is shown or
        // hidden.
        GameObject teamContainer = isNotice ? m_noticeTeamContainer : m_popupTeamName.gameObject;

        // Update text and activate
        container.SetActive(true);
        titleObj.text = title;
        if (optionalTeam.HasValue)
        {
            teamContainer.SetActive(true);
            Team team = optionalTeam.Value;
            teamNameObj.color = team.Meta.PrimaryColor;
            teamNameObj.text = team.Meta.Name;
        }
        else
        {
            teamContainer.SetActive(false);
        }

        // Realtime wait, so the duration ignores Time.timeScale. Overlays and kickoff text use
        // scaled time.
        yield return new WaitForSecondsRealtime(duration);
        // Hides every element, not only this container, which also clears any kickoff text still
        // showing.
        HideAll();
    }

    private IEnumerator ShowOverlayCoroutine(GameObject overlay, float duration)
    {
        overlay.SetActive(true);
        yield return new WaitForSeconds(duration);
        overlay.SetActive(false);
    }

    private IEnumerator ShowKickoffTextCoroutine(float stepTime)
    { 
        m_readyText.SetActive(true);
        yield return new WaitForSeconds(stepTime);
        m_setText.SetActive(true);
        yield return new WaitForSeconds(stepTime);
        // With stepTime 1: Ready appears at 0 s, Set at 1 s, Go at 2 s, and all three clear at 3
        // s. The texts stack rather than replace each other.
        m_goText.SetActive(true);
        yield return new WaitForSeconds(stepTime);

        m_readyText.SetActive(false);
        m_setText.SetActive(false);
        m_goText.SetActive(false);
    }

    private void HideAll()
    {
        m_noticeContainer.SetActive(false);
        m_popupContainer.SetActive(false);
        m_readyText.SetActive(false);
        m_setText.SetActive(false);
        m_goText.SetActive(false);
        m_stageWonOverlay.SetActive(false);
        m_matchWonOverlay.SetActive(false);
    }

    public void ShowStandardPopup(string title, Team? team, float duration)
    {
        if (m_popupCoroutine != null)
        {
            StopCoroutine(m_popupCoroutine);
            // Only an interrupted message needs hiding here; ShowPopupCoroutine hides everything
            // itself before showing.
            HideAll();
        }
        m_popupCoroutine = StartCoroutine(ShowPopupCoroutine(title, team, duration));
    }

    /// <summary>
    /// Show a notice that appears atop the screen and not in the center.
    /// </summary>
    public void ShowNotice(string title, float duration, Team? team = null)
    {
        if (m_popupCoroutine != null)
        {
            StopCoroutine(m_popupCoroutine);
            HideAll();
        }
        m_popupCoroutine = StartCoroutine(ShowPopupCoroutine(title, team, duration, isNotice: true));
    }

    public void ShowKickoffText(float stepTime)
    {
        // Not stored in m_popupCoroutine, so new messages do not cancel it, but their HideAll
        // calls still hide its texts.
        StartCoroutine(ShowKickoffTextCoroutine(stepTime));
    }

    public void ShowOverlay(GameObject overlay, float duration)
    {
        if (m_popupCoroutine != null) 
        {
            StopCoroutine(m_popupCoroutine);
            HideAll();
        }
        // Overlays share the message slot. A later notice, such as GameScene's "Winner!", stops
        // the overlay coroutine and hides the overlay early.
        m_popupCoroutine = StartCoroutine(ShowOverlayCoroutine(overlay, duration));
    }
}
