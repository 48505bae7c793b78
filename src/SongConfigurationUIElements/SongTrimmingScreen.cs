/*
 * Lets the user pick the start and end trim points of an audio clip, in seconds, while it plays
 * back, and hands the final pair to a callback when the screen closes. Open stores the clip, the
 * input dispatcher and the callback, shows the screen and starts playback; Update does nothing
 * until then. Typed values, handle drags, stick input and close-up drags all pass through
 * UserSetTrimStart or UserSetTrimEnd. These clamp the value, apply the BPM-limited length, and
 * update the player range, handles, input fields, focus overlays and time indicator. Close,
 * reached through the back button or the back input, stops playback and calls onClose once.
 */
using System;
using DG.Tweening;
using InputActionsSystem;
using MibeNo.UI.Animations;
using MibeNo.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.UI.Extensions;

namespace SongConfigurationUIElements
{
    public class SongTrimmingScreen : MonoBehaviour
    {
        [SerializeField] private AudioSource audioSource;
        [SerializeField] private EntryAnimation entryAnimation;
        [SerializeField] private PlaybackArea playbackArea;
        [SerializeField] private WaveformImage waveformImage;

        [SerializeField] private TrimHandle trimStartHandle;
        [SerializeField] private TrimHandle trimEndHandle;
        [SerializeField] private FloatingButton backBtn;

        [SerializeField] private TMP_InputField trimStartInputField;
        [SerializeField] private TMP_InputField trimEndInputField;

        [SerializeField] private DarkRectanglesFocus waveformFocus;
        [SerializeField] private TextMeshProUGUI songNameTextField;

        [SerializeField] private PlaybackAreaInputHandler playbackAreaInputHandler;
        [SerializeField] private HintsPanelController hintsPanelController;
        
        [SerializeField] private WaveformCloseup waveformCloseupStart;
        [SerializeField] private TrimHandle waveformCloseupStartTrimHandle;
        [SerializeField] private DarkRectanglesFocus waveformCloseupStartFocus;
        [SerializeField] private SegmentVisualisationLines waveformCloseupStartLines;
        
        [SerializeField] private WaveformCloseup waveformCloseupEnd;
        [SerializeField] private TrimHandle waveformCloseupEndTrimHandle;
        [SerializeField] private DarkRectanglesFocus waveformCloseupEndFocus;
        [SerializeField] private SegmentVisualisationLines waveformCloseupEndLines;

        [Space, SerializeField] private LocalizedString moveTrimStartHintLString;
        [SerializeField] private LocalizedString moveTrimEndHintLString;
        [SerializeField] private LocalizedString playbackFastForwardHintLString;
        [SerializeField] private LocalizedString playbackRewindHintLString;

        /// <summary>
        /// Null until Start or Open first runs. Start hides the screen instantly only while this is
        /// still null, so an Open that runs before Start is not hidden again.
        /// </summary>
        private bool? shown = null;

        private SongPlayer songPlayer;
        private AudioClip clip;
        private float clipBpm;
        private RectTransform rectTransform;
        private Canvas parentCanvas;
        /// <summary>
        /// Last frame's drag state, compared with this frame's to find the frame a drag ends.
        /// </summary>
        private bool dragInProgressLastFrame;
        /// <summary>
        /// Normalized clip position that playback restarts from once a drag or stick adjustment
        /// ends.
        /// </summary>
        private float songNormalizedStartOnDragEnd;
        /// <summary>
        /// Set by each frame of stick trim input and cleared by the first frame without it, which
        /// restarts playback.
        /// </summary>
        private bool analogSongContinueRequested;

        private InputsDispatcher inputsDispatcher;
        private Action<Result> onClose;

        /// <summary>
        /// Trim values in seconds of the clip. userDefinedTrimEnd is the end the user asked for,
        /// before BPM limiting. Moving the start recomputes the end from it, not from the limited
        /// trimEnd.
        /// </summary>
        private float trimStart;
        private float trimEnd;
        private float userDefinedTrimEnd;

        /// <summary>
        /// Overlay canvases need a null camera for screen-to-local conversions.
        /// </summary>
        private Camera UICamera => parentCanvas.renderMode == RenderMode.ScreenSpaceOverlay
            ? null
            : parentCanvas.worldCamera;

