/*
 * Drives the screen where a custom song's tempo, beat offset and trim range are edited while the
 * song plays. Open loads the song, fills the playback and configuration sections, sets the trim
 * range and records the starting values. Close tears all of that down and hands a Result to the
 * callback given to Open. Trim changes go through SetTrimStart and SetTrimEnd, which push the same
 * range to the SongPlayer, the focus overlay and the configuration section. Each LateUpdate reads
 * progress from the player, or from the playback section while paused, updates both sections,
 * applies stick scrubbing and schedules metronome ticks against the DSP clock.
 */
using System.Collections;
using MibeNo.Audio;
using MibeNo.UI.Animations;
using MibeNo.Utility;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Localization;
using ValvaZa.CustomSongs;
using TMPro;

namespace SongConfigurationUIElements
{
    public class SongConfigurationScreen : MonoBehaviour
    {
        [SerializeField] private EntryAnimation entryAnimation;

        [SerializeField] private AudioSource audioSource;

        [SerializeField] private PlaybackSection playbackSection;
        [SerializeField] private ConfigurationSection configurationSection;

        [SerializeField] private TextMeshProUGUI songNameTextField;

        [SerializeField] private FloatingButton applyBtn;
        [SerializeField] private FloatingButton backBtn;
        [SerializeField] private FloatingButton trimBtn;
        [SerializeField] private FloatingButton helpBtn;

        [SerializeField] private SongTrimmingScreen songTrimmingScreen;
        [SerializeField] private DarkRectanglesFocus focus;
        [SerializeField] private HintsPanelController hintsPanelController;
        [SerializeField] private UniversalButtonsController buttonsController;
        [SerializeField] private UniversalButtonsNavigation buttonsNavigation;

        [Space]

        [SerializeField] private LocalizedString analysisPopupDescription;


        [SerializeField] private PopupManager popupManager;
        [SerializeField] private PopupCreator popupCreator;

        [SerializeField] private LocalizedString backApplyPopupMessageLString;
        [SerializeField] private LocalizedString backApplyPopupTitleLString;
        [SerializeField] private LocalizedString applyLString;
        [SerializeField] private LocalizedString discardLString;
        [SerializeField] private LocalizedString okLString;

        [SerializeField] private SegmentVisualisationLines segmentVisualisationLines;
        [SerializeField] private PopupTemplate helpPopupTemplate;

        [Space]

        [SerializeField] private LocalizedString navigateLString;
        [SerializeField] private LocalizedString trimLString;
        [SerializeField] private LocalizedString playbackHintLString;
        [SerializeField] private LocalizedString playPauseHintLString;
        [SerializeField] private LocalizedString helpPopupTitleLString;
        [SerializeField] private LocalizedString helpHintLString;

        [Space]

        [SerializeField] private SoundEffect metronomeTickSound;
        [SerializeField] private AudioMixerGroup metronomeMixerGroup;

        /// <summary>
        /// This is the screen's own pause flag. While it is true, progress is read from the
        /// playback section instead of the player.
        /// </summary>
        private bool paused = false;
        private CustomSongData song;
        private SongPlayer songPlayer;
        private InputsDispatcher inputsDispatcher;
        private IPopup analysisPopup;
        private IPopup backApplyChangesPopup;
        private IPopup helpPopup;

        /// <summary>
        /// Has three states: null until Start or Open first runs, false when hidden, and true while
        /// open. Start hides the screen instantly only while this is still null, so an Open that
        /// ran before Start is not undone.
        /// </summary>
        private bool? shown = null;

        private System.Action<Result> onClose = null;

        /// <summary>
        /// These are captured at the end of Open. The back button compares the current values with
        /// them to decide whether to ask about unsaved changes.
        /// </summary>
        private float initialSongBpm;
        private float initialSongNormalizedBeatOffset;
        private float initialTrimStart;
        private float initialTrimEnd;

        private float trimStart;
        private float trimEnd;

