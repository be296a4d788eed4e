/*
 * A single pause menu that registers itself and destroys any duplicate, then starts hidden. Pause
 * and Unpause look it up and log a warning when none exists. Showing it turns on UI input, freezes
 * time, selects the resume button and, when the pausing device maps to a known gamepad, hands that
 * gamepad's action asset to the UI input module. Hiding it turns UI input off and unfreezes time.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

public class PauseMenu : Singleton<PauseMenu>
{
    public GameObject container;
    public GameObject m_resumeButton;

    private void Awake()
    {
        if (!Register(this))
        {
            Destroy(gameObject);
            return;
        }
        Hide();
    }

    public static void Pause(InputControl pausingGamepad)
    {
        PauseMenu menu = Get();
        if (menu == null)
        {
            Debug.LogWarning("Attempting to pause but no pause menu found.");
            return;
        }
        menu.Show(pausingGamepad);
    }

    public static void Unpause()
    {
        PauseMenu menu = Get();
        if (menu == null)
        {
            Debug.LogWarning("Attempting to unpause but no pause menu found.");
            return;
        }
        menu.Hide();
    }

    public void Show(InputControl pausingGamepad)
    {
        Singleton<PlayerInputManager>.Get()?.ToggleUiInput(true);
        Singleton<AnimationManager>.Get().FreezeTime();

        container.SetActive(true);

        EventSystem.current.SetSelectedGameObject(null);  // force deselect
        // Clearing the selection first makes this a real selection change even when the resume
        // button was already selected.
        EventSystem.current.SetSelectedGameObject(m_resumeButton);

        // With no usable device, the menu still shows but the UI module keeps its current action
        // asset.
        if (pausingGamepad == null || pausingGamepad.device == null)
        {
            return;
        }
        var gamepad = Singleton<PlayerInputManager>.Get().GetGamepadByDeviceId(pausingGamepad.device.deviceId);
        if (gamepad == null)
        {
            return;
        }
        var user = gamepad.GetInput();
        var assetToAssign = user.actions;
        var uiModule = EventSystem.current?.gameObject.GetComponent<InputSystemUIInputModule>();
        // From here on, the pausing player's actions drive menu navigation.
        uiModule.actionsAsset = assetToAssign;
    }

    public void Hide()
    {
        Singleton<PlayerInputManager>.Get()?.ToggleUiInput(false);
        
        container.SetActive(false);
        Singleton<AnimationManager>.Get().UnfreezeTime();
    }

    public void ExitToTitle()
    {
        // Hiding first unfreezes time and turns UI input off before the scene changes.
        Hide();
        Singleton<SceneManager>.Get().TransitionToScene(SceneManager.SceneType.TITLE);
    }

    public void CyclePalette()
    {
        Singleton<AnimationManager>.Get().CyclePostProcessPalette();
    }
}