        /// <summary>
        /// Minimum length in seconds between trim start and trim end.
        /// </summary>
        const float MinSongDuration = 2f;
        private const float CloseUpDuration = 4f;

        private void Awake()
        {
            songPlayer = new SongPlayer(audioSource);

            rectTransform = (RectTransform)transform;
            parentCanvas = rectTransform.GetParentCanvas();

            // Text that fails to parse is ignored and the field text is left as typed. Parsed
            // values are clamped to the clip length, which needs the clip set by Open.
            trimStartInputField.onEndEdit.AddListener(input =>
            {
                if (float.TryParse(input, out var newValue))
                {
                    newValue = Mathf.Clamp(newValue, 0f, clip.length);
                    UserSetTrimStart(newValue, true);
                }
            });

            trimEndInputField.onEndEdit.AddListener(input =>
            {
                if (float.TryParse(input, out var newValue))
                {
                    newValue = Mathf.Clamp(newValue, 0f, clip.length);
                    UserSetTrimEnd(newValue, true);
                }
            });
            
            // Seeks stay inside the trimmed range in normalized units. For example, a 200 s clip
            // trimmed to 20–60 s clamps seeks to 0.1–0.3.
            playbackAreaInputHandler.OnChangedWithMouse += (progressChange) =>
            {
                var newValue = Mathf.Clamp(progressChange.NewValue, trimStart / clip.length, trimEnd / clip.length);   
                SetProgress(newValue);
            };
            
            // Seeking in either close-up uses the same trimmed-range clamp, then syncs all three
            // time indicators to the new position.
            waveformCloseupStart.OnChangedWithMouse += progressChange =>
            {
                var newValue = Mathf.Clamp(progressChange.NewValue, trimStart / clip.length, trimEnd / clip.length);
                Debug.Log($"Song progress: {newValue}");
                songPlayer.Play(newValue);

                playbackArea.SetTimeIndicator(newValue, true, true);
                waveformCloseupStart.SetSongProgress(newValue);
                waveformCloseupEnd.SetSongProgress(newValue);
            };
            
            waveformCloseupEnd.OnChangedWithMouse += progressChange =>
            {
                var newValue = Mathf.Clamp(progressChange.NewValue, trimStart / clip.length, trimEnd / clip.length);
                Debug.Log($"Song progress: {newValue}");
                songPlayer.Play(newValue);

                playbackArea.SetTimeIndicator(newValue, true, true);
                waveformCloseupStart.SetSongProgress(newValue);
                waveformCloseupEnd.SetSongProgress(newValue);
            };
        }

        private void Start()
        {
            // The back input is routed through backBtn.NotifyClicked, so both paths reach Close
            // through this subscription.
            backBtn.OnClicked += Close;
            if (shown == null)
            {
                shown = false;
                entryAnimation.HideInstant();
            }
            
            // Input hints are created once here, not on each Open.
            var inputHandler = Singleton<InputManager>.GetInstance().ActionsHandler;
            
            backBtn.SetInputIcon(inputHandler.UI_Back);
            hintsPanelController.CreateHint(inputHandler.UI_Direction, moveTrimStartHintLString);
            hintsPanelController.CreateHint(inputHandler.UI_SecondaryDirection, moveTrimEndHintLString);
            hintsPanelController.CreateHint(inputHandler.UI_PreviousTab, playbackRewindHintLString);
            hintsPanelController.CreateHint(inputHandler.UI_NextTab, playbackFastForwardHintLString);
        }

        private void OnDestroy()
        {
            // Skips the work when the screen was never opened or when the InputManager instance is
            // already null.
            if (inputsDispatcher != null && Singleton<InputManager>.GetInstance() != null)
            {
                var inputHandler = Singleton<InputManager>.GetInstance().ActionsHandler;

                inputsDispatcher.UnsubscribeFromInputPerformed(this, inputHandler.UI_Back, UI_Back_Performed);
            }
        }

