/*
 * Serves as the gameplay HUD root. It hands out its widgets through read-only properties, binds
 * them to one player and rhythm context in Initialize, and mirrors the pause menu's show and hide
 * onto the demo-finished popup's interactivity. Instant show and hide of the whole HUD go through
 * one CanvasGroup's alpha and interactable flag. Partial hiding is done by hide requests on the
 * canvases initializer, keyed by a source object, for three sets: the HUD elements, the lower UI,
 * or every canvas but the pause menu's. Start subscribes to the objective event and the menu
 * callbacks, and OnDestroy removes those same handlers.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DG.Tweening;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utility;
using Utility.Events;
using MibeNo;
using MibeNo.MovementSystems;
using Random = UnityEngine.Random;

/// <summary>
/// Root of the gameplay HUD: wires player, rhythm and menu widgets and spreads hide requests across
/// the gameplay canvases.
/// </summary>
public class GameplayUI : MonoBehaviour
{
    /// <summary>
    /// Inspector-assigned references. Start and OnDestroy dereference objectiveChangedEvent and
    /// gameplayMenu without checks, so those two must be set.
    /// </summary>
    [SerializeField] private PlayerHealthUI playerHealthUI;
    [SerializeField] private PowerUI kickPowerUI;
    [SerializeField] private PowerUI shootPowerUI;
    [SerializeField] private PowerUI throwPowerUI;
    [SerializeField] private FlowUI flowUI;
    [SerializeField] private BarBeatVisualiser barBeatVisualiser;
    [SerializeField] private GameplayMenu gameplayMenu;
    [SerializeField] private DialogueUI dialogueUI;
    [SerializeField] private PopupManager tutorialPopupManager;
    [SerializeField] private PopupManager demoFinishedPopupManager;
    [SerializeField] private RectTransform objectiveUI;
    [SerializeField] private StringEvent objectiveChangedEvent;
    [SerializeField] private DamageOverlay damageOverlay;
    [SerializeField] private LowerUI lowerUI;
    [SerializeField] private MissInfoUI missInfoUI;
    [SerializeField] private ChapterSlideUI chapterSlideUI;

    [Space]
    [SerializeField] private TimingSlider timingSliderPrefab;
    /// <summary>
    /// SpawnTimingSlider parents every new slider under this transform.
    /// </summary>
    [SerializeField] private RectTransform timingSlidersParent;

    [SerializeField] private RectTransform fullScreenRect;
    [SerializeField] private RectTransform warningIndicatorsRect;

    [SerializeField] private ToastController toastController;
    [SerializeField] private DemoFinishedPopupCreator demoFinishedPopupCreator;

    [SerializeField] private CanvasGroup canvasGroup;

    [SerializeField] private DeathMenu deathMenu;

    [SerializeField] private GameplayUIController gameplayUIController;
    [SerializeField] private GameplayInputHints gameplayInputHints;
    [SerializeField] private GameplayKeychainsUI keychainsUI;
    [SerializeField] private MusicChangedUI musicChangedUI;
    [SerializeField] private CinematicBars cinematicBars;
    [SerializeField] private BossStatusUI bossStatusUI;
    [SerializeField] private BossQteRhythmMemoUI bossQteRhythmMemoUI;
    [SerializeField] private TriangleCutUI triangleCutUI;
    [SerializeField] private FadeCutUI fadeCutUI;
    [SerializeField] private ReportersFlashOverlay reportersFlashOverlay;
    [SerializeField] private GameplayKeychainUnlockUI keychainUnlockUI;
    [SerializeField] private GameplayChallengeAvailableUI challengeUnlockUI;
    [SerializeField] private GameplayChallengeFailedUI challengeFailedUI;
    [SerializeField] private GameplayCanvasesInitializer gameplayCanvasesInitializer;

    /// <summary>
    /// hudElements names the objects whose canvases the HUD hide requests target, resolved to
    /// canvases on every register or unregister call.
    /// </summary>
    [Space]
    [SerializeField] private List<GameObject> hudElements;

    /// <summary>
    /// Holds only the latest popup from ShowDemoFinishedPopup and stays null until then, so the
    /// menu show and hide handlers do nothing before a popup exists.
    /// </summary>
    private IPopup demoFinishedPopup;

    /// <summary>
    /// Each property returns the serialized field itself, so callers act on the same scene objects
    /// this class uses.
    /// </summary>
    public PlayerHealthUI PlayerHealthUI => playerHealthUI;
    public GameplayMenu GameplayMenu => gameplayMenu;
    public DialogueUI DialogueUI => dialogueUI;
    public PopupManager TutorialPopupManager => tutorialPopupManager;
    public PopupManager DemoFinishedPopupManager => demoFinishedPopupManager;
    public LowerUI LowerUI => lowerUI;
    public RectTransform FullScreenRect => fullScreenRect;
    public RectTransform WarningIndicatorsRect => warningIndicatorsRect;
    public ToastController ToastController => toastController;
    public DemoFinishedPopupCreator DemoFinishedPopupCreator => demoFinishedPopupCreator;
    public DeathMenu DeathMenu => deathMenu;
    public GameplayUIController GameplayUIController => gameplayUIController;
    public GameplayInputHints GameplayInputHints => gameplayInputHints;
    public MusicChangedUI MusicChangedUI => musicChangedUI;
    public CinematicBars CinematicBars => cinematicBars;
    public BossStatusUI BossStatusUI => bossStatusUI;
    public BossQteRhythmMemoUI BossQteRhythmMemoUI => bossQteRhythmMemoUI;
    public ChapterSlideUI ChapterSlideUI => chapterSlideUI;
    public TriangleCutUI TriangleCutUI => triangleCutUI;
    public FadeCutUI FadeCutUI => fadeCutUI;
    public ReportersFlashOverlay ReportersFlashOverlay => reportersFlashOverlay;
    public GameplayKeychainUnlockUI KeychainUnlockUI => keychainUnlockUI;
    public GameplayChallengeAvailableUI ChallengeUnlockUI => challengeUnlockUI;
    public GameplayChallengeFailedUI ChallengeFailedUI => challengeFailedUI;
    public RectTransform TimingSlidersParent => timingSlidersParent;


    private void Start()
    {
        objectiveChangedEvent.OnEventRaised += DisplayObjectiveChange;

        // OnShow and OnHide are Action properties with setters, so += stores a combined delegate;
        // any later plain assignment to them would drop these handlers.
        gameplayMenu.OnShow += OnGameplayMenuShow;
        gameplayMenu.OnHide += OnGameplayMenuHide;
    }

    private void OnDestroy()
    {
        // Removing by the same method groups works because each delegate has this instance as its
        // target and an equal method.
        objectiveChangedEvent.OnEventRaised -= DisplayObjectiveChange;

        gameplayMenu.OnShow -= OnGameplayMenuShow;
        gameplayMenu.OnHide -= OnGameplayMenuHide;
    }

    /// <summary>
    /// The demo-finished popup is made non-interactive while the pause menu is up so the two do not
    /// both take input.
    /// </summary>
    private void OnGameplayMenuHide()
    {
        demoFinishedPopup?.SetInteractable(true);
    }

    private void OnGameplayMenuShow()
    {
        demoFinishedPopup?.SetInteractable(false);
    }

    private void DisplayObjectiveChange(string objectiveText)
    {
    }

    /// <summary>
    /// Health is read through delegates, so the widget always shows the entity's current values and
    /// can subscribe and unsubscribe itself.
    /// </summary>
    public void BindPlayerHealth(Player player)
    {
        // Each lambda captures the player and reads player.Entity when it is called, not when it
        // is bound.
        playerHealthUI.SetPlayerBehaviour(new PlayerHealthUI.PlayerBehaviour(
            () => player.Entity.MaxHealth,
            () => player.Entity.CurrentHealth,
            a => player.Entity.OnHealthChange += a,
            a => player.Entity.OnHealthChange -= a,
            a => player.Entity.OnMaxHealthChange += a,
            a => player.Entity.OnMaxHealthChange -= a));
    }

    /// <summary>
    /// Call once per player; the off-beat handler is added with += and never removed here, so
    /// repeated calls stack subscriptions.
    /// </summary>
    public void Initialize(Player player, RythmContext rythmContext)
    {
        BindPlayerHealth(player);
        // All three power widgets share the player's Flow. Each gets its own power value and the
        // matching in-game input action from the InputManager singleton.
        kickPowerUI.SetPower(player.Flow, player.KickPower,
            InputManager.GetInstance().ActionsHandler.InGame_Kick);
        shootPowerUI.SetPower(player.Flow, player.ShootPower,
            InputManager.GetInstance().ActionsHandler.InGame_Shoot);
        throwPowerUI.SetPower(player.Flow, player.ThrowPower, 
            InputManager.GetInstance().ActionsHandler.InGame_Throw);
        flowUI.SetFlow(player.Flow);
        // The visualiser needs both the beat actions manager and the whole context, set by two
        // separate calls.
        barBeatVisualiser.SetBeatActionsManager(rythmContext.BeatActionsManager);
        barBeatVisualiser.SetRhythmContext(rythmContext);
        dialogueUI.Init();
        damageOverlay.Init(player);
        lowerUI.Init(rythmContext);
        missInfoUI.Init(rythmContext);
        // Miss timing is shown positioned against the player's transform.
        missInfoUI.SetTarget(player.transform);
        player.PlayerInteractions.OnOffBeatInteraction += missInfoUI.ShowTiming;

        // GameplayMenu.Init returns early after its first run, so a later Initialize with another
        // context leaves the menu screens on the first one.
        gameplayMenu.Init(rythmContext);

        // Both widgets start hidden without animation after binding, so any later showing must go
        // through their own show calls.
        lowerUI.HideInstant();
        keychainsUI.HideInstant();
    }

    public TimingSlider SpawnTimingSlider()
    {
        // Instantiate with a parent returns a new clone each call; the caller owns it and must
        // destroy it.
        return Instantiate(timingSliderPrefab, timingSlidersParent);
    }


    public void ShowInstant()
    {
        // Alpha and interactable change together, so a hidden HUD also stops taking input through
        // this group.
        canvasGroup.interactable = true;
        canvasGroup.alpha = 1;
    }

    public void HideInstant()
    {
        canvasGroup.interactable = false;
        canvasGroup.alpha = 0;
    }

    /// <summary>
    /// Only exactly 1 counts as visible, so a partly faded canvas reports hidden.
    /// </summary>
    public bool IsVisible()
    {
        // Exact float equality: an alpha of 0.999 mid-fade reports false.
        return canvasGroup.alpha == 1;
    }

    /// <summary>
    /// Any alpha below 1 is shown fully; 1 hides, giving a two-state toggle.
    /// </summary>
    public void ToggleVisiblity()
    {
        // For example, alpha 0.4 becomes 1 and the group turns interactable, while alpha 1 drops
        // straight to 0.
        if (canvasGroup.alpha < 1)
        {
            ShowInstant();
        }
        else
        {
            HideInstant();
        }
    }


    /// <summary>
    /// If the pause menu is already open when the popup appears, it starts non-interactive;
    /// OnGameplayMenuHide enables it later.
    /// </summary>
    public void ShowDemoFinishedPopup(Action onClose)
    {
        // Overwrites the stored reference, so an earlier popup stops receiving interactivity
        // changes from the menu handlers.
        demoFinishedPopup = DemoFinishedPopupCreator.CreatePopup(onClose);
        DemoFinishedPopupManager.ShowPopup(demoFinishedPopup, GameplayManager.GetInstance().InputsDispatcher);

        // Checked after ShowPopup, so the popup briefly starts interactive before being disabled
        // when the menu is up.
        if (gameplayMenu.Shown)
        {
            demoFinishedPopup.SetInteractable(false);
        }
    }

    /// <summary>
    /// Hide requests are keyed by source object; each call must be matched with the unregister call
    /// using the same source. HUD elements without a canvas are skipped.
    /// </summary>
    public void RegisterHudHideRequest(object requestSource)
    {
        // The LINQ query is lazy; GetCanvas runs for each element only as the foreach walks it.
        var hudCanvases = hudElements
            .Select(x => gameplayCanvasesInitializer.GetCanvas(x))
            .Where(x => x != null);

        foreach (var canvas in hudCanvases)
        {
            // Each canvas receives the same source object, which is the key the matching
            // unregister call must pass.
            gameplayCanvasesInitializer.RegisterCanvasHideRequest(canvas, requestSource);
        }
    }

    public void UnregisterHudHideRequest(object requestSource)
    {
        // Canvases are looked up again rather than stored, so changes to hudElements or the canvas
        // mapping between register and unregister change which canvases are released.
        var hudCanvases = hudElements
            .Select(x => gameplayCanvasesInitializer.GetCanvas(x))
            .Where(x => x != null);

        foreach (var canvas in hudCanvases)
        {
            gameplayCanvasesInitializer.UnregisterCanvasHideRequest(canvas, requestSource);
        }
    }

    public void RegisterLowerUIHideRequest(object requestSource)
    {
        // Unlike the HUD lists, the lower UI canvas is used without a null filter.
        gameplayCanvasesInitializer.RegisterCanvasHideRequest(
            gameplayCanvasesInitializer.GetCanvas(lowerUI.gameObject), requestSource);
    }

    public void UnregisterLowerUIHideRequest(object requestSource)
    {
        gameplayCanvasesInitializer.UnregisterCanvasHideRequest(
            gameplayCanvasesInitializer.GetCanvas(lowerUI.gameObject), requestSource);
    }

    /// <summary>
    /// The pause menu canvas is excluded so the player can still pause while everything else is
    /// hidden.
    /// </summary>
    public void RegisterAllUIHideRequest(object requestSource)
    {
        // The canvas set is read from the initializer on each call, so canvases added after
        // registering are not covered by this request.
        var canvases = gameplayCanvasesInitializer.GetAllCanvases()
            .Except(gameplayCanvasesInitializer.GetCanvas(gameplayMenu.gameObject));

        foreach (var canvas in canvases)
        {
            gameplayCanvasesInitializer.RegisterCanvasHideRequest(canvas, requestSource);
        }
    }

    public void UnregisterAllUIHideRequest(object requestSource)
    {
        // Recomputed the same way as in RegisterAllUIHideRequest, so it releases this source from
        // the canvases present now.
        var canvases = gameplayCanvasesInitializer.GetAllCanvases()
            .Except(gameplayCanvasesInitializer.GetCanvas(gameplayMenu.gameObject));

        foreach (var canvas in canvases)
        {
            gameplayCanvasesInitializer.UnregisterCanvasHideRequest(canvas, requestSource);
        }
    }
}