        /// <summary>
        /// The trim end the user asked for, before BPM limiting. SetTrimEnd with bpmLimited derives
        /// the actual trimEnd from this value, so a BPM change can recompute the end without losing
        /// the request.
        /// </summary>
        private float preferredTrimEnd;

        private WaveformDataManager waveformDataManager;

        /// <summary>
        /// The beat index whose tick is already scheduled, so UpdateMetronome schedules at most one
        /// tick per beat index. A value of -1 means no tick has been scheduled yet.
        /// </summary>
        private int scheduledTickBeat = -1;
        private SoundEffect.PlayData metronomeTickPlayData;

        private void Awake()
        {
            songPlayer = new SongPlayer(audioSource);

            playbackSection.OnProgressChangedWithMouse += PlaybackArea_OnChangedByUser;
            configurationSection.OnChangedWithMouse += PlaybackAreaCloseUp_OnChangedByUser;
            playbackSection.OnPlayPausePressed += TogglePause;
            configurationSection.OnDetectPressed += () => StartCoroutine(StartAnalysis());
            // A tempo change re-derives the trim end from the preferred end under the new BPM,
            // without overwriting the preferred value.
            configurationSection.OnBpmChanged += (float newBpm) => SetTrimEnd(preferredTrimEnd, true, false);

            trimBtn.OnClicked += () =>
            {
                // Playback state before trimming is remembered so it can be restored when the
                // trimming screen reports back. Playback and button navigation stay paused while
                // that screen is open.
                bool pausedBefore = paused;
                buttonsNavigation.Pause();

                Pause();
                hintsPanelController.gameObject.SetActive(false);
                songTrimmingScreen.Open(inputsDispatcher, song.GeneratedAudioClip, song.GetClipData(), song.Name,
                    configurationSection.Bpm, configurationSection.NormalizedBeatOffset, trimStart, trimEnd, waveformDataManager,
                    result =>
                    {
                        // This is compared before SetTrimStart overwrites the fields. A changed
                        // range marks the detected BPM and offset unknown, because they were
                        // detected over the old range.
                        bool trimChanged = trimStart != result.TrimStart || trimEnd != result.TrimEnd;

                        SetTrimStart(result.TrimStart);
                        // The returned end becomes the new preferred end and is BPM limited.
                        SetTrimEnd(result.TrimEnd, true, true);

                        if (trimChanged)
                            configurationSection.SetDetectedValuesUnknown();

                        buttonsNavigation.Unpause();

                        if (!pausedBefore)
                            Unpause();

                        hintsPanelController.gameObject.SetActive(true);
                    });
            };
            backBtn.OnClicked += () =>
            {
                // Uses exact float comparison with the values captured in Open. Any difference
                // shows the discard/apply popup; otherwise the screen closes at once.
                if (configurationSection.Bpm != initialSongBpm || configurationSection.NormalizedBeatOffset != initialSongNormalizedBeatOffset ||
                    trimStart != initialTrimStart || trimEnd != initialTrimEnd)
                {
                    popupManager.ShowPopup(backApplyChangesPopup, inputsDispatcher);
                }
                else
                {
                    CloseWithDiscard();
                }
            };
            applyBtn.OnClicked += CloseWithApply;
            helpBtn.OnClicked += () => popupManager.ShowPopup(helpPopup, inputsDispatcher);

            // The popup is built once here and reused. Its buttons close the screen through the
            // same discard and apply paths as the on-screen buttons.
            backApplyChangesPopup = popupCreator.Create(popupManager.transform,
                new PopupCreator.PopupConfig(new PopupCreator.ButtonAction[]
                {
                    new(discardLString, CloseWithDiscard, PopupCreator.ButtonAction.Type.Secondary),
                    new(applyLString, CloseWithApply, PopupCreator.ButtonAction.Type.Primary)
                }, inputsDispatcher)
                {
                    LocalizedTitle = backApplyPopupTitleLString,
                    LocalizedMessage = backApplyPopupMessageLString
                });
        }

