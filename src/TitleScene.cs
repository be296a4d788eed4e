/*
 * Title screen. On entering, it turns on UI input and hooks all eight gamepad actions, on current
 * and future gamepads, to one handler; exiting removes the hooks. Any press makes the pressing
 * gamepad's action asset drive the UI input module. Public methods go to the lobby, quit the
 * application or cycle the post-process palette.
 */
using System;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

public class TitleScene : Scene
{
    public override void OnEnterScene()
    {
        Singleton<PlayerInputManager>.Get()?.ToggleUiInput(true);
        // Each gamepad connected later also gets the handlers.
        Singleton<PlayerInputManager>.Get()?.ConfigureCurrentAndFutureGamepads(ConfigureInputs);
    }

    public override void OnExitScene()
    {
        Singleton<PlayerInputManager>.Get()?.ToggleUiInput(false);
        Singleton<PlayerInputManager>.Get()?.DisableGamepadConfig(ConfigureInputs, DisableInputs);
    }

    private void ConfigureInputs(PlayerGamepad gamepad)
    {
        gamepad.Move.performed += OnButtonPressed;
        gamepad.Jump.performed += OnButtonPressed;
        gamepad.Action.performed += OnButtonPressed;
        gamepad.Start.performed += OnButtonPressed;
        gamepad.Navigate.performed += OnButtonPressed;
        gamepad.Submit.performed += OnButtonPressed;
        gamepad.Cancel.performed += OnButtonPressed;
        gamepad.StartUi.performed += OnButtonPressed;
    }

    private void DisableInputs(PlayerGamepad gamepad)
    {
        gamepad.Move.performed -= OnButtonPressed;
        gamepad.Jump.performed -= OnButtonPressed;
        gamepad.Action.performed -= OnButtonPressed;
        gamepad.Start.performed -= OnButtonPressed;
        gamepad.Navigate.performed -= OnButtonPressed;
        gamepad.Submit.performed -= OnButtonPressed;
        gamepad.Cancel.performed -= OnButtonPressed;
        gamepad.StartUi.performed -= OnButtonPressed;
    }

    private void OnButtonPressed(InputAction.CallbackContext context)
    {
        var module = EventSystem.current?.gameObject.GetComponent<InputSystemUIInputModule>();
        // Without a current EventSystem carrying an InputSystemUIInputModule, presses do nothing.
        if (module == null) return;

        int deviceId = context.action.activeControl.device.deviceId;
        var gamepad = Singleton<PlayerInputManager>.Get().GetGamepadByDeviceId(deviceId);
        if (gamepad == null)
        {
            UnityEngine.Debug.LogWarning($"No PlayerGamepad found for device ID {deviceId}");
            return;
        }

        var user = gamepad.GetInput();
        var assetToAssign = user.actions;
        // Presses from the gamepad already driving the UI change nothing.
        if (module.actionsAsset == assetToAssign)
        {
            return;
        }
        // The last gamepad pressed takes over the UI. If pad A was navigating and pad B presses
        // any button, B's actions now drive it.
        module.actionsAsset = assetToAssign;
    }

    public void StartGame()
    {
        Singleton<SceneManager>.Get().TransitionToScene(SceneManager.SceneType.LOBBY);
    }

    public void ExitGame()
    {
        // Application.Quit has no effect in the editor.
        UnityEngine.Application.Quit();
    }

    public void TogglePalette()
    {
        Singleton<AnimationManager>.Get().CyclePostProcessPalette();
    }
}
