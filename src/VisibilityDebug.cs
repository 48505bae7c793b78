/*
 * Debug panel that the DebugUIManager opens and closes through Show and Hide, and which CanShow
 * allows only while a GameplayManager exists. Its toggles and public Set methods change nothing
 * locally: each one registers or unregisters this panel, or one of its token objects, as a hide
 * request or global deactivator in another system, so the on or off state lives in those systems.
 * A call that hides or disables something is undone only by the matching call with the opposite
 * value. Tutorials and dialogues are the exception and write straight to GlobalSettings. OnDestroy
 * releases the global deactivators.
 */
using MibeNo;
using MibeNo.Utility;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Debug panel for hiding gameplay layers and switching systems off, used to produce clean
/// captures.
/// </summary>
public class VisibilityDebug : MonoBehaviour, DebugUIManager.IScreen
{
    [SerializeField] private GameObject content;
    [SerializeField] private FieldPool<Button> levelButtonsPool;

    /// <summary>
    /// Only these two toggles are read back from GlobalSettings in Start; the four below always
    /// start on and get listeners there.
    /// </summary>
    [SerializeField] private Toggle tutorialsEnabledToggle;
    [SerializeField] private Toggle dialoguesEnabledToggle;
    [SerializeField] private Toggle enivoronmentPulsingToggle;
    [SerializeField] private Toggle hazardsPulsingToggle;
    [SerializeField] private Toggle levelExitsToggle;
    [SerializeField] private Toggle interactablesToggle;
    [SerializeField] private Button hidePlayerButton;

    /// <summary>
    /// Separate token objects give each UI layer its own hide request, so clearing one never clears
    /// another.
    /// </summary>
    private object hudHideRequestSource = new();
    private object lowerUIHideRequestSource = new();
    private object allUIHideRequestSource = new();

    /// <summary>
    /// Created in Awake, then enabled and disabled together with this component.
    /// </summary>
    private InputMaster inputMaster;
    private LevelsManager levelsManager;
    private LevelsPlayer levelsPlayer;


    /// <summary>
    /// OnEnable can run before Awake only if the order changes; inputMaster is created in Awake, so
    /// Enable must stay after it.
    /// </summary>
    private void OnEnable()
    {
        inputMaster.Enable();
    }

    private void OnDisable()
    {
        inputMaster.Disable();
    }

    private void Awake()
    {
        inputMaster = new InputMaster();
        // Passing true lets FindObjectOfType also return inactive objects, so these lookups work
        // even when the objects start disabled.
        levelsManager = FindObjectOfType<LevelsManager>(true);
        levelsPlayer = FindObjectOfType<LevelsPlayer>(true);
        levelButtonsPool.Init();
    }

    private void Start()
    {
        // Hiding first makes the panel start closed, whatever active state content was saved with.
        Hide();
        // The null-conditional call means that, with no DebugUIManager in the scene, the panel is
        // never registered and stays hidden.
        Singleton<DebugUIManager>.Instance?.RegisterScreen(this, DebugUIManager.InteractiveDebugGroup);

        foreach (DebugUIToggle toggle in content.GetComponentsInChildren<DebugUIToggle>())
        {
            toggle.Configure();
        }

        // SetIsOnWithoutNotify does not raise onValueChanged, so syncing the starting state never
        // runs a setter.
        tutorialsEnabledToggle.SetIsOnWithoutNotify(GlobalSettings.TutorialsEnabled);
        dialoguesEnabledToggle.SetIsOnWithoutNotify(GlobalSettings.DialoguesEnabled);

        // The pulsing, exit and interactable toggles start on because this panel holds no
        // deactivator yet.
        enivoronmentPulsingToggle.SetIsOnWithoutNotify(true);
        // From here on, turning the toggle off registers this panel as a deactivator and turning
        // it on removes it.
        enivoronmentPulsingToggle.onValueChanged.AddListener(SetEnvironmentPulsing);

        hazardsPulsingToggle.SetIsOnWithoutNotify(true);
        hazardsPulsingToggle.onValueChanged.AddListener(SetHazardsPulsing);

        levelExitsToggle.SetIsOnWithoutNotify(true);
        levelExitsToggle.onValueChanged.AddListener(SetLevelExitsEnabled);

        interactablesToggle.SetIsOnWithoutNotify(true);
        interactablesToggle.onValueChanged.AddListener(SetInteractablesEnabled);

        // The despawn is instant, and this panel has no control that brings the player back.
        hidePlayerButton.onClick.AddListener(() => { GameplayManager.Instance.Player.FX.DespawnInstant(); });
    }