        private void OnDestroy()
        {
            // Subscriptions are removed only when a dispatcher was given and the InputManager
            // singleton still returns an instance.
            if (inputsDispatcher != null && Singleton<InputManager>.GetInstance() != null)
            {
                InputActionsSystem.InputActionsHandler handler = Singleton<InputManager>.GetInstance().ActionsHandler;
                inputsDispatcher.UnsubscribeFromInputPerformed(this, handler.UI_Action1, UI_Action1_Performed);
                inputsDispatcher.UnsubscribeFromInputPerformed(this, handler.UI_Back, UI_Back_Performed);
                inputsDispatcher.UnsubscribeFromInputPerformed(this, handler.UI_Action2, UI_Action2_Performed);
                inputsDispatcher.UnsubscribeFromInputPerformed(this, handler.Pause, Pause_Performed);
                inputsDispatcher.UnsubscribeFromInputPerformed(this, handler.UI_Help, Help_Performed);
            }
        }

        private void SetTrimStart(float trimStart)
        {
            this.trimStart = trimStart;
            // Re-applies the BPM limit, because both the requested length and the room after the
            // start depend on trimStart. This also refreshes the player end, the focus and the
            // configuration range.
            SetTrimEnd(trimEnd, bpmLimited: true, setPreferred: false);

            songPlayer.SetPlayRangeStart(this.trimStart);
            songPlayer.SetPlayRangeEnd(trimEnd);

            // The focus range is in normalized clip units. For example, a trim of 30 s to 90 s on
            // a 120 s clip gives 0.25 to 0.75.
            focus.SetFocusedRange(this.trimStart / song.GeneratedAudioClip.length, trimEnd / song.GeneratedAudioClip.length);

            configurationSection.SetTrimRange(trimStart, trimEnd);
        }
        private void SetTrimEnd(float trimEnd, bool bpmLimited, bool setPreferred)
        {
            if (setPreferred) preferredTrimEnd = trimEnd;

            // With bpmLimited, the passed trimEnd is ignored and the end is recomputed from
            // preferredTrimEnd. The requested length (preferredTrimEnd - trimStart), the BPM and
            // the room left after trimStart go through BeatSystem.BpmLimitedClipLength, and the
            // result is added back to trimStart.
            this.trimEnd = bpmLimited
                ? trimStart + BeatSystem.BpmLimitedClipLength(preferredTrimEnd - trimStart, configurationSection.Bpm, song.GeneratedAudioClip.length - trimStart)
                : trimEnd;

            songPlayer.SetPlayRangeEnd(this.trimEnd);

            focus.SetFocusedRange(trimStart / song.GeneratedAudioClip.length, this.trimEnd / song.GeneratedAudioClip.length);

            configurationSection.SetTrimRange(trimStart, trimEnd);
        }

        private void Start()
        {
            if (!shown.HasValue)
            {
                shown = false;
                entryAnimation.HideInstant();
            }

            // The analysis popup has no buttons and shows without animation. StartAnalysis shows
            // and hides it.
            analysisPopup = popupCreator.Create(popupManager.transform,
                new PopupCreator.PopupConfig(new PopupCreator.ButtonAction[] { }, inputsDispatcher)
                { LocalizedMessage = analysisPopupDescription });
            ((PopupCreator.TemplateBasedPopup)analysisPopup).AnimatedShow = false;

            helpPopup = popupCreator.SetupTemplate(helpPopupTemplate, popupManager.transform,
                new PopupCreator.PopupConfig(new PopupCreator.ButtonAction[]
                {
                    new(okLString, popupManager.Hide, PopupCreator.ButtonAction.Type.Primary)
                }, inputsDispatcher)
                { LocalizedTitle = helpPopupTitleLString });

            // Each button shows the icon of the input that triggers it. The hints list the scrub,
            // play/pause and help inputs.
            var handler = Singleton<InputManager>.GetInstance().ActionsHandler;

            applyBtn.SetInputIcon(handler.UI_Action1);
            backBtn .SetInputIcon(handler.UI_Back);
            trimBtn .SetInputIcon(handler.UI_Action2);

            hintsPanelController.CreateHint(handler.UI_SecondaryDirection, playbackHintLString);
            hintsPanelController.CreateHint(handler.Pause, playPauseHintLString);
            hintsPanelController.CreateHint(handler.UI_Help, helpHintLString);
        }

