// Stand-in for UnityEngine.InputSystem.Users.InputUser (Input System package): a player and the
// devices paired to it (a PlayerInput has one). While listenForUnpairedDeviceActivity is above zero,
// input fed to a device no user has paired is reported: the prefilter handlers may veto it, else
// onUnpairedDeviceUsed gets the actuated control. Devices are never removed here, so none is lost.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem.Users
{
    public class InputUser
    {
        private static readonly List<InputUser> activeUsers = new List<InputUser>();

        private readonly List<InputDevice> paired = new List<InputDevice>();

        internal InputUser()
        {
        }

        public static event Action<InputControl, InputEventPtr> onUnpairedDeviceUsed;

        public static event Func<InputDevice, InputEventPtr, bool> onPrefilterUnpairedDeviceActivity;

        public static int listenForUnpairedDeviceActivity { get; set; }

        public ReadOnlyArray<InputDevice> lostDevices => new ReadOnlyArray<InputDevice>(Array.Empty<InputDevice>());

        internal ReadOnlyArray<InputDevice> pairedDevices => new ReadOnlyArray<InputDevice>(paired.ToArray());

        internal void PairOnly(IEnumerable<InputDevice> devices)
        {
            paired.Clear();
            paired.AddRange(devices.Distinct());
        }

        internal void Activate()
        {
            if (!activeUsers.Contains(this))
            {
                activeUsers.Add(this);
            }
        }

        internal void Deactivate()
        {
            activeUsers.Remove(this);
        }

        internal static void OnDeviceActivity(InputControl control)
        {
            if (listenForUnpairedDeviceActivity <= 0 || control.magnitude <= 0f)
            {
                return;
            }
            var device = control.device;
            if (activeUsers.Any(u => u.paired.Contains(device)))
            {
                return;
            }
            try
            {
                var prefilters = onPrefilterUnpairedDeviceActivity;
                if (prefilters != null)
                {
                    foreach (Func<InputDevice, InputEventPtr, bool> prefilter in prefilters.GetInvocationList())
                    {
                        if (!prefilter(device, default))
                        {
                            return;
                        }
                    }
                }
                onUnpairedDeviceUsed?.Invoke(control, default);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