    private void OnDestroy()
    {
        Singleton<DebugUIManager>.Instance?.UnregisterScreen(this);

        // Every global deactivator this object may have registered is released, so a destroyed
        // panel never leaves systems switched off.
        PulseScaleToBeat.UnregisterGlobalDeactivator(this);
        KickHazardBehaviour.UnregisterGlobalDeactivator(this);
        RailingHazard.UnregisterGlobalDeactivator(this);
        LevelExit.UnregisterGlobalDeactivator(this);
        InteractableEnvironment.UnregisterGlobalDeactivator(this);
    }

    public bool CanShow()
    {
        // Searches the scene on each call instead of reading the singleton, so the panel can open
        // only while a GameplayManager object is present.
        return FindObjectOfType<GameplayManager>() != null;
    }

    public void Show()
    {
        content.gameObject.SetActive(true);
    }

    public void Hide()
    {
        content.gameObject.SetActive(false);
    }



    /// <summary>
    /// Two separate hide requests are changed together: the heavy attack's indicators, and the FX
    /// ground indicators of the player and of every enemy.
    /// </summary>
    public void SetGroundIndicatorsVisibility(bool visible)
    {
        GameplayManager gameplayManager = GameplayManager.Instance;
        CombatManager combatManager = gameplayManager.CombatManager;

        // Hide requests are keyed on this object, so calling with the same value twice has no
        // further effect.
        if (visible)
        {
            gameplayManager.Player.HeavyAttack.UnregisterHideIndicatorsRequest(this);
        }
        else
        {
            gameplayManager.Player.HeavyAttack.RegisterHideIndicatorsRequest(this);
        }

        if (visible)
        {
            gameplayManager.Player.FX.UnregisterGroundIndicatorsHideRequest(this);

            foreach (EnemyController enemy in combatManager.EnemySpawner.GetSpawnedEnemies())
            {
                enemy.FX.UnregisterGroundIndicatorsHideRequest(this);
            }

            // Removing the config action stops the request being added to enemies spawned later;
            // enemies that are alive now were released by the loop above.
            combatManager.EnemySpawner.UnregisterConfigAction(ConfigEnemyGroundIndicators);
        }
        else
        {
            gameplayManager.Player.FX.RegisterGroundIndicatorsHideRequest(this);

            foreach (EnemyController enemy in combatManager.EnemySpawner.GetSpawnedEnemies())
            {
                enemy.FX.RegisterGroundIndicatorsHideRequest(this);
            }

            // Enemies spawned later get their indicators hidden through the spawner's config
            // action, not only the ones alive now.
            combatManager.EnemySpawner.RegisterConfigAction(ConfigEnemyGroundIndicators);
        }
    }

    /// <summary>
    /// While it is registered, the spawner passes it each enemy it spawns. The request uses the
    /// same key as the loops above, so a later call with true releases it on enemies still listed
    /// as spawned.
    /// </summary>
    private void ConfigEnemyGroundIndicators(EnemyController enemy)
    {
        enemy.FX.RegisterGroundIndicatorsHideRequest(this);
    }



    /// <summary>
    /// Only the player's direction indicator is affected; no enemy indicators are changed here.
    /// </summary>
    public void SetDirectionIndicatorVisibility(bool visible)
    {
        GameplayManager gameplayManager = GameplayManager.Instance;

        if (visible)
        {
            gameplayManager.Player.FX.UnregisterDirectionIndicatorHideRequest(this);
        }
        else
        {
            gameplayManager.Player.FX.RegisterDirectionIndicatorHideRequest(this);
        }
    }

