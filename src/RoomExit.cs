/*
 * Makes an interactable room exit that moves the player to a linked exit through the rooms
 * controller. An optional dialogue can run before the move and another after it, with level custom
 * events fired at each stage. The input hint and the floor mark follow three flags: active,
 * interactable and in progress. Named profiles can swap the exit's dialogues and events; a
 * requested profile is applied on the next Update or at set points of the exit sequence. The
 * cutscene delays block player input by registering an inactivity source until their tween
 * finishes or is killed.
 */
using System;
using DG.Tweening;
using MibeNo.Audio;
using MibeNo.Dialogues;
using UnityEngine;
using UnityEngine.Localization;
using MibeNo;
using MibeNo.MovementSystems;

public class RoomExit : MonoBehaviour, IInteractable
{
    [Header("Configuration")]
    [SerializeField] private bool active = true;

    [SerializeField] private RoomExit targetExit;
    [Space]
    [SerializeField] private bool deactivateTargetExitAfterUsing;
    
    [SerializeField] private DialogueDefinition onBeforeExitDialogue;
    [SerializeField] private DialogueDefinition onAfterExitDialogue;

    [SerializeField] private LevelCustomEvent onBeforeExitDialoguePerformed;
    [SerializeField] private LevelCustomEvent onExitPerformed;
    [SerializeField] private LevelCustomEvent onAfterExitDialoguePerformed;

    [Header("Appearance")]
    [SerializeField] private LocalizedString defaultHintLString;
    [SerializeField] private Vector3 hintWorldOffset = new(0, 2f, 0);

    [SerializeField] private Collider triggerArea;
    [SerializeField] private CasualLevelRoom room;
    [SerializeField] private RoomsController roomsController;
    [SerializeField] private ExitFloorMark floorMark;
    
    [Header("Advanced")]
    [SerializeField] private Profile[] customProfiles;
    
    private const string LogicFoldoutName = "Logic";

    private TriggerBasedInteractableBehaviour triggerBehaviour;
    private InteractableHintModule interactableHintModule;
    private CharacterActionsController.InactivitySource characterInactivitySource = new("room exit");

    /// <summary>
    /// Set from outside through ShowInteractable and combined with active and inProgress to decide
    /// whether the hint shows.
    /// </summary>
    private bool interactable;
    /// <summary>
    /// True from Interact until the move is done, which keeps the hint hidden during the
    /// before-exit dialogue.
    /// </summary>
    private bool inProgress;

    private TweenTracker tweenTracker = new();
    
    /// <summary>
    /// Pending profile. It is applied and then cleared by EvaluateProfileRequest.
    /// </summary>
    private Profile requestedCustomProfile = null;

    public CasualLevelRoom Room => room;
    public Vector3 Position => transform.position;

    public event Action OnInteract;

    private void Awake()
    {
        // The trigger registers this exit as an area interactable. It must exist before Start,
        // because Activate and Deactivate use it.
        triggerBehaviour = new TriggerBasedInteractableBehaviour(triggerArea, this, TriggerBasedInteractableBehaviour.InteractableType.Area);
        triggerBehaviour.Setup();

        interactableHintModule = new InteractableHintModule(gameObject, defaultHintLString,
            () =>
            {
                return hintWorldOffset;
            },
            () =>
            {
                return null;
            }
            );
    }

    private void Start()
    {
        // Applies the serialized active flag, so the trigger and the visuals match the inspector
        // state.
        if (active)
        {
            Activate();
        }
        else
        {
            Deactivate();
        }
    }

    private void Update()
    {
        EvaluateProfileRequest();
    }

    private void OnDestroy()
    {
        tweenTracker.KillTrackedTweens(false);
        interactableHintModule?.HideInputHint();
    }

    public void SetRoom(CasualLevelRoom room)
    {
        this.room = room;
    }

    public void SetRoomsController(RoomsController roomsController)
    {
        this.roomsController = roomsController;
    }

    public void Activate()
    {
        active = true;

        triggerBehaviour.Activate();
        UpdateVisuals();
    }

    public void Deactivate()
    {
        active = false;
        
        triggerBehaviour.Deactivate();
        UpdateVisuals();
    }

    private void UpdateVisuals()
    {
        floorMark.gameObject.SetActive(active);
        // The hint shows only when all three hold: active, interactable and not in progress. The
        // floor mark follows active alone.
        if (active && interactable && !inProgress)
        {
            interactableHintModule.ShowInputHint();
        }
        else
        {
            interactableHintModule.HideInputHint();
        }
    }

    private void OnDrawGizmos()
    {
        if (targetExit != null)
        {
            Vector3 start = transform.position;
            Vector3 end = targetExit.transform.position;

            // The arrow is pushed 0.1 sideways. The cross product flips sign when start and end
            // swap, so two exits linked both ways draw two arrows side by side.
            Vector3 offset = Vector3.Cross(start - end, Vector3.up).normalized * 0.1f;
            start += offset;
            end += offset;

            Gizmos.color = Color.cyan;
            DebugExtension.DrawArrow(start, end - start, 0.5f, Gizmos.color);
        }
    }

