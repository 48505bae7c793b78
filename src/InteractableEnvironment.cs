/*
 * An interactable scene object whose visuals and colliders are handled by a separate
 * InteractableEnvironmentBehaviour. Whether it can be used is resolved from its own active flag
 * plus two deactivator sets, one per object and one static set shared by every registered
 * instance, and each change pushes the result to the behaviour. Interact runs a before-event, an
 * optional dialogue, and then a finish step that applies deactivation or hiding. Named profiles
 * can swap the dialogue, the finish event and the arrow highlight; requests are queued and applied
 * from Update or when a dialogue ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using MibeNo.Dialogues;
using UnityEngine;
using UnityEngine.Localization;

public class InteractableEnvironment : InteractableObject
{
    [Header("Initial state")]
    [SerializeField] private bool active = true;
    [SerializeField] private bool hideOnStart = false;

    [Header("Appearance")]
    [SerializeField] private bool showPinpointArrow = false;
    [SerializeField] private Vector3 pinpointArrowOffset = new Vector3(0f, 1.0f, 0f);

    [Header("Dialogue config")]
    [SerializeField] private DialogueDefinition dialogue = null;
    [SerializeField] private bool deactivateAfterDialogue = true;
    [SerializeField] private bool hideAfterDialogue = false;
    [SerializeField] private LevelCustomEvent onBeforeDialogueEvent = new LevelCustomEvent();
    [SerializeField] private LevelCustomEvent onDialogueFinishedEvent = new LevelCustomEvent();
    [SerializeField] private LocalizedString customInteractHintText = null;
    [SerializeField] private Vector3 hintWorldOffset = new Vector3(0f, 2f, 0f);

    [Space(3f)]
    [SerializeField] private Profile[] customProfiles = null;

    protected const string LogicFoldoutName = "Logic";
    [SerializeField] private InteractableEnvironmentBehaviour behaviour = null;

    /// <summary>
    /// Holds every instance that had a behaviour at Awake, so global deactivator changes can reach
    /// it; 400 is only the initial capacity.
    /// </summary>
    private static HashSet<InteractableEnvironment> allInteractables = new HashSet<InteractableEnvironment>(400);

    /// <summary>
    /// Any object can act as a key; the set ignores duplicate registrations, so one Unregister call
    /// clears a key however often it was registered.
    /// </summary>
    protected HashSet<object> deactivators = new HashSet<object>();
    private static HashSet<object> globalDeactivators = new HashSet<object>();

    public LocalizedString CustomInteractHintText => customInteractHintText;
    public Vector3 HintWorldOffset => hintWorldOffset;

    public event System.Action OnInteracted;

    /// <summary>
    /// All three conditions must hold; for example, active true with one global deactivator
    /// registered resolves to false for every instance.
    /// </summary>
    private bool ResolvedActive => active && deactivators.Count == 0 && globalDeactivators.Count == 0;

    private Profile requestedCustomProfile = null;

    /// <summary>
    /// Set by Hide and Show, so a Hide or Show that ran before Awake takes precedence over
    /// hideOnStart.
    /// </summary>
    protected bool visibilitySetExternally = false;

    private void Awake()
    {
        if (behaviour == null)
        {
            // Without a behaviour the object is switched off and never registered, so global
            // changes skip it.
            gameObject.SetActive(false);
        }
        else
        {
            allInteractables.Add(this);
            behaviour.SetupInteractable(this);
            if (!visibilitySetExternally && hideOnStart)
            {
                Hide();
            }
        }
    }

    protected virtual void Start()
    {
        UpdateBehaviourState();
    }

    private void OnDestroy()
    {
        allInteractables.Remove(this);
        onBeforeDialogueEvent = null;
        onDialogueFinishedEvent = null;
    }

    private void Update()
    {
        EvaluateProfileRequest();
    }

    private void OnDrawGizmos()
    {
        if (behaviour != null)
        {
            // Passes the serialized flag rather than the resolved state, so deactivators do not
            // change the gizmo.
            behaviour.DrawColliderGizmos(active);
        }
        onDialogueFinishedEvent.DrawConnectionsGizmos(transform.position);
    }

    public override void Interact()
    {
        if (!ResolvedActive)
        {
            return;
        }

        // Stays marked in progress until the finish step clears it.
        behaviour.SetInProgress(true);

        // Level-exit and signal requests raised by the event are routed back through the two
        // handlers below.
        onBeforeDialogueEvent?.Perform(OnLevelExitRequested, OnSignalSendRequested);
        if (dialogue != null)
        {
            Singleton<GameplayManager>.GetInstance().DialogueManager.ShowDialogue(dialogue.CreateDialogue(), OnDialogueFinished);
        }
        else
        {
            // Without a dialogue the finish step runs at once, so it has completed before
            // OnInteracted fires.
            OnDialogueFinished();
        }
        OnInteracted?.Invoke();

        void OnDialogueFinished()
        {
            behaviour.SetInProgress(false);

            onDialogueFinishedEvent.Perform(OnLevelExitRequested, OnSignalSendRequested);

            // A profile requested during the dialogue is applied here, before deactivation or
            // hiding, instead of waiting for Update.
            EvaluateProfileRequest();
            if (deactivateAfterDialogue)
            {
                Deactivate();
            }

            if (hideAfterDialogue)
            {
                Hide();
            }
        }
    }

    private void OnLevelExitRequested()
    {
        // Only a level found on this object or one of its parents receives the request; otherwise
        // nothing happens.
        IExitableLevel exitableLevel = GetComponentInParent<IExitableLevel>();
        if (exitableLevel != null)
        {
            exitableLevel.RequestExit(Vector3.down);
        }
    }

    private void OnSignalSendRequested(string signal)
    {
        Singleton<GameplayManager>.GetInstance().SendSignal(signal);
    }

    public override void ShowInteractable(bool interactable)
    {
        behaviour.ShowInteractable(interactable);
    }

    public void SetHintWorldOffset(Vector3 worldOffset)
    {
        hintWorldOffset = worldOffset;
    }

    public override void Activate()
    {
        active = true;
        UpdateBehaviourState();
    }

    public override void Deactivate()
    {
        active = false;
        UpdateBehaviourState();
    }

    public void RegisterDeactivator(object deactivator)
    {
        deactivators.Add(deactivator);
        UpdateBehaviourState();
    }

    public void UnregisterDeactivator(object deactivator)
    {
        deactivators.Remove(deactivator);
        UpdateBehaviourState();
    }

    public static void RegisterGlobalDeactivator(object deactivator)
    {
        globalDeactivators.Add(deactivator);
        foreach (var interactable in allInteractables)
        {
            interactable.UpdateBehaviourState();
        }
    }

    public static void UnregisterGlobalDeactivator(object deactivator)
    {
        globalDeactivators.Remove(deactivator);
        foreach (var interactable in allInteractables)
        {
            interactable.UpdateBehaviourState();
        }
    }

    public override void Hide()
    {
        visibilitySetExternally = true;
        gameObject.SetActive(false);
    }

    public override void Show()
    {
        visibilitySetExternally = true;
        gameObject.SetActive(true);
        // Hide does not refresh the behaviour, but Show does, since the resolved state may have
        // changed while the object was hidden.
        UpdateBehaviourState();
    }

    private void UpdateBehaviourState()
    {
        // With no behaviour, every state change does nothing.
        if (behaviour == null)
        {
            return;
        }

        // The arrow offset and visibility are reapplied on every refresh, which is how profile
        // changes take effect.
        behaviour.SetPinpointArrowOffset(pinpointArrowOffset);
        behaviour.SetPinpointArrowVisible(showPinpointArrow);

        if (ResolvedActive)
        {
            behaviour.Activate();
        }
        else
        {
            behaviour.Deactivate();
        }
    }

    public override void SetAsObjective(LocalizedString objectiveMessageLString)
    {
        GameplayManager gameplayManager = Singleton<GameplayManager>.GetInstance();
        // This local shadows the behaviour field; it is the objective logic, built from the
        // message, the gameplay UI and this object.
        InteractObjectiveBehaviour behaviour = new InteractObjectiveBehaviour(objectiveMessageLString, gameplayManager.GameplayUI, this);
        gameplayManager.ObjectiveManager.SetObjective(new Objective(behaviour));
    }

    public void SetBehaviour(InteractableEnvironmentBehaviour behaviour)
    {
        // Only stores the reference: SetupInteractable runs only in Awake, and the state is not
        // refreshed here.
        this.behaviour = behaviour;
    }

    public override void SetProfile(string profileName)
    {
        // A later request before evaluation replaces an earlier one; an unknown name logs an error
        // and leaves any pending request unchanged.
        Profile targetProfile = System.Array.Find(customProfiles, x => x.ProfileName == profileName);
        if (targetProfile == null)
        {
            Debug.LogError(name + " doesn't have profile named: '" + profileName + "'");
            return;
        }

        requestedCustomProfile = targetProfile;
    }

    private void EvaluateProfileRequest()
    {
        // Update does not run while the GameObject is inactive, so a hidden object keeps its
        // request until it is shown again.
        if (requestedCustomProfile != null)
        {
            // The dialogue and finish event are replaced even when the profile leaves them null;
            // the arrow highlight changes only if the profile opts in.
            dialogue = requestedCustomProfile.Dialogue;
            onDialogueFinishedEvent = requestedCustomProfile.OnDialogueFinishedEvent;

            if (requestedCustomProfile.ConfigurePinpointArrow)
            {
                showPinpointArrow = requestedCustomProfile.HighlightPinpointArrow;
            }

            UpdateBehaviourState();
            requestedCustomProfile = null;
        }
    }

    /// <summary>
    /// A serialized preset that SetProfile selects by name.
    /// </summary>
    [Serializable]
    private class Profile
    {
        [SerializeField] private string profileName = null;
        [SerializeField] private DialogueDefinition dialogue = null;
        [SerializeField] private LevelCustomEvent onDialogueFinishedEvent = null;
        [SerializeField] private bool configurePinpointArrow = false;
        [SerializeField] private bool highlightPinpointArrow = false;

        public string ProfileName => profileName;
        public DialogueDefinition Dialogue => dialogue;
        public LevelCustomEvent OnDialogueFinishedEvent => onDialogueFinishedEvent;
        public bool ConfigurePinpointArrow => configurePinpointArrow;
        public bool HighlightPinpointArrow => highlightPinpointArrow;
    }
}
