/*
 * Runs a popup where the user tunes a custom song's BPM and normalized beat offset while the song
 * plays in a visualizer and a metronome tick is scheduled on the DSP clock at each beat. Open
 * copies the song's values into the bpm and normalizedBeatOffset fields. The two sliders read and
 * write these fields through their getter and setter delegates, and the setters also drive the
 * visualizer. Closing hides the popup, saves game data and passes a Result with the current values
 * to the callback given to Open. Open may run before Start, so each checks what the other has
 * already done.
 */
using SettingsScreenSystem;
using System;
using MibeNo.Audio;
using MibeNo.UI.Animations;
using TMPro;
using UnityEngine;
using Utility;

namespace ValvaZa.CustomSongs
{
    public class SongConfigurationPopup : MonoBehaviour
    {
        [SerializeField] private EntryAnimation entryAnimation;
        [Space]
        [SerializeField] private FloatingButton confirmBtn;
        [SerializeField] private FloatingButton backBtn;
        [Space]
        [SerializeField] private SongVisualizer songVisualizer;
        [Space]
        [SerializeField] private SliderSetting bpmSliderSetting;
        [SerializeField] private SliderSetting beatOffsetSliderSetting;
        [Space]
        [SerializeField] private TextMeshProUGUI detectedBpmValue;
        [SerializeField] private TextMeshProUGUI songName;
        [Space]
        [SerializeField] private UniversalButtonsNavigation buttonsNavigation;
        [SerializeField] private HintsPanelController hintsPanelController;
        [SerializeField] private UnityEngine.Localization.LocalizedString increaseHintLString;
        [SerializeField] private UnityEngine.Localization.LocalizedString decreaseHintLString;
        [SerializeField] private UnityEngine.Localization.LocalizedString controlSlidersLString;
        [SerializeField] private UnityEngine.Localization.LocalizedString controlPlaybackLString;
        [Space]
        [SerializeField] private SoundEffect metronomeTickSound;
        [SerializeField] private UnityEngine.Audio.AudioMixerGroup metronomeMixerGroup;

        /// <summary>
        /// Three states: null until Start or Open first runs, then true while open and false while
        /// closed. Start hides the popup instantly only if the value is still null, so an Open that
        /// ran first is not undone.
        /// </summary>
        private bool? shown = null;
        private bool started;
        private float bpm;
        private float normalizedBeatOffset;

        private Action<Result> onClose;

        public bool Shown => shown is true;

        private InputsDispatcher inputsDispatcher;
        private InputHint controlPlaybackHint;
        private InputHint controlSlidersHint;

        private int scheduledTickBeat;
        private SoundEffect.PlayData metronomeTickPlayData;
        private double metronomTickDspScheduledTime;

        private InputHint[] AllInputHints => new[]
        {
            controlSlidersHint,
            controlPlaybackHint
        };

