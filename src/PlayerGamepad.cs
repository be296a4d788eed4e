/*
 * Wraps a PlayerInput component for one local player. Awake caches its user, its device ids and
 * eight named actions, then registers with the PlayerInputManager singleton if one is found.
 * OnEnable and OnDisable switch all eight actions on and off together, and ToggleUiActionMap swaps
 * between the "Player" and "UI" action maps. Player subscribes to Jump, Action and Start and reads
 * Move.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Users;

public class PlayerGamepad : MonoBehaviour
{
    public InputUser User;
    /// <summary>
    /// Narrowing cast of the input user's unsigned id.
    /// </summary>
    public int Id => (int) User.id;
    public List<int> DeviceIds;
    
    public InputAction Move;
    public InputAction Jump;
    public InputAction Action;
    public InputAction Start;
    
    public InputAction Navigate;
    public InputAction Submit;
    public InputAction Cancel;
    public InputAction StartUi;

    public GameObject PlayerPrefab;
    public MatchManager.Team Team;
    public int TeammateIndex;

    private PlayerInput m_playerInput;
    
    void Awake()
    {
        m_playerInput = gameObject.GetComponent<PlayerInput>();
        if (m_playerInput == null) {
            Debug.LogWarning($"PlayerGamepad is missing its PlayerInput component: {name}");
            return;
        }

        User = m_playerInput.user;
        DeviceIds = new List<int>();
        foreach (var device in m_playerInput.devices) {
            DeviceIds.Add(device.deviceId);    
        }

        // Looking up an action by name on the asset throws if the asset lacks it.
        Move = m_playerInput.actions["Move"];
        Jump = m_playerInput.actions["Jump"];
        Action = m_playerInput.actions["Action"];
        Start = m_playerInput.actions["Start"];
        
        Navigate = m_playerInput.actions["Navigate"];
        Submit = m_playerInput.actions["Submit"];
        Cancel = m_playerInput.actions["Cancel"];
        StartUi = m_playerInput.actions["StartUi"];

        // Registration is skipped when no PlayerInputManager singleton is found.
        Singleton<PlayerInputManager>.Get()?.RegisterGamepad(this);
    }

    private void OnEnable()
    {
        // Unity calls Awake before OnEnable, so the actions have already been looked up here.
        Move.Enable();
        Jump.Enable();
        Action.Enable();
        Start.Enable();

        Navigate.Enable();
        Submit.Enable();
        Cancel.Enable();
        StartUi.Enable();
    }

    private void OnDisable()
    {
        Move.Disable();
        Jump.Disable();
        Action.Disable();
        Start.Disable();

        Navigate.Disable();
        Submit.Disable();
        Cancel.Disable();
        StartUi.Disable();
    }
    
    public void ToggleUiActionMap(bool uiEnabled) {
        if (m_playerInput == null || m_playerInput.actions == null) {
            return;
        }

        if (uiEnabled) {
            // Passing false makes FindActionMap return null instead of throwing when a map is
            // missing.
            m_playerInput.actions.FindActionMap("Player", false).Disable();
            m_playerInput.actions.FindActionMap("UI", false).Enable();
        } else {
            m_playerInput.actions.FindActionMap("Player", false).Enable();
            m_playerInput.actions.FindActionMap("UI", false).Disable();
        }
    }

    public PlayerInput GetInput()
    {
        return m_playerInput;
    }
}
