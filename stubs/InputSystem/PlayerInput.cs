// Stand-in for UnityEngine.InputSystem.PlayerInput (Input System package): a player's component with
// its actions asset, its user and the control scheme in use. Switching the scheme pairs the given
// devices to the user and masks the asset's bindings to the scheme's group (the scheme's name). No
// scheme is switched automatically, and no device is ever lost here, so onDeviceLost never comes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Users;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        private static readonly List<PlayerInput> enabledPlayers = new List<PlayerInput>();

        [SerializeField] private InputActionAsset m_Actions;
        [SerializeField] private bool m_NeverAutoSwitchControlSchemes;

        private InputUser inputUser;

        // The enabled PlayerInput components.
        public static ReadOnlyArray<PlayerInput> all => new ReadOnlyArray<PlayerInput>(enabledPlayers.ToArray());

        public InputActionAsset actions
        {
            get => m_Actions;
            set => m_Actions = value;
        }

        public bool neverAutoSwitchControlSchemes
        {
            get => m_NeverAutoSwitchControlSchemes;
            set => m_NeverAutoSwitchControlSchemes = value;
        }

        public string currentControlScheme { get; private set; }

        public InputUser user => inputUser ??= new InputUser();

        // The devices paired to the user.
        public ReadOnlyArray<InputDevice> devices => user.pairedDevices;

        public event Action<PlayerInput> onDeviceLost
        {
            add { }
            remove { }
        }

        public bool SwitchCurrentControlScheme(string controlScheme, params InputDevice[] devices)
        {
            user.PairOnly((devices ?? Array.Empty<InputDevice>()).Where(d => d != null));
            currentControlScheme = controlScheme;
            if (actions != null)
            {
                actions.bindingMask = InputBinding.MaskByGroup(controlScheme);
            }
            return true;
        }

        private void OnEnable()
        {
            enabledPlayers.Add(this);
            user.Activate();
        }

        private void OnDisable()
        {
            enabledPlayers.Remove(this);
            user.Deactivate();
        }
    }
}
