/*
 * Runs a latency calibration screen. Opening it activates the calibration room, copies the
 * caller's offsets into the room's LatencySettings, loads both sliders from them and plays the
 * calibration song. Each slider change writes both current values back into those settings. The
 * register button measures how far a press lands from the nearest timed event and shows that
 * delay. Accept or discard reverses the room, camera, input-layer and navigation setup, pops the
 * screen and hands a Result to the onClosed callback.
 */
using System;
using System.Linq;
using InputActionsSystem;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;
using SettingsScreenSystem;
using MibeNo;
using MibeNo.Audio;
using MibeNo.UI.Animations;
using MibeNo.UI.ScreensManagement;

public class SimpleCalibrationScreen : MonoBehaviour, IScreen
{
#pragma warning disable 0649

    [SerializeField] private EntryAnimation entryAnimation;

    [SerializeField] private RawImage calibrationRoomImage;

    [SerializeField] private SliderSetting inputCorrectionSlider;
    [SerializeField] private SliderSetting visualDelaySlider;

    [SerializeField] private FloatingButton registerInputBtn;
    [SerializeField] private InputDelaysUI inputDelaysUI;

    [SerializeField] private FloatingButton acceptBtn;
    [SerializeField] private FloatingButton discardBtn;

    [SerializeField] private HintsPanelController hintsPanelController;

    [SerializeField] private SettingsNavigation settingsNavigation;

    [Space]
    [SerializeField] private SegmentedSong calibrationSong;

    [SerializeField] private LocalizedString decreaseLString;
    [SerializeField] private LocalizedString increaseLString;
    [SerializeField] private LocalizedString registerInputLString;

#pragma warning restore 0649

    /// <summary>
    /// Null until Start or Show first sets it; Update prunes the event queue only while this is
    /// true.
    /// </summary>
    private bool? shown;
    /// <summary>
    /// Makes Start run exactly once, whether Unity or Open calls it first.
    /// </summary>
    private bool started;
    private Action<Result> onClosed;

    private RhythmCalibrationRoom calibrationRoom;
    private ScreenManager screenManager;
    private InputsDispatcher inputsDispatcher;
    private CharacterActionsController.InactivitySource characterInactivitySource = new
        CharacterActionsController.InactivitySource("Calibration screen");

    /// <summary>
    /// Latest values of the two sliders. Both are always written together, so a change to one
    /// slider also writes the other's current value.
    /// </summary>
    private float inputCorrection;
    private float audioVideoOffset;

    /// <summary>
    /// Null before Start assigns calibrationRoom, which is why the slider getters fall back to 0.
    /// </summary>
    private LatencySettings LatencySettings => calibrationRoom?.RhythmContext.LatencySettings;

    private IButtonInputAction AcceptBtnInputAction => Singleton<InputManager>.GetInstance().ActionsHandler.UI_Select;
    private IButtonInputAction DiscardBtnInputAction => Singleton<InputManager>.GetInstance().ActionsHandler.UI_Back;
    private IButtonInputAction RegisterBtnInputAction =>
        Singleton<InputManager>.GetInstance().ActionsHandler.UI_CalibrationInput;