        public void Open(CustomSongData song, InputsDispatcher inputsDispatcher, System.Action<Result> onClose)
        {
            this.song = song;
            this.inputsDispatcher = inputsDispatcher;
            this.onClose = onClose;

            waveformDataManager = new WaveformDataManager();
            inputsDispatcher.StartContext(this);

            // If the clip cannot be generated, Open ends at once with a Result whose
            // FailedToOpenFile is true and whose other values are zero.
            if (song.GeneratedAudioClip == null)
            {
                if (!song.GenerateAudioClip().Success)
                {
                    Close(new Result(false, 0f, 0f, 0f, 0f, true));
                    return;
                }
            }
            // A stored trim end of zero is taken to mean the full clip length.
            if (song.TrimEnd == 0f)
            {
                song.SetTrimEnd(song.GeneratedAudioClip.length);
            }
            // Without a detected BPM, detection runs with -1 for both range arguments, unlike
            // StartAnalysis, which passes the current trim range. The results become the song's
            // BPM and offset.
            if (song.DetectedBpm <= 0f)
            {
                song.DetectBPM(-1f, -1f);
                song.SetBPM(song.DetectedBpm);
                song.SetNormalizedBeatOffset(song.DetectedNormalizedOffset);
            }

            configurationSection.SetSong(song, waveformDataManager);
            configurationSection.SetInputsDispatcher(inputsDispatcher, this);

            // The visual latency offset is negated to get the audio offset passed to the player.
            // UpdateMetronome applies the same value to tick times.
            float audioOffset = -LatencySettingsUtils.GetVisualOffsetRelativeToAudio(GameManager.Instance.RhythmContext.LatencySettings);
            songPlayer.SetClip(song.GeneratedAudioClip, song.GetClipData(), audioOffset);

            playbackSection.SetClip(song.GeneratedAudioClip, song.GetClipData(), waveformDataManager);

            // The start is set first, then the end with setPreferred. This way the stored end
            // becomes the preferred end and is limited against the final start.
            SetTrimStart(song.TrimStart);
            SetTrimEnd(song.TrimEnd, true, true);

            // Playback begins at the trim start; for example, 30 s into a 120 s clip gives 0.25.
            SetPlaybackProgress(trimStart / song.GeneratedAudioClip.length);

            songNameTextField.text = song.Name;

            shown = true;
            entryAnimation.Show();
            buttonsNavigation.InitInputs(inputsDispatcher, this, true);
            buttonsNavigation.Enable();

            // Captured after the trim setters so the initial end is the BPM-limited one. Otherwise
            // an unchanged screen would count as edited.
            initialSongBpm = song.BPM;
            initialSongNormalizedBeatOffset = song.NormalizedBeatOffset;
            initialTrimStart = trimStart;
            initialTrimEnd = trimEnd;

            #region Subscribe input

            var inputActionsHandler = Singleton<InputManager>.GetInstance().ActionsHandler;

            // Apply, trim and help arrive through subscriptions, while back and play/pause are
            // polled in Update.
            inputsDispatcher.SubscribeToInputPerformed(this, inputActionsHandler.UI_Action1, UI_Action1_Performed);
            inputsDispatcher.SubscribeToInputPerformed(this, inputActionsHandler.UI_Action2, UI_Action2_Performed);
            inputsDispatcher.SubscribeToInputPerformed(this, inputActionsHandler.UI_Help, Help_Performed);

            #endregion
        }

