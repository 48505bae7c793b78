/*
 * Exposes an audio volume slider as a navigable setting by forwarding every IButton and ISetting
 * member to a SliderSetting. Initialize connects that slider to the AudioSlider's VolumeControl
 * getter and setter, so Initialize must run before the slider is used.
 */
using System;
using MibeNo;
using MibeNo.Audio;
using UnityEngine;

namespace SettingsScreenSystem
{
    /// <summary>
    /// Unlike <seealso cref="AudioSlider"/> this adds navigation highlight and control functionality.
    /// </summary>
    public class VolumeSetting : MonoBehaviour, IButton, ISetting
    {
        [SerializeField]
        private SliderSetting sliderSetting;
        [SerializeField]
        private AudioSlider audioSlider;

        private VolumeControl VolumeControl => audioSlider.VolumeControl;

        public PointerEvents PointerEvents => sliderSetting.PointerEvents;

        public bool Interactable => sliderSetting.Interactable;

        /// <summary>
        /// Subscriptions go straight onto the SliderSetting's event, so handlers are stored on that
        /// component and not on this one.
        /// </summary>
        public event Action OnChanged
        {
            add => sliderSetting.OnChanged += value;
            remove => sliderSetting.OnChanged -= value;
        }

        public void DisplayCurrentData()
        {
            sliderSetting.DisplayCurrentData();
        }

        public void Init(SettingsContext settingsContext)
        {
            sliderSetting.Init(settingsContext);
        }

        /// <summary>
        /// Default value i is redundant, but a visual indicator is kept for convenience.
        /// </summary>
        public void Initialize(float defaultValue)
        {
            // Volume runs from 0 to 1. VolumeControl is read from the AudioSlider at this call,
            // and its GetVolume and SetVolume become the slider's accessors. defaultValue is
            // passed on as the final argument.
            sliderSetting.Initialize(0f, 1f, 1f, nValueFormat: "n0", nValueScaledFormat: "n2", 0.1f, VolumeControl.GetVolume, VolumeControl.SetVolume, defaultValue);
        }

        public void NotifyClicked()
        {
            sliderSetting.NotifyClicked();
        }

        public void ShowState(IButton.State state)
        {
            sliderSetting.ShowState(state);
        }

        public void RestoreDefault()
        {
            sliderSetting.RestoreDefault();
        }
    }
}