        private void Update()
        {
#region Inner Functions
            // Maps a 0–1 position on the full waveform to seconds, clamped to 0..trimEnd, and
            // applies it as the new start. UserSetTrimStart starts playback, so the Stop here
            // keeps the player silent while the value is still moving. Playback resumes from the
            // stored start once the drag or stick input ends.
            void SetTrimStartModified(float progress)
            {
                var songProgression = Mathf.Clamp(progress * clip.length, 0f,
                    trimEnd);
                UserSetTrimStart(songProgression, true);

                var songNormalizedStart = trimStart / clip.length;
                songPlayer.Stop();
                songNormalizedStartOnDragEnd = songNormalizedStart;
                playbackArea.SetTimeIndicator(songNormalizedStart, true, true);
            }
            
            // Same as above for the end, clamped to trimStart..clip length. The resume point is
            // one second before the end so the cut can be heard. For example, trimEnd 60 s on a
            // 200 s clip gives 59/200 = 0.295.
            void SetTrimEndModified(float progress)
            {
                var songProgression = Mathf.Clamp(progress * clip.length, trimStart,
                    clip.length);
                UserSetTrimEnd(songProgression, true);

                var songNormalizedEnd = Mathf.Clamp(trimEnd - 1f, 0f,
                    clip.length) / clip.length;
                songPlayer.Stop();
                songNormalizedStartOnDragEnd = songNormalizedEnd;
                playbackArea.SetTimeIndicator(songNormalizedEnd, true, true);
            }

#endregion
            
            // Until Open sets shown, clip and inputsDispatcher may be unset, so nothing below
            // runs.
            if (shown != true) return;
            
            var inputHandler = Singleton<InputManager>.GetInstance().ActionsHandler;
            
            // Stick response is cubic with its sign kept, scaled to 20% of the clip length per
            // second at full deflection. Half deflection gives 0.5³ = 0.125 of that, or 2.5% per
            // second.
            float trimStartModifier = inputHandler.UI_Direction.Value.x;
            bool analogInputReceivedThisFrame = false;
            if (inputsDispatcher.CheckContextActive(this) && trimStartModifier != 0f)
            {
                var analog = Mathf.Sign(trimStartModifier) * Mathf.Abs(Mathf.Pow(trimStartModifier, 3f)) * Time.deltaTime * 0.2f;
                SetTrimStartModified((trimStart / clip.length) + analog);
                analogInputReceivedThisFrame = true;
                analogSongContinueRequested = true;
            }

            float trimEndModifier = inputHandler.UI_SecondaryDirection.Value.x;
            if (inputsDispatcher.CheckContextActive(this) && trimEndModifier != 0f)
            {
                var analog = Mathf.Sign(trimEndModifier) * Mathf.Abs(Mathf.Pow(trimEndModifier, 3f)) * Time.deltaTime * 0.2f;
                // Steps from userDefinedTrimEnd rather than the BPM-limited trimEnd, so small
                // per-frame steps add up on the value the user is moving.
                SetTrimEndModified((userDefinedTrimEnd / clip.length) + analog);
                analogInputReceivedThisFrame = true;
                analogSongContinueRequested = true;
            }

            // Rewind and fast-forward move 20% of the clip per second. The position is converted
            // to trimmed-range progress, wrapped with Mathf.Repeat (for example, -0.01 becomes
            // 0.99) and converted back.
            if (inputsDispatcher.CheckContextActive(this) && inputHandler.UI_PreviousTab.IsPressed)
            {
                var dif = -1f * Time.deltaTime * 0.2f;
                var newProgress = songPlayer.GetSongProgress() + dif;
                newProgress = songPlayer.TrimmedProgressToSongProgress(Mathf.Repeat(songPlayer.SongProgressToTrimmedProgress(newProgress), 1f));
                SetProgress(newProgress);
            }
            
            if (inputsDispatcher.CheckContextActive(this) && inputHandler.UI_NextTab.IsPressed)
            {
                var dif = 1f * Time.deltaTime * 0.2f;
                var newProgress = songPlayer.GetSongProgress() + dif;
                newProgress = songPlayer.TrimmedProgressToSongProgress(Mathf.Repeat(songPlayer.SongProgressToTrimmedProgress(newProgress), 1f));
                SetProgress(newProgress);
            }
            
            // Any of the four handles counts as dragging. dragEndedThisFrame is true only on the
            // first frame after every drag has stopped.
            var dragInProgressThisFrame = trimStartHandle.DragInProgress || trimEndHandle.DragInProgress || waveformCloseupStartTrimHandle.DragInProgress || waveformCloseupEndTrimHandle.DragInProgress;
            bool dragEndedThisFrame = !dragInProgressThisFrame && dragInProgressLastFrame;
            dragInProgressLastFrame = dragInProgressThisFrame;

            songPlayer.UpdateState();

            // With no mouse, the position falls back to the screen origin. The handle's
            // DragMouseHandleOffset is added before InverseLerp maps local x from the area's
            // xMin..xMax to 0–1, clamped at both edges.
            if (trimStartHandle.DragInProgress)
            {
                var mousePosition = Mouse.current?.position.value ?? Vector2.zero;;

                var area = (RectTransform)playbackArea.transform;
                var camera = parentCanvas.renderMode is RenderMode.ScreenSpaceOverlay ? null : parentCanvas.worldCamera;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(area, mousePosition, camera, out var localMousePosition);
                localMousePosition += trimStartHandle.DragMouseHandleOffset;
                var songProgression = Mathf.InverseLerp(area.rect.xMin, area.rect.xMax, localMousePosition.x);
                SetTrimStartModified(songProgression);
            }
            
            if (trimEndHandle.DragInProgress)
            {
                var mousePosition = Mouse.current?.position.value ?? Vector2.zero;;
                
                var area = (RectTransform)playbackArea.transform;
                var camera = parentCanvas.renderMode is RenderMode.ScreenSpaceOverlay ? null : parentCanvas.worldCamera;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(area, mousePosition, camera, out var localMousePosition);
                localMousePosition += trimEndHandle.DragMouseHandleOffset;
                var songProgression = Mathf.InverseLerp(area.rect.xMin, area.rect.xMax, localMousePosition.x);
                SetTrimEndModified(songProgression);
            }

            // The handle's 0–1 position inside the close-up is remapped to song seconds across the
            // close-up's segment. For example, a segment of 18–22 s with the handle at 0.25 gives
            // 19 s. The close-up is not recentred, so the view stays put under the cursor.
            if (waveformCloseupStartTrimHandle.DragInProgress)
            {
                var handleProgress =
                    TrimHandlesOperations.GetHandleMouseProgress(parentCanvas,
                        (RectTransform)waveformCloseupStart.transform, waveformCloseupStartTrimHandle);

                var newSongProgression =
                    MathUtility.Remap(0f, 1f, waveformCloseupStart.SegmentStartSongTime,
                        waveformCloseupStart.SegmentEndSongTime, handleProgress);

                SetTrimHandleProgress(waveformCloseupStartTrimHandle.RectTransform, handleProgress);
                UserSetTrimStart(newSongProgression, repositionCloseUp: false);

                var songNormalizedStart = newSongProgression / clip.length;
                songPlayer.Stop();
                songNormalizedStartOnDragEnd = songNormalizedStart;

                // When the start sits in the outer 10% of the close-up on either side, the view
                // scrolls that way by one second per second of frame time. Dragging can then
                // continue past the visible segment.
                var range = Mathf.InverseLerp(waveformCloseupStart.SegmentStartSongTime,
                    waveformCloseupStart.SegmentEndSongTime, trimStart);
                if (range < 0.1f)
                {
                    var offsetToMove = 1 * Time.deltaTime;
                    waveformCloseupStart.SetViewRange(waveformCloseupStart.SegmentStartSongTime - offsetToMove,
                        waveformCloseupStart.SegmentEndSongTime - offsetToMove);
                }
                else if (range > 0.9f)
                {
                    var offsetToMove = 1 * Time.deltaTime;
                    waveformCloseupStart.SetViewRange(waveformCloseupStart.SegmentStartSongTime + offsetToMove,
                        waveformCloseupStart.SegmentEndSongTime + offsetToMove);
                }
            }
            
            // Same flow as the start close-up, but playback resumes one second before the new end.
            if (waveformCloseupEndTrimHandle.DragInProgress)
            {
                var handleProgress =
                    TrimHandlesOperations.GetHandleMouseProgress(parentCanvas,
                        (RectTransform)waveformCloseupEnd.transform, waveformCloseupEndTrimHandle);

                var newSongProgression =
                    MathUtility.Remap(0f, 1f, waveformCloseupEnd.SegmentStartSongTime,
                        waveformCloseupEnd.SegmentEndSongTime, handleProgress);

                SetTrimHandleProgress(waveformCloseupEndTrimHandle.RectTransform, handleProgress);
                UserSetTrimEnd(newSongProgression, repositionCloseUp: false);

                var songNormalizedEnd = Mathf.Clamp(trimEnd - 1f, 0f, clip.length) / clip.length;
                songPlayer.Stop();
                songNormalizedStartOnDragEnd = songNormalizedEnd;

                // The scroll check uses the drag value clamped exactly as UserSetTrimEnd clamps
                // it. A drag below the minimum length therefore does not keep scrolling the view.
                var range = Mathf.InverseLerp(waveformCloseupEnd.SegmentStartSongTime,
                    waveformCloseupEnd.SegmentEndSongTime, Mathf.Clamp(newSongProgression, Mathf.Min(clip.length, trimStart + MinSongDuration), clip.length));
                if (range < 0.1f)
                {
                    var offsetToMove = 1 * Time.deltaTime;
                    waveformCloseupEnd.SetViewRange(waveformCloseupEnd.SegmentStartSongTime - offsetToMove,
                        waveformCloseupEnd.SegmentEndSongTime - offsetToMove);
                }
                else if (range > 0.9f)
                {
                    var offsetToMove = 1 * Time.deltaTime;
                    waveformCloseupEnd.SetViewRange(waveformCloseupEnd.SegmentStartSongTime + offsetToMove,
                        waveformCloseupEnd.SegmentEndSongTime + offsetToMove);
                }
            }

            // Dims the full waveform outside the trimmed range, given as fractions of the clip.
            waveformFocus.SetFocusedRange(trimStart / clip.length, trimEnd / clip.length);

            // Links each close-up to the part of the full waveform it shows, as fractions of the
            // clip length.
            waveformCloseupStartLines.SetLines((RectTransform)waveformCloseupStart.transform, (RectTransform)waveformImage.transform, 
                waveformCloseupStart.SegmentStartSongTime / clip.length, waveformCloseupStart.SegmentEndSongTime / clip.length);
            waveformCloseupEndLines.SetLines((RectTransform)waveformCloseupEnd.transform, (RectTransform)waveformImage.transform, 
                waveformCloseupEnd.SegmentStartSongTime / clip.length, waveformCloseupEnd.SegmentEndSongTime / clip.length);
            
            // Playback restarts once a drag ends, or on the first frame after stick trim input
            // stops. It restarts from the position the last adjustment stored.
            if (dragEndedThisFrame || (analogSongContinueRequested && !analogInputReceivedThisFrame))
            {
                analogSongContinueRequested = false;
                songPlayer.Play(songNormalizedStartOnDragEnd);
            }
        }