    private void Start()
    {
        if (started)
            return;
        started = true;

        if (!shown.HasValue)
        {
            shown = false;
            entryAnimation.HideInstant();
        }

        calibrationRoomImage.SetNativeSize();

        // The getter reads the current value from the room's settings, or 0 if there are none. The
        // callback ignores newValue and reads the slider's unscaled value instead.
        inputCorrectionSlider.Initialize(-150, 150, 1000, "n0", "0 ms", 10,
            () => LatencySettings?.GetInputCorrection() ?? 0, newValue =>
            {
                inputCorrection = inputCorrectionSlider.GetUnscaledSliderValue();
                UpdateLatencySettingsData();
            });

        visualDelaySlider.Initialize(-150, 150, 1000, "n0", "0 ms", 10,
            () => LatencySettings?.GetVisualOffsetRelativeToAudio() ?? 0, newValue =>
            {
                audioVideoOffset = visualDelaySlider.GetUnscaledSliderValue();
                UpdateLatencySettingsData();
            });

        // Every input-correction change restarts the calibration song from the beginning.
        inputCorrectionSlider.OnChanged += () => { PlayCalibrationSong(); };

        calibrationRoom = GameManager.Instance.RhythmCalibrationRoom;

        registerInputBtn.OnClicked += () =>
        {
            RythmContext context = calibrationRoom.RhythmContext;
            // The last removed event is added to the candidates, so a press made just after an
            // event has left the queue still matches that event.
            double currentTime = context.TimeContext.TimeAtFrameStart;

            var queueEvents = context.TimedEventsQueue.TimedEvents.AsEnumerable();
            if (context.TimedEventsQueue.LastRemovedEvent != null)
            {
                queueEvents = queueEvents.Append(context.TimedEventsQueue.LastRemovedEvent);
            }

            TimedEvent closestEvent = queueEvents
                .OrderBy(e => Mathf.Abs((float)(e.TimeRange.TargetTime - currentTime))).First();

            // Example: a target of 10.00 and a frame time of 10.03 give 0.03, a late press. Early
            // presses come out negative.
            float delay = (float)(currentTime - closestEvent.TimeRange.TargetTime);

            inputDelaysUI.AddInputDelay(delay);

            // Takes the first candidate in queue order, with the last removed event at the end,
            // whose target is more than 0.2 ahead of the frame time. First throws if no candidate
            // qualifies.
            TimedEvent nextAttackClosestEvent = queueEvents.First(x => x.TimeRange.TargetTime -
                                                                       context.TimeContext.TimeAtFrameStart > 0.2f);
            calibrationRoom.PerformAttack(nextAttackClosestEvent);
        };
        registerInputBtn.SetInputIcon(RegisterBtnInputAction);
        acceptBtn.OnClicked += () =>
        {
            // Reports what the settings hold now, which already includes every slider change.
            Close(Result.CreateConfirmed(LatencySettings.GetInputCorrection(),
                LatencySettings.GetVisualOffsetRelativeToAudio()));
        };
        acceptBtn.SetInputIcon(AcceptBtnInputAction);
        discardBtn.OnClicked += () => { Close(Result.CreateCanceled()); };
        discardBtn.SetInputIcon(DiscardBtnInputAction);

        hintsPanelController.CreateHint(Singleton<InputManager>.GetInstance().ActionsHandler.UI_Left, decreaseLString);
        hintsPanelController.CreateHint(Singleton<InputManager>.GetInstance().ActionsHandler.UI_Right,
            increaseLString);
        hintsPanelController.CreateHint(Singleton<InputManager>.GetInstance().ActionsHandler.UI_CalibrationInput,
            registerInputLString);

        // Navigation stays off until Open enables it, and Close turns it off again.
        settingsNavigation.Disable();
    }

    private void Update()
    {
        if (shown == true)
        {
            TimedEventsQueue queue = calibrationRoom.RhythmContext.TimedEventsQueue;
            // Drops the next event once the frame time is more than 0.5 past its target. It
            // removes at most one event per frame and does so only while shown.
            if (queue.NextEvent != null && calibrationRoom.RhythmContext.TimeContext.TimeAtFrameStart -
                queue.NextEvent.TimeRange.TargetTime > 0.5)
            {
                queue.RemoveEvent(queue.NextEvent);
            }
        }
    }

    public void OpenWithScreenManager(ScreenManager screenManager, InputsDispatcher inputsDispatcher,
        LatencySettings currentSettings, Action<Result> onClosed = null)
    {
        this.screenManager = screenManager;
        this.inputsDispatcher = inputsDispatcher;
        // Navigation inputs are initialised on every open, before Open subscribes the button
        // handlers.
        settingsNavigation.InitInputs(inputsDispatcher, this);
        Open(currentSettings, onClosed);

        // The stack behaviour's third callback closes the screen as canceled rather than only
        // hiding it.
        screenManager.PushScreen(this,
            new SimpleScreenStackBehaviour(Hide, Show, () => { Close(Result.CreateCanceled()); }), null);
    }