    public void SetCombatUIVisibility(bool visible)
    {
        // Only alpha is changed: the layers stay active and still receive updates and raycasts.
        GameplayManager.Instance.GameplayUI.FullScreenRect.GetComponent<CanvasGroup>().alpha = visible ? 1 : 0;
        GameplayManager.Instance.GameplayUI.WarningIndicatorsRect.GetComponent<CanvasGroup>().alpha = visible ? 1 : 0;
        GameplayManager.Instance.GameplayUI.TimingSlidersParent.GetComponent<CanvasGroup>().alpha = visible ? 1 : 0;
    }

    /// <summary>
    /// Showing the HUD withdraws only the HUD token; a request from SetAllUIVisibility uses its own
    /// token and stays registered.
    /// </summary>
    public void SetHudVisibility(bool visible)
    {
        if (visible)
        {
            GameplayManager.Instance.GameplayUI.UnregisterHudHideRequest(hudHideRequestSource);
        }
        else
        {
            GameplayManager.Instance.GameplayUI.RegisterHudHideRequest(hudHideRequestSource);
        }
    }

    public void SetLowerUIVisibility(bool visible)
    {
        if (visible)
        {
            GameplayManager.Instance.GameplayUI.UnregisterLowerUIHideRequest(lowerUIHideRequestSource);
        }
        else
        {
            GameplayManager.Instance.GameplayUI.RegisterLowerUIHideRequest(lowerUIHideRequestSource);
        }
    }

    public void SetAllUIVisibility(bool visible)
    {
        if (visible)
        {
            GameplayManager.Instance.GameplayUI.UnregisterAllUIHideRequest(allUIHideRequestSource);
        }
        else
        {
            GameplayManager.Instance.GameplayUI.RegisterAllUIHideRequest(allUIHideRequestSource);
        }
    }



    /// <summary>
    /// Writes the setting directly, with no request to withdraw, so the last call wins; Start read
    /// the toggle's starting state from this same value.
    /// </summary>
    public void SetTutorialsEnabled(bool enabled)
    {
        GlobalSettings.TutorialsEnabled = enabled;
    }

    public void SetDialoguesEnabled(bool enabled)
    {
        GlobalSettings.DialoguesEnabled = enabled;
    }

    /// <summary>
    /// This panel is the deactivator key, which is why OnDestroy can release it with the same key.
    /// </summary>
    public void SetEnvironmentPulsing(bool enabled)
    {
        if (enabled)
        {
            PulseScaleToBeat.UnregisterGlobalDeactivator(this);
        }
        else
        {
            PulseScaleToBeat.RegisterGlobalDeactivator(this);
        }
    }

    /// <summary>
    /// Passing true removes this panel's deactivator from both hazard types, even if only one of
    /// them had it.
    /// </summary>
    public void SetHazardsPulsing(bool enabled)
    {
        // Both hazard types are switched together so hazard pulsing stays consistent.
        if (enabled)
        {
            KickHazardBehaviour.UnregisterGlobalDeactivator(this);
            RailingHazard.UnregisterGlobalDeactivator(this);
        }
        else
        {
            KickHazardBehaviour.RegisterGlobalDeactivator(this);
            RailingHazard.RegisterGlobalDeactivator(this);
        }
    }

    /// <summary>
    /// Registering this panel twice and then unregistering it depends on how LevelExit keys its
    /// deactivators, so calls are best kept paired.
    /// </summary>
    public void SetLevelExitsEnabled(bool enabled)
    {
        if (enabled)
        {
            LevelExit.UnregisterGlobalDeactivator(this);
        }
        else
        {
            LevelExit.RegisterGlobalDeactivator(this);
        }
    }

    public void SetInteractablesEnabled(bool enabled)
    {
        if (enabled)
        {
            InteractableEnvironment.UnregisterGlobalDeactivator(this);
        }
        else
        {
            InteractableEnvironment.RegisterGlobalDeactivator(this);
        }
    }
}