        /// <summary>
        /// Runs after Update, so the indicators reflect the player's position after this frame's
        /// seeks and trim changes.
        /// </summary>
        private void LateUpdate()
        {
            if (shown == true)
            {
                var songProgression = songPlayer.GetSongProgress();
                playbackArea.SetTimeIndicator(songProgression, false, true);
                waveformCloseupStart.SetSongProgress(songProgression);
                waveformCloseupEnd.SetSongProgress(songProgression);
            }
        }

        /// <summary>
        /// Starts a dispatcher context for this screen and shows it. The clip, dispatcher and
        /// callback are stored before shown is set, because Update reads them once shown is true.
        /// The incoming trim values go straight to SetTrimStart and SetTrimEnd, without the
        /// clamping or BPM limiting of the user setters. Each close-up initially covers two seconds
        /// on either side of its trim point.
        /// </summary>
        public void Open(InputsDispatcher inputsDispatcher, AudioClip clip, float[] clipData, string songName, float clipBpm, float clipNormalizedBeatOffset, float trimStart, float trimEnd, WaveformDataManager waveformDataManager = null, Action<Result> onClose = null)
        {
            this.inputsDispatcher = inputsDispatcher;
            this.clip = clip;
            this.clipBpm = clipBpm;
            this.onClose = onClose;
            
            inputsDispatcher.StartContext(this);

            shown = true;
            entryAnimation.Show();

            waveformImage.SetClip(clip, clipData, 0f, 1f, 2000, waveformDataManager);
            // The player gets the negated visual offset from the latency settings.
            var latencyOffset = -LatencySettingsUtils.GetVisualOffsetRelativeToAudio(GameManager.Instance.RhythmContext.LatencySettings);
            songPlayer.SetClip(clip, clipData, latencyOffset);

            // Must be set before any user edit, since UserSetTrimStart derives the end from it.
            userDefinedTrimEnd = trimEnd;
            SetTrimStart(trimStart, true, true);
            SetTrimEnd(trimEnd, true, true);

            waveformCloseupStart.SetClip(clip, clipData, clipBpm, clipNormalizedBeatOffset, trimStart - 2, trimStart + 2, waveformDataManager);
            waveformCloseupEnd.SetClip(clip, clipData, clipBpm, clipNormalizedBeatOffset, trimEnd - 2, trimEnd + 2, waveformDataManager);

            // Positions the close-up handles within their segments. For example, a start of 10 s
            // in an 8–12 s segment gives 0.5.
            SetTrimHandleProgress(waveformCloseupStartTrimHandle.RectTransform, Mathf.InverseLerp(waveformCloseupStart.SegmentStartSongTime, waveformCloseupStart.SegmentEndSongTime, trimStart));
            SetTrimHandleProgress(waveformCloseupEndTrimHandle.RectTransform, Mathf.InverseLerp(waveformCloseupEnd.SegmentStartSongTime, waveformCloseupEnd.SegmentEndSongTime, trimEnd));

            waveformCloseupStartFocus.SetFocusedRange(MathUtility.Remap(waveformCloseupStart.SegmentStartSongTime, waveformCloseupStart.SegmentEndSongTime, 0f, 1f, this.trimStart), MathUtility.Remap(waveformCloseupStart.SegmentStartSongTime, waveformCloseupStart.SegmentEndSongTime, 0f, 1f, this.trimEnd));
            waveformCloseupEndFocus.SetFocusedRange(MathUtility.Remap(waveformCloseupEnd.SegmentStartSongTime, waveformCloseupEnd.SegmentEndSongTime, 0f, 1f, this.trimStart), MathUtility.Remap(waveformCloseupEnd.SegmentStartSongTime, waveformCloseupEnd.SegmentEndSongTime, 0f, 1f, this.trimEnd));
            songPlayer.Play(trimStart / clip.length);

            songNameTextField.text = songName;
            
            var inputHandler = Singleton<InputManager>.GetInstance().ActionsHandler;
            
            inputsDispatcher.SubscribeToInputPerformed(this, inputHandler.UI_Back, UI_Back_Performed);
        }

