/*
 * Shows one lobby slot: a player number and team name in team colors with a team-palette image, or
 * empty text and a grayscale idle image when no gamepad is set.
 */
using TMPro;
using UnityEngine;

public class PlayerSlotUi : MonoBehaviour
{
    public PlayerUiImage m_playerImage;
    public TextMeshProUGUI m_title;
    public TextMeshProUGUI m_subtitle;
    private PlayerUiImage m_currentTeamImage;

    private void Awake()
    {
        ResetSlot();
    }

    private void ResetSlot()
    {
        m_title.text = string.Empty;
        m_subtitle.text = string.Empty;
    }

    public void UpdateWithGamepad(PlayerGamepad gamepad, int slotIndex)
    {
        if (gamepad == null)
        {
            ResetSlot();
            m_playerImage.Reset();
            return;
        }

        m_playerImage.Activate(gamepad.Team.Meta.PaletteNumber);

        // Slots are zero-based, so slot index 0 is shown as "Player 1".
        string slotName = $"Player {slotIndex + 1}";
        m_title.text = slotName;
        m_title.color = gamepad.Team.Meta.PrimaryColor;

        string gamepadName = $"{gamepad.Team.Meta.Name}";
        m_subtitle.text = gamepadName;
        m_subtitle.color = gamepad.Team.Meta.SecondaryColor;
    }

    public void RemoveGamepad()
    {
        // The null gamepad takes the reset path, so the -1 index is never shown.
        UpdateWithGamepad(null, -1);
    }
}