        private void Start()
        {
            // The getter and setter bind the slider to the bpm field, and every set also pushes
            // the new tempo to the visualizer.
            bpmSliderSetting.Initialize(
                    60f,
                    200f,
                    1f,
                    "n2",
                    "n2",
                    10,
                    () => bpm,
                    (newVal) => { bpm = newVal; songVisualizer.SetBpm(bpm); });
            bpmSliderSetting.ClickToAnalogSpeedPerSecondScale = 5f;
            bpmSliderSetting.OnChanged += () =>
            {
                bpmSliderSetting.Apply();
            };

            bool dragInProgress = false;
            bool detailedDragInProgress = false;
            float dragStartvalue = 0;
            Vector2 detailedDragStartMousePos = Vector2.zero;
            // Holding Shift while dragging switches to fine control. The value is the rounded
            // start value plus horizontal mouse travel divided by 400, so 200 px to the right from
            // 120 gives 120.5. Without Shift the slider value is rounded to a whole BPM.
            bpmSliderSetting.OnDragged += () =>
            {
                if (!detailedDragInProgress)
                {
                    if (UnityEngine.InputSystem.Keyboard.current != null && UnityEngine.InputSystem.Keyboard.current.shiftKey.isPressed)
                    {
                        // When Shift is pressed mid-drag, the fine drag starts from the rounded
                        // current value and the mouse position at that moment.
                        dragStartvalue = Mathf.Round(bpmSliderSetting.GetUnscaledSliderValue());
                        detailedDragInProgress = true;
                        detailedDragStartMousePos = UnityEngine.InputSystem.Mouse.current.position.value;
                    }
                }
                else
                {
                    if (UnityEngine.InputSystem.Keyboard.current != null && !UnityEngine.InputSystem.Keyboard.current.shiftKey.isPressed)
                    {
                        detailedDragInProgress = false;
                    }
                }
                if (UnityEngine.InputSystem.Keyboard.current != null && UnityEngine.InputSystem.Keyboard.current.shiftKey.isPressed)
                {
                    bpmSliderSetting.SetAndApply(dragStartvalue + (UnityEngine.InputSystem.Mouse.current.position.value - detailedDragStartMousePos).x / 400f);
                }
                else
                {
                    var roundVal = Mathf.Round(bpmSliderSetting.GetUnscaledSliderValue());
                    bpmSliderSetting.SetAndApply(roundVal);
                }
            };
            // Pressing the slider snaps it to a whole BPM and records that as the fine-drag base,
            // starting a fine drag at once if Shift is already held.
            bpmSliderSetting.OnPointerDownEvent += () =>
            {
                var roundVal = Mathf.Round(bpmSliderSetting.GetUnscaledSliderValue());
                bpmSliderSetting.SetAndApply(roundVal);
                dragInProgress = true;
                dragStartvalue = roundVal;
                if (!detailedDragInProgress && UnityEngine.InputSystem.Keyboard.current != null && UnityEngine.InputSystem.Keyboard.current.shiftKey.isPressed)
                {
                    detailedDragInProgress = true;
                    detailedDragStartMousePos = UnityEngine.InputSystem.Mouse.current.position.value;
                }
            };
            // Releasing ends any fine drag, so the next press rounds again.
            bpmSliderSetting.OnPointerUpEvent += () =>
            {
                dragInProgress = false;
                detailedDragInProgress = false;
            };


            // Same binding pattern for the offset, kept within 0 to 1 and forwarded to the
            // visualizer.
            beatOffsetSliderSetting.Initialize(
                    0f,
                    1f,
                    1f,
                    "n2",
                    "n2",
                    0.1f,
                    () => normalizedBeatOffset,
                    (newVal) => { normalizedBeatOffset = newVal; songVisualizer.SetNormalizedBeatOffset(normalizedBeatOffset); });
            beatOffsetSliderSetting.ClickToAnalogSpeedPerSecondScale = 10f;
            beatOffsetSliderSetting.OnChanged += () =>
            {
                beatOffsetSliderSetting.Apply();
            };

            if (shown == null)
            {
                shown = false;
                entryAnimation.HideInstant();
            }

            backBtn.SetInputIcon(InputManager.Instance.ActionsHandler.UI_Back);
            confirmBtn.SetInputIcon(InputManager.Instance.ActionsHandler.UI_Select);

            backBtn.OnClicked += () =>
            {
                Close(false);
            };
            confirmBtn.OnClicked += () =>
            {
                Close(true);
            };

            controlSlidersHint = hintsPanelController.CreateHint(InputManager.Instance.ActionsHandler.UI_Direction, controlSlidersLString);
            controlPlaybackHint = hintsPanelController.CreateHint(InputManager.Instance.ActionsHandler.UI_SecondaryDirection, controlPlaybackLString);
            // Hints and navigation stay off until Open turns them on, unless Open has already run.
            Array.ForEach(AllInputHints, hint => hint.gameObject.SetActive(shown == true));
            if (shown != true)
                buttonsNavigation.Disable();
            started = true;
        }

        private void LateUpdate()
        {
            // Schedules at most one tick per beat. beatDuration is 60/BPM seconds, and CeilToInt
            // gives the index of the next beat boundary. Example: at 120 BPM a beat is 0.5 s, and
            // 1.2 s into the song gives 2.4, rounded up to 3, so the tick is scheduled at start +
            // 1.5 s + BeatOffset.
            if (shown is true && songVisualizer.SongActive)
            {
                var currentDspTime = SmoothDSP.CalculateCurrentDSPTime();
                float beatDuration = 60f / songVisualizer.BPM;
                int currentBeatIndex = Mathf.CeilToInt((float)((currentDspTime - songVisualizer.SongDspStartTime) / beatDuration));
                // Comparing with scheduledTickBeat keeps the same beat from being scheduled again
                // on later frames.
                if (currentBeatIndex != scheduledTickBeat)
                {
                    double nextBeatStart = (songVisualizer.SongDspStartTime + (currentBeatIndex * beatDuration)) + songVisualizer.BeatOffset;
                    scheduledTickBeat = currentBeatIndex;


                    metronomeTickPlayData = metronomeTickSound.Play(1, 1, 127, metronomeMixerGroup, nextBeatStart);
                    metronomTickDspScheduledTime = nextBeatStart;
                }
            }
            else
            {
                // While the popup is hidden or no song is playing, any tick already scheduled is
                // stopped so it does not sound after closing.
                if (metronomeTickPlayData != null)
                {
                    metronomeTickPlayData.Stop();
                    metronomeTickPlayData = null;
                }
            }
        }