        /// <summary>
        /// Seeks the player to a normalized clip position and moves all three time indicators
        /// there.
        /// </summary>
        private void SetProgress(float progress)
        {
            songPlayer.Play(progress);

            playbackArea.SetTimeIndicator(progress, true, true);
            waveformCloseupStart.SetSongProgress(progress);
            waveformCloseupEnd.SetSongProgress(progress);
        }

        private void UI_Back_Performed(ButtonInputContext obj)
        {
            backBtn.NotifyClicked();
        }

        /// <summary>
        /// Clears shown first, so Update and LateUpdate stop at once. onClose is cleared before it
        /// is invoked, so it runs at most once per Open. A callback that calls Open again keeps its
        /// new callback.
        /// </summary>
        private void Close()
        {
            shown = false;
            
            inputsDispatcher.RemoveContext(this);

            waveformCloseupStart.Clear();
            waveformCloseupEnd.Clear();
            
            entryAnimation.Hide();
            songPlayer.Stop();

            var inputHandler = Singleton<InputManager>.GetInstance().ActionsHandler;
            
            inputsDispatcher.UnsubscribeFromInputPerformed(this, inputHandler.UI_Back, UI_Back_Performed);

            var localOnClose = onClose;
            onClose = null;
            // The Result carries the current trim values in seconds.
            localOnClose?.Invoke(new Result(trimStart, trimEnd));
        }

