/*
 * Runs the song configuration panel, where the user sets BPM and a normalized beat offset for a
 * custom song. SetSong loads the song into the waveform close-up, the sliders and the text fields.
 * After that, sliders, typed input and drag gestures all write into the bpm and
 * normalizedBeatOffset fields and push them to the close-up, and BPM changes are raised through
 * OnBpmChanged. UpdateWithNewTime and SetProgress move the close-up window along the song and read
 * the song's clip length, so SetSong must run first.
 */
using DG.Tweening;
using ValvaZa.CustomSongs;
using System;
using TMPro;
using SettingsScreenSystem;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace SongConfigurationUIElements
{
    public class ConfigurationSection : MonoBehaviour
    {
        [SerializeField]
        private WaveformCloseup waveformCloseup;

        [SerializeField]
        private SliderSetting bpmSliderSetting;
        [SerializeField]
        private SliderSetting beatOffsetSliderSetting;
        [SerializeField]
        private TextMeshProUGUI detectedBpmValueTextField;
        [SerializeField]
        private TextMeshProUGUI detectedBeatOffsetValueTextField;
        [SerializeField]
        private TMP_InputField bpmInputField;
        [SerializeField]
        private TMP_InputField beatOffsetInputField;
        [SerializeField]
        private FloatingButton autoDetectBtn;
        [SerializeField]
        private GameObject detectBtnAccent;

        /// <summary>
        /// Bounds for both the typed BPM and the BPM slider range.
        /// </summary>
        private const float MinUserAllowedBpm = 60;
        private const float MaxUserAllowedBpm = 200;

        public RectTransform CloseupRect => (RectTransform)waveformCloseup.transform;
        public WaveformCloseup WaveformCloseup => waveformCloseup; // for other ui elements

        /// <summary>
        /// Relayed from the close-up's own mouse event in Awake.
        /// </summary>
        public event Action<PlaybackArea.ProgressChange> OnChangedWithMouse; // from track's waveform
        public event Action OnDetectPressed;
        public event Action<float> OnBpmChanged;

        /// <summary>
        /// Length in seconds of the close-up window, and also how far the window steps forward when
        /// playback passes its end.
        /// </summary>
        [SerializeField]
        private float closeUpSeconds = 4f;

        private CustomSongData song;
        public float Bpm => bpm;
        private float bpm;
        public float NormalizedBeatOffset => normalizedBeatOffset;
        private float normalizedBeatOffset;

        /// <summary>
        /// Taken from the prefab's text colors in Awake. ShowValuesChanged tweens back to the
        /// configured color, and SetDetectedValues restores the detected color after the "unknown"
        /// tint.
        /// </summary>
        private Color configuredValuesColor;
        private Color detectedValuesColor;

        /// <summary>
        /// Trim range. trimStart is where the close-up window restarts after playback loops.
        /// </summary>
        private float trimStart;
        private float trimEnd;

        private InputsDispatcher inputsDispatcher;
        private object inputsContextOwner;

        private void Awake()
        {
            waveformCloseup.OnChangedWithMouse += progressChange => { OnChangedWithMouse?.Invoke(progressChange); }; // for other ui elements

            // Read before any code recolors these texts, so the captured values are the
            // design-time colors.
            configuredValuesColor = bpmInputField.textComponent.color;
            detectedValuesColor = detectedBpmValueTextField.color;

            SetupSliders();

            bpmInputField.onEndEdit.AddListener(input =>
            {
                // Text that does not parse leaves every value untouched. Parsed text is clamped
                // and rewritten, so typing 250 yields 200 and the field shows "200.00".
                var parsed = float.TryParse(input, out var result);
                if (parsed)
                {
                    float newVal = Mathf.Clamp(result, MinUserAllowedBpm, MaxUserAllowedBpm);
                    bpmInputField.text = newVal.ToString("F2");
                    bpm = newVal;
                    bpmSliderSetting.SetAndApply(bpm);
                    waveformCloseup.SetBpm(bpm);
                    OnBpmChanged?.Invoke(bpm);
                }
            });

            beatOffsetInputField.onEndEdit.AddListener(input =>
            {
                var parsed = float.TryParse(input, out var result);
                if (parsed)
                {
                    // Offset is clamped to 0..1, so 1.5 becomes 1.00. Unlike BPM, no event is
                    // raised for an offset change.
                    float newVal = Mathf.Clamp01(result);
                    beatOffsetInputField.text = newVal.ToString("F2");
                    normalizedBeatOffset = newVal;
                    beatOffsetSliderSetting.SetAndApply(normalizedBeatOffset);
                    waveformCloseup.SetNormalizedBeatOffset(normalizedBeatOffset);
                }
            });

            autoDetectBtn.OnClicked += () =>
            {
                OnDetectPressed?.Invoke();
            };
        }

        public void SetInputsDispatcher(InputsDispatcher inputsDispatcher, object inputsContextOwner)
        {
            bpmSliderSetting.SetInputsDispatcher(inputsDispatcher, inputsContextOwner);
            beatOffsetSliderSetting.SetInputsDispatcher(inputsDispatcher, inputsContextOwner);
        }

        /// <summary>
        /// Sets song and updates whole ui to display state of that song.
        /// </summary>
        public void SetSong(CustomSongData song, WaveformDataManager waveformDataManager = null)
        {
            // These locals shadow the bpm field. The fields themselves are assigned only in the
            // input-field handlers and the slider setters from SetupSliders.
            this.song = song;
            var bpm = song.BPM;
            var beatOffset = song.NormalizedBeatOffset;

            // Always start at the beginning, though that might be subject to change. I.e. songs would keep track of the last position of the preview window.
            trimStart = 0f;
            // The trim range is reset to the whole clip for each newly set song.
            trimEnd = song.GeneratedAudioClip.length;

            // The close-up starts at time 0 and spans closeUpSeconds.
            waveformCloseup.SetClip(song.GeneratedAudioClip, song.GetClipData(), bpm, beatOffset, 0f, closeUpSeconds, waveformDataManager);
            waveformCloseup.SetTrimRange(trimStart, trimEnd);

            bpmSliderSetting.SetAndApply(song.BPM, true);
            beatOffsetSliderSetting.SetAndApply(song.NormalizedBeatOffset, true);

            // Text uses two decimals, the same format the edit handlers write back.
            beatOffsetInputField.text = song.NormalizedBeatOffset.ToString("F2");
            bpmInputField.text = song.BPM.ToString("F2");

            SetDetectedValues(song.DetectedBpm, song.DetectedNormalizedOffset);
        }

        public void Clear()
        {
            waveformCloseup.Clear();
        }

        /// <summary>
        /// Displays newly detected bpm and beat offset values on ui.
        /// </summary>
        public void SetDetectedValues(float detectedBpm, float detectedNormalizedOffset)
        {
            detectedBpmValueTextField.text = $"{detectedBpm:0.00}";
            detectedBeatOffsetValueTextField.text = $"{detectedNormalizedOffset:0.00}";
            detectedBpmValueTextField.color = detectedValuesColor;
            detectedBeatOffsetValueTextField.color = detectedValuesColor;
            // detectBtnAccent is visible only while the detected values are unknown.
            detectBtnAccent.gameObject.SetActive(false);
        }

        public void SetDetectedValuesUnknown()
        {
            detectedBpmValueTextField.text = "?";
            detectedBeatOffsetValueTextField.text = "?";
            // A color 40% of the way from yellow toward red marks the unknown values.
            Color col = Color.Lerp(Color.yellow, Color.red, 0.4f);
            detectedBpmValueTextField.color = col;
            detectedBeatOffsetValueTextField.color = col;
            detectBtnAccent.gameObject.SetActive(true);
        }

        public void SetTrimRange(float trimStart, float trimEnd)
        {
            this.trimStart = trimStart;
            this.trimEnd = trimEnd;

            waveformCloseup.SetTrimRange(trimStart, trimEnd);
        }

        /// <summary>
        /// Only the sliders are set here. Fields, close-up and text follow through whatever the
        /// sliders do with the setters given in SetupSliders.
        /// </summary>
        public void SetBpmAndOffset(float bpm, float normalizedBeatOffset)
        {
            bpmSliderSetting.SetAndApply(bpm, true);
            beatOffsetSliderSetting.SetAndApply(normalizedBeatOffset, true);
        }

        public void UpdateWithNewTime(float songProgress, bool loopedOver)
        {
            waveformCloseup.SetSongProgress(songProgress);

            // First case: the close-up is not being dragged and the playhead lies before the
            // window, so the window jumps to start at the playhead. For a 120 s clip and progress
            // 0.1, that is 12 s, giving a 12–16 s window.
            if (!waveformCloseup.CurrentlyControlled && ((waveformCloseup.GetProgress() < 0 || songProgress < waveformCloseup.SegmentStartSongTime / song.GeneratedAudioClip.length)))
            {
                var timeInSecs = songProgress * song.GeneratedAudioClip.length;
                waveformCloseup.SetViewRange(timeInSecs, timeInSecs + closeUpSeconds);
            }
            else if (!waveformCloseup.CurrentlyControlled && (waveformCloseup.GetProgress() >= 1 || loopedOver))
            {
                float newViewSegmentDuration = waveformCloseup.SegmentEndSongTime - waveformCloseup.SegmentStartSongTime;
                // After a loop the window restarts at trimStart. Otherwise it steps forward by
                // closeUpSeconds, wrapping at the clip length: with a 120 s clip, a window
                // starting at 118 s with a 4 s step moves to (122 % 120) = 2 s, giving 2–6 s.
                float newSongViewStart = loopedOver ? trimStart : (waveformCloseup.SegmentStartSongTime + closeUpSeconds) % song.GeneratedAudioClip.length;
                var newSongViewEnd = newSongViewStart + newViewSegmentDuration;
                waveformCloseup.SetViewRange(newSongViewStart, newSongViewEnd);
            }
        }

        public void SetProgress(float newProgress)
        {
            // The window starts at the new position. Progress 0.5 on a 60 s clip gives a 30–34 s
            // view, and the view is set before the playhead so the playhead lands inside it.
            var timeInSecs = newProgress * song.GeneratedAudioClip.length;
            var viewRangeEnd = newProgress * song.GeneratedAudioClip.length + closeUpSeconds;
            waveformCloseup.SetViewRange(timeInSecs, viewRangeEnd);

            waveformCloseup.SetSongProgress(newProgress);
        }

        public void ShowValuesChanged()
        {
            // Each field flashes green at 1.2× scale and eases back to the configured color and
            // normal size over one second.
            bpmInputField.textComponent.DOColor(configuredValuesColor, 1f).From(Color.green).SetEase(Ease.OutSine);
            bpmInputField.textComponent.transform.DOScale(1f, 1f).From(1.2f).SetEase(Ease.OutSine);

            beatOffsetInputField.textComponent.DOColor(configuredValuesColor, 1f).From(Color.green).SetEase(Ease.OutSine);
            beatOffsetInputField.textComponent.transform.DOScale(1f, 1f).From(1.2f).SetEase(Ease.OutSine);
        }

        private void SetupSliders()
        {
            // The getter reads the field. The setter updates the field and the close-up, then
            // raises OnBpmChanged. SetTextWithoutNotify keeps onEndEdit from firing, so the
            // typed-input handler is not re-entered.
            bpmSliderSetting.Initialize(MinUserAllowedBpm, MaxUserAllowedBpm, 1f, nValueFormat: "n0", nValueScaledFormat: "n2", 10f, () => bpm, newVal =>
            {
                bpm = newVal;
                waveformCloseup.SetBpm(bpm);
                bpmInputField.SetTextWithoutNotify(bpm.ToString("F2"));
                OnBpmChanged?.Invoke(bpm);
            }, null);
            bpmSliderSetting.ClickToAnalogSpeedPerSecondScale = 5;
            // Each slider change is applied at once, so the setter above runs while the user moves
            // the slider.
            bpmSliderSetting.OnChanged += () =>
            {
                bpmSliderSetting.Apply();
            };

            // Drag snapping - since it does not trigger value changed event
            bool dragInProgress = false;
            bool detailedDragInProgress = false;
            float dragStartvalue = 0;
            Vector2 detailedDragStartMousePos = Vector2.zero;
            bpmSliderSetting.OnDragged += () =>
            {
                // The first drag frame with Shift held anchors fine adjustment at the rounded
                // current BPM and the current mouse position.
                if (!detailedDragInProgress && Keyboard.current != null && Keyboard.current.shiftKey.isPressed)
                {
                    dragStartvalue = Mathf.Round(bpmSliderSetting.GetUnscaledSliderValue());
                    detailedDragInProgress = true;
                    detailedDragStartMousePos = Mouse.current.position.value;
                }

                // Releasing Shift ends fine mode, so the next Shift press re-anchors from the
                // value reached by then.
                if (Keyboard.current != null && !Keyboard.current.shiftKey.isPressed)
                {
                    detailedDragInProgress = false;
                }

                if (Keyboard.current != null && Keyboard.current.shiftKey.isPressed)
                {
                    var deltaMousePos = Mouse.current.position.value - detailedDragStartMousePos;

                    // In fine mode, 400 pixels of horizontal mouse travel equal 1 BPM. Starting at
                    // 120 and moving 200 px right gives 120.5.
                    bpmSliderSetting.SetAndApply(dragStartvalue + deltaMousePos.x / 400f, true);
                    return;
                }

                // A normal drag snaps to whole BPM, so 127.6 becomes 128.
                var newValue = Mathf.Round(bpmSliderSetting.GetUnscaledSliderValue());
                bpmSliderSetting.SetAndApply(newValue, true);
            };

            bpmSliderSetting.OnPointerDownEvent += () =>
            {
                // A press also snaps. If Shift is already held, fine mode starts here from the
                // snapped value, and the drag handler will not re-anchor it.
                var newValue = Mathf.Round(bpmSliderSetting.GetUnscaledSliderValue());
                bpmSliderSetting.SetAndApply(newValue, true);
                dragInProgress = true;
                dragStartvalue = newValue;

                // Start detailed drag
                if (!detailedDragInProgress && Keyboard.current != null && Keyboard.current.shiftKey.isPressed)
                {
                    detailedDragInProgress = true;
                    detailedDragStartMousePos = Mouse.current.position.value;
                }
            };
            bpmSliderSetting.OnPointerUpEvent += () =>
            {
                // Release always ends fine mode, so the next drag starts snapped.
                dragInProgress = false;
                detailedDragInProgress = false;
            };

            // Offset slider over 0..1. Its setter updates the field, the close-up and the text
            // without raising any event.
            beatOffsetSliderSetting.Initialize(0, 1, 1f, nValueFormat: "n0", nValueScaledFormat: "n2", 0.1f, () => normalizedBeatOffset, newVal =>
            {
                normalizedBeatOffset = newVal;
                waveformCloseup.SetNormalizedBeatOffset(normalizedBeatOffset);
                beatOffsetInputField.SetTextWithoutNotify(normalizedBeatOffset.ToString("F2"));
            }, null);
            beatOffsetSliderSetting.ClickToAnalogSpeedPerSecondScale = 10f;
            beatOffsetSliderSetting.OnChanged += () =>
            {
                beatOffsetSliderSetting.Apply();
            };
        }
    }
}
