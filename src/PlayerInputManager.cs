/*
 * Tracks one PlayerGamepad per joined player and joins a new player whenever a button is pressed
 * on a device that no listed gamepad claims. A catch-all button action set up in Awake sends each
 * press to the Input System's own player manager. RegisterGamepad adds a gamepad to the list,
 * parents it under this object, applies the current UI-input setting and then raises
 * OnPlayerAdded. Configuration handlers run at once on existing gamepads and, through
 * OnPlayerAdded, on each gamepad registered later.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerInputManager : Singleton<PlayerInputManager> {
    public delegate void GamepadConfigHandler(PlayerGamepad playerGamepad);
    public event GamepadConfigHandler OnPlayerAdded;

    private UnityEngine.InputSystem.PlayerInputManager m_inputManager;
    private List<PlayerGamepad> m_gamepads;

    private bool m_uiInputEnabled;

    private static int m_gamepadIdIterator = 0;

    private void Awake() {
        // A second instance destroys its whole GameObject and returns before the join action
        // exists, so only the registered instance listens for presses.
        if (!Register(this)) {
            Destroy(gameObject);
            return;
        }

        m_inputManager = gameObject.GetComponent<UnityEngine.InputSystem.PlayerInputManager>();
        m_gamepads = new List<PlayerGamepad>();

        // Listen for all button presses - if the button was pressed on a device with no existing gamepad, create one.
        InputAction joinAction = new InputAction(binding: "/*/<button>");
        joinAction.performed += OnAnyButtonPress;
        joinAction.Enable();
    }

    private void OnAnyButtonPress(InputAction.CallbackContext context) {
        // Presses on a device already listed in some gamepad's DeviceIds are ignored, so a joined
        // controller never creates a second player.
        if (GetGamepadByDeviceId(context.action.activeControl.device.deviceId) != null) {
            return;
        }

        m_inputManager.JoinPlayerFromAction(context);
    }

    public bool RegisterGamepad(PlayerGamepad gamepad) {
        m_gamepads.Add(gamepad);
        gamepad.gameObject.transform.SetParent(gameObject.transform);
        // A new gamepad takes the last value given to ToggleUiInput, which is false until that is
        // first called.
        gamepad.ToggleUiActionMap(m_uiInputEnabled);

        // The gamepad is already in the list, so handlers that call GetActiveGamepads see it.
        OnPlayerAdded?.Invoke(gamepad);
        return true;
    }

    public List<PlayerGamepad> GetActiveGamepads() {
        // Returns the live list rather than a copy, so changes made by callers change the
        // registered set.
        return m_gamepads;
    }

    public PlayerGamepad GetGamepadById(int id) {
        // Find returns null when no gamepad has this id.
        return m_gamepads.Find((PlayerGamepad gamepad) => { return gamepad.Id == id; });
    }

    public PlayerGamepad GetGamepadByDeviceId(int deviceId) {
        return m_gamepads.Find((PlayerGamepad gamepad) => { return gamepad.DeviceIds.Contains(deviceId); });
    }

    public void ToggleUiInput(bool uiEnabled) {
        m_uiInputEnabled = uiEnabled;

        foreach (PlayerGamepad gamepad in m_gamepads) {
            gamepad.ToggleUiActionMap(m_uiInputEnabled);
        }
    }

    public void ConfigureCurrentAndFutureGamepads(GamepadConfigHandler configHandler) {
        foreach (PlayerGamepad gamepad in m_gamepads) {
            configHandler.Invoke(gamepad);
        }

        // Passing the same handler twice subscribes it twice, so it would then run twice for each
        // later gamepad.
        OnPlayerAdded += configHandler;
    }

    public void DisableGamepadConfig(GamepadConfigHandler onAddedHandler, GamepadConfigHandler onDisableHandler) {
        foreach (PlayerGamepad gamepad in m_gamepads) {
            onDisableHandler.Invoke(gamepad);
        }

        // Unsubscribing only works if this is the same delegate that was passed to
        // ConfigureCurrentAndFutureGamepads.
        OnPlayerAdded -= onAddedHandler;
    }
}