        public void Open(CustomSongData song, InputsDispatcher inputsDispatcher, object inputsContextOwner, Action<Result> onClose)
        {
            if (shown is true)
                return;

            this.shown = true;
            this.inputsDispatcher = inputsDispatcher;

            float btOffset;

            buttonsNavigation.InitInputs(inputsDispatcher, inputsContextOwner);

            {
                btOffset = song.NormalizedBeatOffset;
                bpm = song.BPM;
                normalizedBeatOffset = btOffset;
                // Stored before the clip is loaded, so the failure path below can report to this
                // callback.
                this.onClose = onClose;

                if (song.GeneratedAudioClip == null)
                {
                    // A file that cannot be decoded closes the popup straight away with
                    // FailedToOpenFile set, and Close then also runs its save and callback.
                    if (!song.GenerateAudioClip().Success)
                    {
                        Close(new Result(false, bpm, normalizedBeatOffset, true));
                        return;
                    }
                }

                // A detected BPM of 0 is read as never analyzed, so detection runs once per song
                // and uses the clip just loaded.
                if (song.DetectedBpm == 0)
                {
                    song.DetectBPM();
                }

                songVisualizer.StartSong(song.GeneratedAudioClip, song.BPM, btOffset);
            }

            // Must run after bpm and the offset are copied from the song, otherwise the sliders
            // show the previous song's values. Before Start the sliders are not initialized yet,
            // and Start's Initialize shows these values.
            if (started)
            {
                bpmSliderSetting.DisplayCurrentData();
                beatOffsetSliderSetting.DisplayCurrentData();
            }
            songName.text = song.Name;
            // Shows the detected BPM and the detected normalized offset, both to two decimals.
            detectedBpmValue.text = string.Format("{0:0.00}   >> {1:0.00}", song.DetectedBpm, song.DetectedNormalizedOffset);

            // Null-conditional because the hints are created in Start, which may not have run yet.
            Array.ForEach(AllInputHints, hint => hint?.gameObject.SetActive(true));
            buttonsNavigation.Enable();
            entryAnimation.Show();
        }

        public void Close() => Close(false);
        /// <summary>
        /// Routes through the confirm button rather than calling Close directly.
        /// </summary>
        public void Confirm() => confirmBtn.NotifyClicked();
        private void Close(bool confirmed) => Close(new Result(confirmed, bpm, normalizedBeatOffset, false));
        /// <summary>
        /// Returns early only when already closed. Runs on cancel as well as confirm: it stops
        /// playback, hides the UI, saves game data, and invokes the callback last, after the popup
        /// is hidden.
        /// </summary>
        private void Close(Result result)
        {
            if (shown == false)
                return;

            shown = false;
            songVisualizer.Stop();
            entryAnimation.Hide();
            Array.ForEach(AllInputHints, hint => hint?.gameObject.SetActive(false));
            buttonsNavigation.Disable();

            GameManager.Instance.SaveGameData();

            onClose?.Invoke(result);
        }

        /// <summary>
        /// Always carries the popup's current bpm and offset, edited or not. Confirmed tells the
        /// caller whether to apply them, and FailedToOpenFile marks the early close from Open.
        /// </summary>
        public class Result
        {
            public bool Confirmed { get; }
            public float BPM { get; }
            public float NormalizedBeatOffset { get; }
            public bool FailedToOpenFile { get; }

            public Result(bool confirmed, float bPM, float normalizedBeatOffset, bool failedToOpenFile)
            {
                Confirmed = confirmed;
                BPM = bPM;
                NormalizedBeatOffset = normalizedBeatOffset;
                FailedToOpenFile = failedToOpenFile;
            }
        }
    }
}