        private void UI_Action1_Performed(InputActionsSystem.ButtonInputContext obj) => applyBtn.NotifyClicked();
        private void UI_Back_Performed(InputActionsSystem.ButtonInputContext obj) => backBtn.NotifyClicked();
        private void UI_Action2_Performed(InputActionsSystem.ButtonInputContext obj) => trimBtn.NotifyClicked();
        private void Pause_Performed(InputActionsSystem.ButtonInputContext obj) => TogglePause();
        private void Help_Performed(InputActionsSystem.ButtonInputContext obj) => helpBtn.NotifyClicked();

        /// <summary>
        /// Clears the sections, waveform data and player and removes the input context before
        /// undoing subscriptions and running the callback. Open also uses this on its failed path,
        /// before the sections have been given a song.
        /// </summary>
        private void Close(Result result)
        {
            shown = false;

            configurationSection.Clear();
            playbackSection.Clear();
            waveformDataManager.Clear();
            waveformDataManager = null;

            songPlayer.Clear();
            inputsDispatcher.RemoveContext(this);

            entryAnimation.Hide();
            songPlayer.Stop();
            popupManager.Hide();
            buttonsNavigation.Disable();

            #region Unsubscribe input

            var inputActionsHandler = Singleton<InputManager>.GetInstance().ActionsHandler;

            inputsDispatcher.UnsubscribeFromInputPerformed(this, inputActionsHandler.UI_Action1, UI_Action1_Performed);
            inputsDispatcher.UnsubscribeFromInputPerformed(this, inputActionsHandler.UI_Back, UI_Back_Performed);
            inputsDispatcher.UnsubscribeFromInputPerformed(this, inputActionsHandler.UI_Action2, UI_Action2_Performed);
            inputsDispatcher.UnsubscribeFromInputPerformed(this, inputActionsHandler.Pause, Pause_Performed);
            inputsDispatcher.UnsubscribeFromInputPerformed(this, inputActionsHandler.UI_Help, Help_Performed);

            #endregion

            // The callback is taken and cleared before it runs. This means it fires once per Open,
            // and a callback that calls Open again keeps its new callback.
            var action = onClose;
            onClose = null;
            action?.Invoke(result);
        }

        private void CloseWithDiscard()
        {
            // On discard, the Result still carries the current values, with Confirmed set to
            // false.
            Close(new Result(false, configurationSection.Bpm, configurationSection.NormalizedBeatOffset, trimStart, trimEnd, false));
        }

        private void CloseWithApply()
        {
            Close(new Result(true, configurationSection.Bpm, configurationSection.NormalizedBeatOffset, trimStart, trimEnd, false));
        }

