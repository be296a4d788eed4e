// Stand-in for Unity's Input System package: gamepads and their controls, actions with binding
// paths and started/performed/canceled events, action maps and assets built in code, PlayerInput
// with its paired devices, the package's PlayerInputManager and the UI input module. The host and
// tests act on devices through InputSystem.Press, Release and Set, which are not package API.
// It is not the package's code.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Users;

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        public string name { get; internal set; }
        public InputDevice device { get; internal set; }
        internal Vector2 m_value;
        internal virtual bool IsButton => false;
        /// <summary>
        /// Gives "/device/control" here, while the package's ToString puts the layout name first,
        /// as in "Button:/Gamepad/buttonSouth".
        /// </summary>
        public override string ToString() => "/" + device.name + "/" + name;
    }

    public class InputDevice
    {
        public int deviceId { get; internal set; }
        public string name { get; internal set; }
        internal readonly List<InputControl> m_controls = new List<InputControl>();

        protected T Control<T>(string controlName) where T : InputControl, new()
        {
            var control = new T { name = controlName, device = this };
            m_controls.Add(control);
            return control;
        }
    }

    public class Gamepad : InputDevice
    {
        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonEast { get; }
        public ButtonControl buttonWest { get; }
        public ButtonControl startButton { get; }
        public StickControl leftStick { get; }

        /// <summary>
        /// Only these five controls exist here; the package's Gamepad also has a d-pad, a right
        /// stick, shoulder buttons, triggers and more.
        /// </summary>
        public Gamepad()
        {
            buttonSouth = Control<ButtonControl>("buttonSouth");
            buttonEast = Control<ButtonControl>("buttonEast");
            buttonWest = Control<ButtonControl>("buttonWest");
            startButton = Control<ButtonControl>("start");
            leftStick = Control<StickControl>("leftStick");
        }
    }

    public static class InputSystem
    {
        private static readonly List<InputDevice> s_devices = new List<InputDevice>();
        internal static readonly List<InputAction> s_enabled = new List<InputAction>();
        private static int s_nextDeviceId = 1;

        public static IReadOnlyList<InputDevice> devices => s_devices;

        public static T AddDevice<T>() where T : InputDevice, new()
        {
            var device = new T { deviceId = s_nextDeviceId++ };
            device.name = typeof(T).Name + (s_devices.Count(d => d is T) is int n && n > 0 ? n.ToString() : "");
            s_devices.Add(device);
            return device;
        }

        /// <summary>Not package API: the host's and tests' hand on a device.</summary>
        public static void Press(InputControl button) => Change(button, new Vector2(1, 0));
        public static void Release(InputControl button) => Change(button, Vector2.zero);
        public static void Set(InputControl stick, Vector2 value) => Change(stick, value);

        /// <summary>Only actions enabled when the event arrives hear it.</summary>
        private static void Change(InputControl control, Vector2 value)
        {
            var before = control.m_value;
            control.m_value = value;
            foreach (var action in s_enabled.ToArray())
            {
                // Callbacks run at once, inside Press, Release or Set, while the package queues
                // input events and runs callbacks only when it processes them in its update.
                if (action.enabled && action.Hears(control)) { action.Changed(control, before, value); }
            }
        }

        internal static void ResetState()
        {
            s_devices.Clear();
            s_enabled.Clear();
            s_nextDeviceId = 1;
            InputUser.s_nextId = 1;
        }
    }

    public enum InputActionType { Value, Button, PassThrough }

    public class InputAction
    {
        private readonly string m_binding;
        internal InputDevice[] m_devices;

        public string name { get; }
        public InputActionType type { get; }
        public bool enabled { get; private set; }
        public InputControl activeControl { get; private set; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public InputAction(string name = null, InputActionType type = default, string binding = null)
        {
            this.name = name;
            this.type = type;
            m_binding = binding;
        }

        internal InputAction Copy(InputDevice[] devices) => new InputAction(name, type, m_binding) { m_devices = devices };

        public void Enable()
        {
            if (enabled) { return; }
            enabled = true;
            InputSystem.s_enabled.Add(this);
        }

        public void Disable()
        {
            if (!enabled) { return; }
            enabled = false;
            activeControl = null;
            InputSystem.s_enabled.Remove(this);
        }

        /// <summary>Paths: "&lt;Layout&gt;/control", with "*" for any device and "&lt;button&gt;" for any button.</summary>
        internal bool Hears(InputControl control)
        {
            if (m_binding == null || (m_devices != null && !m_devices.Contains(control.device))) { return false; }
            var parts = m_binding.TrimStart('/').Split('/');
            var deviceSpec = parts[0];
            bool deviceMatches = deviceSpec == "*" || deviceSpec.Trim('<', '>') == control.device.GetType().Name;
            bool controlMatches = parts[1] == "<button>" ? control.IsButton : parts[1] == control.name;
            return deviceMatches && controlMatches;
        }

        internal void Changed(InputControl control, Vector2 before, Vector2 now)
        {
            // type is never consulted, so every action acts as a Value action: started when
            // leaving zero, performed on each non-zero change and canceled on return to zero. The
            // package raises performed once per press for Button actions and neither started nor
            // canceled for PassThrough ones.
            bool was = before != Vector2.zero, isActuated = now != Vector2.zero;
            activeControl = control;
            var context = new CallbackContext(this, control);
            if (!was && isActuated) { Raise(started, context); }
            if (isActuated) { Raise(performed, context); }
            else if (was) { Raise(canceled, context); }
        }

        private static void Raise(Action<CallbackContext> handlers, CallbackContext context)
        {
            try { handlers?.Invoke(context); }
            catch (Exception e) { EngineLoop.LogException(e); }
        }

        private IEnumerable<InputControl> Bound() =>
            (m_devices ?? InputSystem.devices.ToArray()).SelectMany(d => d.m_controls).Where(Hears);

        /// <summary>The current value of the most actuated bound control; default while disabled.</summary>
        public T ReadValue<T>() where T : struct
        {
            var value = enabled ? Bound().Select(c => c.m_value).OrderByDescending(v => v.magnitude).FirstOrDefault() : Vector2.zero;
            // A float is read here as the vector's length, while the package throws when asked for
            // a float from Vector2 controls.
            if (typeof(T) == typeof(float)) { return (T)(object)value.magnitude; }
            return (T)(object)value;
        }

        public bool IsPressed() => enabled && Bound().Any(c => c.m_value.magnitude >= 0.5f);

        public struct CallbackContext
        {
            public InputAction action { get; }
            public InputControl control { get; }
            internal CallbackContext(InputAction action, InputControl control) { this.action = action; this.control = control; }
        }
    }

    public class InputActionMap
    {
        private readonly List<InputAction> m_actions = new List<InputAction>();

        public string name { get; }
        public InputActionMap(string name) { this.name = name; }

        public InputAction AddAction(string name, InputActionType type = default, string binding = null)
        {
            var action = new InputAction(name, type, binding);
            m_actions.Add(action);
            return action;
        }

        internal InputActionMap Copy(InputDevice[] devices)
        {
            var copy = new InputActionMap(name);
            copy.m_actions.AddRange(m_actions.Select(a => a.Copy(devices)));
            return copy;
        }

        public InputAction FindAction(string actionName) =>
            m_actions.FirstOrDefault(a => string.Equals(a.name, actionName, StringComparison.OrdinalIgnoreCase));

        public void Enable() { foreach (var a in m_actions) { a.Enable(); } }
        public void Disable() { foreach (var a in m_actions) { a.Disable(); } }
    }

    public class InputActionAsset : ScriptableObject
    {
        private readonly List<InputActionMap> m_maps = new List<InputActionMap>();

        public InputActionMap AddActionMap(string mapName)
        {
            var map = new InputActionMap(mapName);
            m_maps.Add(map);
            return map;
        }

        /// <summary>Finds the action in any map; throws when there is none of that name.</summary>
        public InputAction this[string actionName] =>
            m_maps.Select(m => m.FindAction(actionName)).FirstOrDefault(a => a != null)
            ?? throw new KeyNotFoundException("Cannot find action '" + actionName + "' in '" + name + "'");

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            var map = m_maps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (map == null && throwIfNotFound) { throw new ArgumentException("Cannot find action map '" + nameOrId + "'"); }
            return map;
        }

        /// <summary>A copy whose actions hear only the given devices.</summary>
        internal InputActionAsset Copy(InputDevice[] devices)
        {
            var copy = CreateInstance<InputActionAsset>();
            copy.name = name;
            copy.m_maps.AddRange(m_maps.Select(m => m.Copy(devices)));
            return copy;
        }
    }

    public class PlayerInput : MonoBehaviour
    {
        internal static InputDevice s_joiningDevice;

        public InputActionAsset actions;
        [NonSerialized] private InputUser m_user;
        [NonSerialized] private InputDevice[] m_devices = new InputDevice[0];

        public InputUser user => m_user;
        public InputDevice[] devices => m_devices;

        /// <summary>Pairs the joining device and takes the player's own copy of the actions.</summary>
        private void Awake()
        {
            if (s_joiningDevice != null)
            {
                m_devices = new[] { s_joiningDevice };
                m_user = InputUser.Create();
            }
            if (actions != null) { actions = actions.Copy(m_devices); }
        }
    }

    public class PlayerInputManager : MonoBehaviour
    {
        public GameObject playerPrefab;

        /// <summary>Instantiates the player prefab with the pressed control's device paired.</summary>
        public PlayerInput JoinPlayerFromAction(InputAction.CallbackContext context)
        {
            PlayerInput.s_joiningDevice = context.control.device;
            try
            {
                var player = Instantiate(playerPrefab, Vector3.zero, Quaternion.identity);
                return player.GetComponent<PlayerInput>();
            }
            finally
            {
                PlayerInput.s_joiningDevice = null;
            }
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        internal override bool IsButton => true;
    }

    public class StickControl : InputControl { }
}

namespace UnityEngine.InputSystem.Users
{
    public struct InputUser
    {
        internal static uint s_nextId = 1;
        public uint id { get; private set; }
        internal static InputUser Create() => new InputUser { id = s_nextId++ };
    }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : Behaviour
    {
        /// <summary>
        /// Holds the asset only: nothing here reads these actions or moves selection or clicks in
        /// the UI, as the package's module does.
        /// </summary>
        public InputActionAsset actionsAsset;
    }
}