    public void Interact()
    {
        inProgress = true;
        UpdateVisuals();
        
        // Listeners such as an objective set through SetAsObjective are told before any dialogue
        // or move happens.
        OnInteract?.Invoke();

        DialogueManager dialogueManager = Singleton<GameplayManager>.GetInstance().DialogueManager;
        onBeforeExitDialoguePerformed?.Perform(OnLevelExitRequested, OnSignalSendRequested);

        if (onBeforeExitDialogue != null)
        {
            dialogueManager.ShowDialogue(onBeforeExitDialogue.CreateDialogue(),
                () =>
                {
                    // The exit waits until the before-exit dialogue has closed, and then goes
                    // through a cutscene delay.
                    PerformWithCutsceneDelay(0.25f, PerformExit);
                });
        }
        else
        {
            PerformExit();
        }

        void PerformExit()
        {
            if (targetExit != null)
            {
                roomsController.MovePlayer(this, targetExit);
                // Lets a one-way passage close the exit the player arrives at.
                if (deactivateTargetExitAfterUsing)
                {
                    targetExit.Deactivate();
                }
            }
            onExitPerformed.Perform(OnLevelExitRequested, OnSignalSendRequested);
            // Applies any profile requested so far, such as one set while the events above ran, so
            // the next use of this exit follows it.
            EvaluateProfileRequest();
            
            // The hint may show again here, before the after-exit dialogue starts.
            inProgress = false;
            UpdateVisuals();

            if (onAfterExitDialogue != null)
            {
                PerformWithCutsceneDelay(0.5f, () =>
                {
                    dialogueManager.ShowDialogue(onAfterExitDialogue.CreateDialogue(), OnAfterExitDialogueFinished);
                });
            }
            else
            {
                PerformWithCutsceneDelay(0.3f, OnAfterExitDialogueFinished);
            }
        }

        void OnAfterExitDialogueFinished()
        {
            onAfterExitDialoguePerformed.Perform(OnLevelExitRequested, OnSignalSendRequested);
            EvaluateProfileRequest();
        }
    }

    public void ShowInteractable(bool interactable)
    {
        this.interactable = interactable;

        floorMark.SetInteractable(interactable);
        UpdateVisuals();
    }
    
    public void SetAsObjective(LocalizedString objectiveMessageLString)
    {
        GameplayManager gameplayManager = Singleton<GameplayManager>.GetInstance();
        EventBasedObjectiveBehaviour objectiveBehaviour = new EventBasedObjectiveBehaviour(objectiveMessageLString,
            gameplayManager.GameplayUI, new ActionReference(action => OnInteract += action, action => OnInteract -= action));

        gameplayManager.ObjectiveManager.SetObjective(new Objective(objectiveBehaviour));
    }
    
    public void SetProfile(string profileName)
    {
        // The last valid name requested before the next evaluation wins. An unknown name logs an
        // error and leaves any pending request unchanged.
        Profile profile = Array.Find(customProfiles, x => x.ProfileName == profileName);
        if (profile == null)
        {
            Debug.LogError($"{name} doesn't have profile named: '{profileName}'");
            return;
        }
        
        requestedCustomProfile = profile;
    }
    
    private void EvaluateProfileRequest()
    {
        if (requestedCustomProfile != null)
        {
            // A profile overrides only these five settings; the before-dialogue event and all
            // other fields stay as they are.
            deactivateTargetExitAfterUsing = requestedCustomProfile.DeactivateTargetExitAfterUsing;
            onBeforeExitDialogue = requestedCustomProfile.OnBeforeExitDialogue;
            onAfterExitDialogue = requestedCustomProfile.OnAfterExitDialogue;
            onExitPerformed = requestedCustomProfile.OnExitPerformed;
            onAfterExitDialoguePerformed = requestedCustomProfile.OnAfterExitDialoguePerformed;
            requestedCustomProfile = null;
        }
    }

    private void OnLevelExitRequested()
    {
        IExitableLevel exitableLevel = GetComponentInParent<IExitableLevel>();
        // Does nothing when no parent implements IExitableLevel.
        exitableLevel?.RequestExit(Vector3.down);
    }

    private void OnSignalSendRequested(string signal)
    {
        Singleton<GameplayManager>.GetInstance().SendSignal(signal);
    }

    private void PerformWithCutsceneDelay(float delay, Action action)
    {
        Player player = Singleton<GameplayManager>.GetInstance().Player;
        // Player actions stay blocked until the delayed call runs or its tween is killed.
        player.ActionsController.RegisterInactivitySource(characterInactivitySource);

        Tween tween = DOVirtual.DelayedCall(0.3f, () => 
        {
            player.ActionsController.UnregisterInactivitySource(characterInactivitySource);
            action?.Invoke();
        }).OnKill(() =>
        {
            if(player != null)
                player.ActionsController.UnregisterInactivitySource(characterInactivitySource);
        });

        tweenTracker.Register(tween);
    }

    /// <summary>
    /// Named set of overrides chosen at runtime through SetProfile.
    /// </summary>
    [Serializable]
    private class Profile
    {
        [SerializeField] private string profileName;

        [SerializeField] private bool deactivateTargetExitAfterUsing;

        [SerializeField] private DialogueDefinition onBeforeExitDialogue;
        [SerializeField] private DialogueDefinition onAfterExitDialogue;

        [SerializeField] private LevelCustomEvent onExitPerformed;
        [SerializeField] private LevelCustomEvent onAfterExitDialoguePerformed;

        public string ProfileName => profileName;
        public bool DeactivateTargetExitAfterUsing => deactivateTargetExitAfterUsing;
        public DialogueDefinition OnBeforeExitDialogue => onBeforeExitDialogue;
        public DialogueDefinition OnAfterExitDialogue => onAfterExitDialogue;
        public LevelCustomEvent OnExitPerformed => onExitPerformed;
        public LevelCustomEvent OnAfterExitDialoguePerformed => onAfterExitDialoguePerformed;
    }
}