        /// <summary>
        /// The parameter shadows the field: trimStart is the request and this.trimStart the value
        /// before it. The start is clamped to 0..trimEnd−2 s. The end is then rebuilt as start plus
        /// the BPM-limited length toward userDefinedTrimEnd, capped at the clip's remaining length.
        /// If that leaves less than 2 s, the previous start is kept.
        /// </summary>
        private void UserSetTrimStart(float trimStart, bool repositionCloseUp = false)
        {
            trimStart = Mathf.Clamp(trimStart, 0f, Mathf.Max(0f, trimEnd - MinSongDuration));
            float newTrimEnd = trimStart + BeatSystem.BpmLimitedClipLength(userDefinedTrimEnd - trimStart, clipBpm, clip.length - trimStart);
            if ((newTrimEnd - trimStart) < MinSongDuration)
            {
                trimStart = this.trimStart;
                newTrimEnd = trimStart + BeatSystem.BpmLimitedClipLength(userDefinedTrimEnd - trimStart, clipBpm, clip.length - trimStart);
            }

            SetTrimStart(trimStart, true, true);
            SetTrimEnd(newTrimEnd, true, true);
            
            // The start close-up recentres on the new start. The end close-up moves only if
            // trimEnd has left its visible segment.
            if (repositionCloseUp)
            {
                waveformCloseupStart.SetViewRange(trimStart - 2, trimStart + 2);
                if (waveformCloseupEnd.SegmentStartSongTime > trimEnd || waveformCloseupEnd.SegmentEndSongTime < trimEnd)
                {
                    waveformCloseupEnd.SetViewRange(trimEnd - 2, trimEnd + 2);
                }
            }

            // Close-up handle positions are fractions of each close-up's segment and are clamped
            // to 0–1 when set.
            var handleProgress = MathUtility.Remap(waveformCloseupStart.SegmentStartSongTime,
                waveformCloseupStart.SegmentEndSongTime, 0f, 1f, trimStart);
            SetTrimHandleProgress(waveformCloseupStartTrimHandle.RectTransform, handleProgress);

            var handleProgressEnd = MathUtility.Remap(waveformCloseupEnd.SegmentStartSongTime,
                waveformCloseupEnd.SegmentEndSongTime, 0f, 1f, trimEnd);
            SetTrimHandleProgress(waveformCloseupEndTrimHandle.RectTransform, handleProgressEnd);

            waveformCloseupStartFocus.SetFocusedRange(
                MathUtility.Remap(waveformCloseupStart.SegmentStartSongTime, waveformCloseupStart.SegmentEndSongTime, 0f, 1f, this.trimStart), MathUtility.Remap(waveformCloseupStart.SegmentStartSongTime, waveformCloseupStart.SegmentEndSongTime, 0f, 1f, trimEnd));
            waveformCloseupEndFocus.SetFocusedRange(
                MathUtility.Remap(waveformCloseupEnd.SegmentStartSongTime, waveformCloseupEnd.SegmentEndSongTime, 0f, 1f, this.trimStart), MathUtility.Remap(waveformCloseupEnd.SegmentStartSongTime, waveformCloseupEnd.SegmentEndSongTime, 0f, 1f, trimEnd));

            // Playback restarts from the new start so the result can be heard right away.
            var songNormalized = this.trimStart / clip.length;
            songPlayer.Play(songNormalized);
            playbackArea.SetTimeIndicator(songNormalized, true, true);
        }