        private void Update()
        {
            // Back and pause are polled only while shown. The else-if handles at most one of them
            // per frame, checking back first.
            if (shown == true)
            {
                var actionsHandler = Singleton<InputManager>.GetInstance().ActionsHandler;

                if (inputsDispatcher.PullInputWasPressedThisFrame(this, actionsHandler.UI_Back))
                {
                    UI_Back_Performed(null);
                }
                else if (inputsDispatcher.PullInputWasPressedThisFrame(this, actionsHandler.Pause))
                {
                    Pause_Performed(null);
                }
            }
        }
        private void LateUpdate()
        {
            if (shown != true) return;

            // UpdateState reports whether the trimmed range wrapped since the last frame, and the
            // configuration section receives that flag along with the new time.
            float songProgress = GetSongProgress();
            SongPlayer.StateUpdateResult result = songPlayer.UpdateState();

            playbackSection.SetTimeIndicator(songProgress, false);
            configurationSection.UpdateWithNewTime(songProgress, result.LoopedOver);

            // The lines link the closeup rect to the matching span of the full waveform. That span
            // is given as the closeup segment's start and end in normalized clip units.
            segmentVisualisationLines.SetLines(configurationSection.CloseupRect, playbackSection.PlaybackRect,
                configurationSection.WaveformCloseup.SegmentStartSongTime / song.GeneratedAudioClip.length,
                configurationSection.WaveformCloseup.SegmentEndSongTime / song.GeneratedAudioClip.length);

            // The horizontal secondary stick scrubs at sign times tilt squared, in normalized
            // progress per second. A tilt of 0.5 moves a quarter of the clip per second, and full
            // tilt moves the whole clip. The result is clamped to the trim range and applied only
            // while this screen's input context is active.
            float tapSetDirection = Singleton<InputManager>.GetInstance().ActionsHandler.UI_SecondaryDirection.Value.x;

            if (inputsDispatcher.CheckContextActive(this) && tapSetDirection != 0f)
            {
                float tapSetSpeed = Mathf.Sign(tapSetDirection) * (tapSetDirection * tapSetDirection) * Time.deltaTime;

                float progress = GetSongProgress() + tapSetSpeed;
                progress = Mathf.Clamp(progress, trimStart / song.GeneratedAudioClip.length, trimEnd / song.GeneratedAudioClip.length);
                SetPlaybackProgress(progress);
            }

            UpdateMetronome();
        }

        private void UpdateMetronome()
        {
            if (shown == true && songPlayer.IsPlaying)
            {
                // The beat index is the ceiling of beats elapsed since the DSP time at which song
                // position zero would have played. For example, at 120 BPM (0.5 s per beat), 1.2 s
                // elapsed is 2.4 beats, giving beat 3.
                double time = SmoothDSP.CalculateCurrentDSPTime();
                float secondsPerBeat = 60f / configurationSection.Bpm;
                int beat = Mathf.CeilToInt((float)((time - songPlayer.SongStartDspTime) / secondsPerBeat));

                if (beat != scheduledTickBeat)
                {
                    float audioOffset = -LatencySettingsUtils.GetVisualOffsetRelativeToAudio(GameManager.Instance.RhythmContext.LatencySettings);
                    // Adds the beat offset and the audio offset, then steps back whole beats while
                    // the earlier beat is no more than 0.05 s in the past. With start 0, time 1.2,
                    // offset 0.8 and no latency, 3.8 beats gives 1.9, which steps back to 1.4. It
                    // stops there because 0.9 is before 1.15.
                    double audioBeatTime = songPlayer.SongStartDspTime + (beat + configurationSection.NormalizedBeatOffset) * secondsPerBeat + audioOffset;

                    while (audioBeatTime - secondsPerBeat >= time - 0.05f)
                        audioBeatTime -= secondsPerBeat;

                    scheduledTickBeat = beat;
                    metronomeTickPlayData = metronomeTickSound.Play(1f, 1f, 128, audioMixerGroup: metronomeMixerGroup, scheduledTime: audioBeatTime);
                }
            }
            else
            {
                // When playback stops or the screen hides, any tick already scheduled is stopped
                // so it does not sound.
                if (metronomeTickPlayData != null)
                {
                    metronomeTickPlayData.Stop();
                    metronomeTickPlayData = null;
                }
            }
        }

        private void PlaySong(float startNormalized)
        {
            songPlayer.Play(startNormalized);
        }

        private float GetSongProgress()
        {
            // Wraps positive progress into the zero-to-one range.
            return GetSongProgressUnclamped() % 1f;
        }
        private float GetSongProgressUnclamped()
        {
            // While paused the player is stopped, so the playback section's indicator gives the
            // position.
            if (!paused)
            {
                return songPlayer.GetSongProgress();
            }
            else
            {
                return playbackSection.GetProgress();
            }
        }

