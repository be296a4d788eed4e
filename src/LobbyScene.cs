/*
 * Runs the join lobby. Any gamepad's Submit claims the first empty slot, places the player on a
 * team in turn and shows them in that slot's UI. Cancel removes a joined player, or returns to the
 * title when nobody has joined. Start from a joined player begins the game once enough players
 * have joined; with single player enabled, that player is also added to team 1. Slot occupancy
 * lives in a dictionary keyed by slot index, where -1 marks an empty slot, and every change
 * refreshes the start prompt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class LobbyScene : Scene
{
    public List<PlayerSlotUi> m_slots;
    public TextMeshProUGUI m_startPrompt;
    public Color m_titleStartColor;
    public Color m_titleJoinColor;
    public int m_minPlayersToStart;
    public bool m_allowSinglePlayer;

    // Dictionary of slot indexes to device IDs
    private Dictionary<int, int> m_devicesBySlot = new Dictionary<int, int>();
    /// <summary>
    /// Set once the transition to the game begins, so further Start presses do nothing.
    /// </summary>
    private bool m_startingGame = false;

    public override void OnEnterScene()
    {
        Singleton<MatchManager>.Get().ResetTeams();
        MatchManager.SinglePlayerEnabled = m_allowSinglePlayer;

        Singleton<PlayerInputManager>.Get()?.ToggleUiInput(true);
        // Gives every slot index from 0 to Count-1 an entry. GetNextOpenSlot and GetTotalPlayers
        // read these keys directly and depend on them all being present.
        for (int i = 0; i < m_slots.Count; i++)
        {
            // Clear the devices dictionary
            m_devicesBySlot[i] = -1;
        }
        // ConfigureInputs is applied to each gamepad, present and future. OnExitScene passes both
        // delegates so the handlers can be removed again.
        Singleton<PlayerInputManager>.Get()?.ConfigureCurrentAndFutureGamepads(ConfigureInputs);
        ToggleTitleText();
    }

    public override void OnExitScene()
    {
        Singleton<PlayerInputManager>.Get()?.ToggleUiInput(false);
        Singleton<PlayerInputManager>.Get()?.DisableGamepadConfig(ConfigureInputs, DisableInputs);
    }

    private void ConfigureInputs(PlayerGamepad gamepad)
    {
        gamepad.Submit.performed += OnSubmitPressed;
        gamepad.Cancel.performed += OnCancelPressed;
        gamepad.StartUi.performed += OnStartPressed;
    }

    private void DisableInputs(PlayerGamepad gamepad)
    {
        gamepad.Submit.performed -= OnSubmitPressed;
        gamepad.Cancel.performed -= OnCancelPressed;
        gamepad.StartUi.performed -= OnStartPressed;
    }

    private void OnSubmitPressed(InputAction.CallbackContext context)
    {
        int slotIndex = GetNextOpenSlot();
        // GetNextOpenSlot returns 99 when the slots are full. With 4 slots, 99 > 4 and the press
        // is ignored.
        if (slotIndex > m_slots.Count)
        {
            // No slots are available
            return;
        }

        int deviceId = context.action.activeControl.device.deviceId;
        // A device that already holds a slot cannot claim a second one.
        if (m_devicesBySlot.ContainsValue(deviceId))
        {
            return;
        }

        MatchManager matchManager = Singleton<MatchManager>.Get();
        var gamepad = Singleton<PlayerInputManager>.Get().GetGamepadByDeviceId(deviceId);
        // With two teams, the first player will be on team 0, the second player on team 1, etc
        int team = slotIndex % matchManager.GetTeamCount();
        // If the manager refuses the player, nothing is recorded and the slot stays empty.
        if (!matchManager.AddPlayerToTeam(team, gamepad))
        {
            return;
        }

        // The slot is recorded only after the team add succeeds, so the slots and the teams stay
        // in step.
        m_devicesBySlot[slotIndex] = deviceId;
        m_slots[slotIndex].UpdateWithGamepad(gamepad, slotIndex);
        ToggleTitleText();
    }

    private void OnCancelPressed(InputAction.CallbackContext context)
    {
        int deviceId = context.action.activeControl.device.deviceId;
        if (!m_devicesBySlot.ContainsValue(deviceId))
        {
            // An unjoined device that presses Cancel goes back to the title only when nobody has
            // joined. Otherwise the press is ignored.
            if (GetTotalPlayers() == 0)
            {
                Singleton<SceneManager>.Get().TransitionToScene(SceneManager.SceneType.TITLE);
            }
            return;
        }

        // Step 216 keeps device ids unique across slots, so the first match is the device's only
        // slot.
        var keyEntry = m_devicesBySlot.FirstOrDefault(item => item.Value == deviceId);
        int slotIndex = keyEntry.Key;

        MatchManager matchManager = Singleton<MatchManager>.Get();
        var gamepad = Singleton<PlayerInputManager>.Get().GetGamepadByDeviceId(deviceId);
        matchManager.RemovePlayer(gamepad.Id);

        m_slots[slotIndex].RemoveGamepad();
        m_devicesBySlot[slotIndex] = -1;
        ToggleTitleText();
    }

    private void OnStartPressed(InputAction.CallbackContext context)
    {
        int deviceId = context.action.activeControl.device.deviceId;
        if (!m_devicesBySlot.ContainsValue(deviceId))
        {
            // Start from a device that has not joined acts as a join request instead.
            OnSubmitPressed(context);
            return;
        }

        if (m_startingGame )
        {
            return;
        }

        bool hasEnoughPlayers = GetTotalPlayers() >= m_minPlayersToStart;
        // Taken whenever fewer than the minimum players have joined, not only when the count is
        // zero. The starter is added to team 1 without a new gamepad assignment, and the start
        // goes ahead.
        if (!hasEnoughPlayers && MatchManager.SinglePlayerEnabled)
        {
            MatchManager matchManager = Singleton<MatchManager>.Get();
            var gamepad = Singleton<PlayerInputManager>.Get().GetGamepadByDeviceId(deviceId);
            // Assign to Team 1 if no other players have joined
            matchManager.AddPlayerToTeam(1, gamepad, bypassGamepadAssignment: true);
            hasEnoughPlayers = true;
        }

        if (!hasEnoughPlayers)
        {
            return;
        }

        // Start the game!
        m_startingGame = true;
        Singleton<SceneManager>.Get().TransitionToScene(SceneManager.SceneType.GAME);
    }

    private int GetNextOpenSlot()
    {
        for (int i = 0; i < m_slots.Count; i++)
        {
            if (m_devicesBySlot[i] == -1)
            {
                return i;
            }
        }
        // 99 is the "no open slot" marker checked in OnSubmitPressed.
        return 99;
    }

    private int GetTotalPlayers()
    {
        int count = 0;
        // Keys run from 0 to Count-1, matching the slot indexes filled in OnEnterScene.
        for (int i = 0; i < m_devicesBySlot.Count; i++)
        {
            if (m_devicesBySlot[i] > -1)
            {
                count++;
            }
        }
        return count;
    }

    private void ToggleTitleText()
    {
        // With a minimum of 2, one joined player still sees the join prompt and a second switches
        // it to the start prompt.
        if (GetTotalPlayers() >= m_minPlayersToStart)
        {
            m_startPrompt.text = "Hit START to begin!";
            m_startPrompt.color = m_titleStartColor;
            return;
        }
        m_startPrompt.text = "Press to join";
        m_startPrompt.color = m_titleJoinColor;
    }
}