        /// <summary>
        /// The parameter shadows the field. The request is clamped to at least 2 s after the start
        /// and at most the clip length, and stored as the user-defined end. this.trimEnd then gets
        /// the BPM-limited end, which can be shorter than requested.
        /// </summary>
        private void UserSetTrimEnd(float trimEnd, bool repositionCloseUp = false)
        {
            trimEnd = Mathf.Clamp(trimEnd, Mathf.Min(clip.length, trimStart + MinSongDuration), clip.length);
            userDefinedTrimEnd = trimEnd;
            SetTrimEnd(trimStart + BeatSystem.BpmLimitedClipLength(userDefinedTrimEnd - trimStart, clipBpm, clip.length - trimStart), true, true);

            // The close-up recentres on the limited end, not on the requested one.
            if (repositionCloseUp)
            {
                waveformCloseupEnd.SetViewRange(this.trimEnd - 2, this.trimEnd + 2);
            }
            
            var handleProgressEnd = MathUtility.Remap(waveformCloseupEnd.SegmentStartSongTime,
                waveformCloseupEnd.SegmentEndSongTime, 0f, 1f, this.trimEnd);
            SetTrimHandleProgress(waveformCloseupEndTrimHandle.RectTransform, handleProgressEnd);
            
            waveformCloseupStartFocus.SetFocusedRange(
                MathUtility.Remap(waveformCloseupStart.SegmentStartSongTime, waveformCloseupStart.SegmentEndSongTime, 0f, 1f, trimStart), MathUtility.Remap(waveformCloseupStart.SegmentStartSongTime, waveformCloseupStart.SegmentEndSongTime, 0f, 1f, this.trimEnd));
            waveformCloseupEndFocus.SetFocusedRange(
                MathUtility.Remap(waveformCloseupEnd.SegmentStartSongTime, waveformCloseupEnd.SegmentEndSongTime, 0f, 1f, trimStart), MathUtility.Remap(waveformCloseupEnd.SegmentStartSongTime, waveformCloseupEnd.SegmentEndSongTime, 0f, 1f, this.trimEnd));
            
            // Plays from one second before the end, floored at zero. For example, an end of 0.5 s
            // plays from 0.
            float end = Mathf.Clamp(this.trimEnd - 1f, 0f, clip.length) / clip.length;
            songPlayer.Play(end);

            playbackArea.SetTimeIndicator(end, true, true);
        }