        private void PlaybackArea_OnChangedByUser(PlaybackArea.ProgressChange progressChange)
        {
            // A seek from the full waveform, clamped into the trim range in normalized units.
            float progress = Mathf.Clamp(progressChange.NewValue, trimStart / song.GeneratedAudioClip.length, trimEnd / song.GeneratedAudioClip.length);
            SetPlaybackProgress(progress);
        }
        private void SetPlaybackProgress(float progress)
        {
            // While paused, only the indicators move; Unpause resumes playback from here.
            if (!paused)
            {
                PlaySong(progress);
            }
            configurationSection.SetProgress(progress);
            playbackSection.SetTimeIndicator(progress, false);

            // A jump in position invalidates the tick scheduled for the old position.
            if (metronomeTickPlayData != null)
            {
                metronomeTickPlayData.Stop();
                metronomeTickPlayData = null;
            }
        }

        /// <summary>
        /// A seek from the closeup. Only the playback section is updated here, and unlike
        /// SetPlaybackProgress, any scheduled tick is not stopped.
        /// </summary>
        private void PlaybackAreaCloseUp_OnChangedByUser(PlaybackArea.ProgressChange progressChange)
        {
            float progress = Mathf.Clamp(progressChange.NewValue, trimStart / song.GeneratedAudioClip.length, trimEnd / song.GeneratedAudioClip.length);

            if (!paused)
            {
                PlaySong(progress);
            }
            playbackSection.SetProgress(progress);
        }

        private void TogglePause()
        {
            if (!paused)
            {
                Pause();
            }
            else
            {
                Unpause();
            }
        }
        /// <summary>
        /// The guard makes repeated calls do nothing, and Unpause is guarded the same way.
        /// </summary>
        private void Pause()
        {
            if (!paused)
            {
                paused = true;
                songPlayer.Stop();

                playbackSection.ShowPaused();
            }
        }

        private void Unpause()
        {
            if (paused)
            {
                paused = false;
                // Resumes from the indicator position clamped to the trim range, because the range
                // may have changed while paused.
                float progress = Mathf.Clamp(playbackSection.GetProgress(), trimStart / song.GeneratedAudioClip.length,
                        trimEnd / song.GeneratedAudioClip.length);
                PlaySong(progress);

                playbackSection.ShowUnpaused();

                configurationSection.SetProgress(progress);
            }
        }

        private IEnumerator StartAnalysis()
        {
            // The popup gets its own input context for the whole analysis and keeps it for 0.3 s
            // after hiding.
            inputsDispatcher.StartContext(analysisPopup);
            popupManager.ShowPopup(analysisPopup, inputsDispatcher);

            //wait 1 frame for the popup to open
            yield return null;

            // Detection runs over the trimmed range. Its results are both applied as the current
            // values and stored as the detected values.
            song.DetectBPM(trimStart, trimEnd);
            configurationSection.SetBpmAndOffset(song.DetectedBpm, song.DetectedNormalizedOffset);
            configurationSection.SetDetectedValues(song.DetectedBpm, song.DetectedNormalizedOffset);

            //wait 1 frame for the changes to take place
            yield return null;

            popupManager.Hide();
            configurationSection.ShowValuesChanged();

            yield return new WaitForSeconds(0.3f);

            inputsDispatcher.RemoveContext(analysisPopup);
        }

        /// <summary>
        /// The outcome passed to the onClose callback. Confirmed is true only from the apply path,
        /// and FailedToOpenFile only from Open when the clip cannot be generated.
        /// </summary>
        public class Result
        {
            public bool Confirmed { get; }

            public float BPM { get; }
            public float NormalizedBeatOffset { get; }

            public float TrimStart { get; }
            public float TrimEnd { get; }
            
            public bool FailedToOpenFile { get; }

            public Result(bool confirmed, float bPM, float normalizedBeatOffset, float trimStart, float trimEnd, bool failedToOpenFile)
            {
                Confirmed = confirmed;
                BPM = bPM;
                NormalizedBeatOffset = normalizedBeatOffset;
                TrimStart = trimStart;
                TrimEnd = trimEnd;
                FailedToOpenFile = failedToOpenFile;
            }
        }
    }
}