    private void Open(LatencySettings currentSettings, Action<Result> onClosed)
    {
        this.onClosed = onClosed;

        // An Open before Start runs Start's setup first, so the room, the sliders and the buttons
        // are ready.
        if (!started)
            Start();

        calibrationRoom.Player.ModelController.SetVirtualModel();
        calibrationRoom.Player.FX.DisableDirectionIndicator();
        calibrationRoom.Player.ActionsController.RegisterInactivitySource(characterInactivitySource);
        calibrationRoom.Player.Animations.SetupAnimations();

        calibrationRoom.gameObject.SetActive(true);
        Camera.main.GetComponent<MainCameraController>().DisableBackgrounds();

        settingsNavigation.Enable();

        // Only these two offsets are copied. The getters used below read back from the room's
        // settings, so the sliders show the caller's values.
        calibrationRoom.RhythmContext.LatencySettings.TimedEventsOffset = currentSettings.TimedEventsOffset;
        calibrationRoom.RhythmContext.LatencySettings.VisualOffsetRelativeToTimedEvents = currentSettings
            .VisualOffsetRelativeToTimedEvents;
        // The fields are seeded before SetAndApply, so any write-back triggered by a slider
        // carries this session's value for the other slider.
        inputCorrection = LatencySettings.GetInputCorrection();
        audioVideoOffset = LatencySettings.GetVisualOffsetRelativeToAudio();
        inputCorrectionSlider.SetAndApply(LatencySettings.GetInputCorrection());
        visualDelaySlider.SetAndApply(LatencySettings.GetVisualOffsetRelativeToAudio());

        PlayCalibrationSong();

        inputDelaysUI.Clear();

        Singleton<InputManager>.GetInstance().ActionsHandler.ActivateCalibrationLayer();

        // Subscribed on every Open and unsubscribed in Close, so each open and close pair leaves
        // no extra handler behind.
        inputsDispatcher.SubscribeToInputPerformed(this, RegisterBtnInputAction,
            RegisterBtnInputAction_Performed);
        inputsDispatcher.SubscribeToInputPerformed(this, AcceptBtnInputAction,
            AcceptBtnInputAction_Performed);
        inputsDispatcher.SubscribeToInputPerformed(this, DiscardBtnInputAction,
            DiscardBtnInputAction_Performed);

        Show();
    }

    private void Show()
    {
        shown = true;
        entryAnimation.Show();
        inputsDispatcher.StartContext(this);
    }

    private void Close(Result result)
    {
        Hide();
        // Hide runs first and removes the input context. The callback runs last, after the screen
        // is popped and unsubscribed, so it sees a fully closed screen.
        this.calibrationRoom.RhythmContext.MusicController.Stop();
        calibrationRoom.gameObject.SetActive(false);
        Camera.main.GetComponent<MainCameraController>().EnableBackgrounds();
        Singleton<InputManager>.GetInstance().ActionsHandler.DeactivateCalibrationLayer();
        this.settingsNavigation.Disable();

        screenManager.PopScreen(this);

        inputsDispatcher.UnsubscribeFromInputPerformed(this, RegisterBtnInputAction,
            RegisterBtnInputAction_Performed);
        inputsDispatcher.UnsubscribeFromInputPerformed(this, AcceptBtnInputAction,
            AcceptBtnInputAction_Performed);
        inputsDispatcher.UnsubscribeFromInputPerformed(this, DiscardBtnInputAction,
            DiscardBtnInputAction_Performed);

        onClosed?.Invoke(result);
    }

    private void Hide()
    {
        entryAnimation.Hide();
        inputsDispatcher.RemoveContext(this);
        shown = false;
    }

    private void RegisterBtnInputAction_Performed(ButtonInputContext ctx)
    {
        // Only gamepad presses become a click here; for other devices this handler does nothing.
        if (ctx.IsGamepad)
        {
            registerInputBtn.NotifyClicked();
        }
    }

    private void AcceptBtnInputAction_Performed(ButtonInputContext obj)
    {
        acceptBtn.NotifyClicked();
    }

    private void DiscardBtnInputAction_Performed(ButtonInputContext obj)
    {
        discardBtn.NotifyClicked();
    }

    private void PlayCalibrationSong()
    {
        // Because restart is set and fading is disabled, each call starts the song from the
        // beginning immediately.
        calibrationRoom.RhythmContext.MusicController.PlaySegmentedSong(calibrationSong, restart: true,
            new FadeableSegmentedSongPlayer.SongStartConfig()
            {
                FadeConfig = new FadeableSegmentedSongPlayer.FadeConfig() { Enabled = false }
            });
    }

    public class Result
    {
        public bool ConfirmedChanges { get; }
        public float InputCorrection { get; }
        public float AudioVideoOffset { get; }

        private Result(bool confirmedChanges, float inputCorrection, float audioVideoOffset)
        {
            ConfirmedChanges = confirmedChanges;
            InputCorrection = inputCorrection;
            AudioVideoOffset = audioVideoOffset;
        }

        public static Result CreateConfirmed(float inputCorrection, float audioVideoOffset)
        {
            return new Result(true, inputCorrection, audioVideoOffset);
        }

        public static Result CreateCanceled()
        {
            // Canceled results carry zeros, so the values mean something only when
            // ConfirmedChanges is true.
            return new Result(false, 0, 0);
        }
    }

    private void UpdateLatencySettingsData()
    {
        LatencySettingsUtils.UpdateData(
            LatencySettings, inputCorrection, audioVideoOffset);
    }
}