        /// <summary>
        /// Stores the start without clamping and passes it to the player's range. Both input fields
        /// are rewritten because each shows one bound of the pair.
        /// </summary>
        private void SetTrimStart(float trimStart, bool updatePlayback = true, bool updateInputFields = true)
        {
            this.trimStart = trimStart;
            songPlayer.SetPlayRangeStart(trimStart);

            if (updatePlayback)
            {
                SetTrimHandleTime(trimStartHandle.RectTransform, trimStart);
            }

            if (updateInputFields)
            {
                SetInputFieldValue(trimStartInputField, trimStart);
                SetInputFieldValue(trimEndInputField, trimEnd);
            }
        }

        /// <summary>
        /// Stores the end without clamping and passes it to the player's range. Both input fields
        /// are rewritten, as in SetTrimStart.
        /// </summary>
        private void SetTrimEnd(float trimEnd, bool updatePlayback = true, bool updateInputFields = true)
        {
            this.trimEnd = trimEnd;
            songPlayer.SetPlayRangeEnd(trimEnd);

            if (updatePlayback)
            {
                SetTrimHandleTime(trimEndHandle.RectTransform, trimEnd);
            }

            if (updateInputFields)
            {
                SetInputFieldValue(trimStartInputField, trimStart);
                SetInputFieldValue(trimEndInputField, trimEnd);
            }
        }

        /// <summary>
        /// Converts seconds to a fraction of the whole clip. For example, 30 s of a 120 s clip
        /// gives 0.25.
        /// </summary>
        private void SetTrimHandleTime(RectTransform rectTransform, float time)
        {
            float progress = Mathf.InverseLerp(0f, clip.length, time);
            SetTrimHandleProgress(rectTransform, progress);
        }

        /// <summary>
        /// The handle is placed by its X anchors alone. Zeroing the anchored X keeps it exactly at
        /// the anchor, and values outside 0–1 pin it to an edge.
        /// </summary>
        private void SetTrimHandleProgress(RectTransform rectTransform, float progress)
        {
            progress = Mathf.Clamp01(progress);
            rectTransform.SetAnchorsX(progress);
            rectTransform.SetAnchoredPositionX(0f);
        }

        /// <summary>
        /// The clamp affects only the displayed text, which shows two decimals. It does not change
        /// the stored trim values.
        /// </summary>
        private void SetInputFieldValue(TMP_InputField inputField, float value)
        {
            value = Mathf.Clamp(value, 0f, clip.length);
            inputField.text = value.ToString("F2");
        }
        
        /// <summary>
        /// Immutable pair of trim values in seconds, given to the onClose callback.
        /// </summary>
        public class Result
        {
            public Result(float trimStart, float trimEnd)
            {
                TrimStart = trimStart;
                TrimEnd = trimEnd;
            }
            
            public float TrimStart { get; }
            public float TrimEnd { get; }
        }
    }
}
