/*
 * Makes an interactable exit area that, when used, may show a dialogue, runs a configurable event
 * and then asks the nearest enclosing exitable level to leave in a chosen direction. Whether the
 * exit works is resolved from its own active flag plus per-instance and static global sets of
 * deactivator objects, and every change refreshes the trigger behaviour, floor mark and input
 * hint. A static set of all live exits lets a global deactivator update every exit at once. Named
 * profiles can swap the dialogue, intercept flag and event, but only after the current interaction
 * finishes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using MibeNo.Dialogues;
using MibeNo;

public class LevelExit : MonoBehaviour, IInteractable
{
    public Vector3 Position => transform.position;

    [SerializeField] private bool active = true;
    [SerializeField] private Vector3 specifiedExitDirection = Vector3.right;
    [SerializeField] private DialogueDefinition dialogue;
    [SerializeField] private bool interceptLevelExit;
    [SerializeField] private bool specifyExitDirection;
    
    [SerializeField] private LevelCustomEvent onDialogueFinished;
    
    [Serializable]
    public class Profile
    {
        [SerializeField] string name;
        [Space(5f)]
        [SerializeField] DialogueDefinition dialogue;
        [SerializeField] bool interceptLevelExit;
        [SerializeField] LevelCustomEvent onDialogueFinished;

        public string Name => name;
        public DialogueDefinition Dialogue => dialogue;
        public bool InterceptLevelExit => interceptLevelExit;
        public LevelCustomEvent OnDialogueFinished => onDialogueFinished;
    }
    
    [SerializeField] Profile[] customProfiles;
    
    const string LogicFoldoutName = "Logic";

    public event System.Action OnExitRequested;

    [SerializeField] Collider triggerArea;
    [SerializeField] ExitFloorMark exitFloorMark;
 
    [SerializeField] LocalizedString defaultHintLString;
    [SerializeField] Vector3 hintWorldOffset = new Vector3(0f, 2f, 0f);
    
    // Dependencies:
    TriggerBasedInteractableBehaviour triggerBehaviour;
    InteractableHintModule interactableHintModule;

    /// <summary>
    /// An exit is usable only when its own flag is set and no local or global deactivator is
    /// registered; a single deactivator of either kind is enough to switch it off.
    /// </summary>
    private bool ResolvedActive => active && deactivators.Count == 0 && globalDeactivators.Count == 0;
    
    bool interactable;
    private HashSet<object> deactivators = new HashSet<object>();
    /// <summary>
    /// Shared by every exit; registering one object here disables all of them until it is
    /// unregistered.
    /// </summary>
    private static HashSet<object> globalDeactivators = new HashSet<object>();
    /// <summary>
    /// Filled in Awake and emptied in OnDestroy so global deactivator changes reach exactly the
    /// live exits; 400 is only the starting capacity.
    /// </summary>
    private static HashSet<LevelExit> allLevelExits = new HashSet<LevelExit>(400);
    Profile requestedCustomProfile;
    bool used;

    void Awake()
    {
      triggerBehaviour = new TriggerBasedInteractableBehaviour(
        triggerArea,
        this,
        TriggerBasedInteractableBehaviour.InteractableType.Area);
      triggerBehaviour.Setup();
      interactableHintModule = new InteractableHintModule(
        gameObject,
        defaultHintLString,
        () => hintWorldOffset,
        () => null);

      allLevelExits.Add(this);
    }
    
    private void Start()
    {
      // Pushes the resolved state to the trigger and visuals once after Awake has built the
      // trigger behaviour and hint module.
      if (ResolvedActive) Activate();
      else Deactivate();
    }

    void OnDestroy()
    {
      allLevelExits.Remove(this);
      interactableHintModule?.HideInputHint();
    }
   
    public void Interact()
    {
        var gameplayManager = Singleton<GameplayManager>.GetInstance();
      
        // Marking the exit used before the dialogue hides the input hint while the interaction is
        // in progress.
        used = true;
        UpdateVisuals();

        if (dialogue != null) {
          gameplayManager.DialogueManager.ShowDialogue(dialogue.CreateDialogue(), () => {
            // The custom event receives RequestExit and the signal sender as callbacks, so it can
            // request the exit itself even when interceptLevelExit is set.
            onDialogueFinished.Perform(RequestExit, gameplayManager.SendSignal);
            // With interception on, the exit is not requested here and used is reset, so the hint
            // can show again and the exit can be used again.
            if (interceptLevelExit) {
              used = false;
            } else {
              RequestExit();
            }

            // A profile chosen by SetProfile is applied only here, so it affects the next
            // interaction rather than the one in progress.
            CheckProfileRequest();
            UpdateVisuals();
          });
        } else {
          onDialogueFinished.Perform(RequestExit, gameplayManager.SendSignal);
          if (interceptLevelExit) {
            used = false;
          } else {
            RequestExit();
          }
          
          CheckProfileRequest();
          UpdateVisuals();
        }
    }

    public void SetProfile(string profileName)
    {
        // Profiles are matched by exact name; when several share a name, the first one wins.
        var profile = Array.Find(customProfiles, x => x.Name == profileName);
        if (profile == null) {
            Debug.LogError($"{name} doesn't have profile named: '{profileName}'");
            return;
        }
     
        requestedCustomProfile = profile;
    }

    void CheckProfileRequest()
    {
        if (requestedCustomProfile != null) {
            dialogue = requestedCustomProfile.Dialogue;
            interceptLevelExit = requestedCustomProfile.InterceptLevelExit;
            onDialogueFinished = requestedCustomProfile.OnDialogueFinished;
            
            requestedCustomProfile = null;
        }
    }
    
    private void RequestExit()
    {
      OnExitRequested?.Invoke();
      // The level is left only when a parent level can be exited; a level ignores repeated
      // requests itself.
      IExitableLevel exitableLevel = GetComponentInParent<IExitableLevel>();
      if (exitableLevel != null) {
        // Uses the configured direction when specifyExitDirection is set, otherwise the exit's
        // forward axis.
        exitableLevel.RequestExit(specifyExitDirection ? specifiedExitDirection : transform.forward);
      }
    }

    public void ShowInteractable(bool interactable)
    {
      this.interactable = interactable;
      exitFloorMark.SetInteractable(interactable);
      UpdateVisuals();
    }

    public void Activate()
    {
      active = true;
      UpdateState();
      UpdateVisuals();
    }

    public void Deactivate()
    {
      active = false;
      UpdateState();
      UpdateVisuals();
    }

    /// <summary>
    /// Keys live in a HashSet, so registering the same object twice still needs only one
    /// unregister.
    /// </summary>
    public void RegisterDeactivator(object deactivator)
    {
      deactivators.Add(deactivator);
      UpdateState();
      UpdateVisuals();
    }

    public void UnregisterDeactivator(object deactivator)
    {
      deactivators.Remove(deactivator);
      UpdateState();
      UpdateVisuals();
    }

    /// <summary>
    /// Refreshes every live exit because the global set changes the resolved state of all of them.
    /// </summary>
    public static void RegisterGlobalDeactivator(object deactivator)
    {
      globalDeactivators.Add(deactivator);
      foreach (var e in allLevelExits) {
        e.UpdateState();
        e.UpdateVisuals();
      }
    }
    public static void UnregisterGlobalDeactivator(object deactivator)
    {
      globalDeactivators.Remove(deactivator);
      foreach (var e in allLevelExits) {
        e.UpdateState();
        e.UpdateVisuals();
      }
    }

    void UpdateState()
    {
      if (ResolvedActive) {
        triggerBehaviour.Activate();
      } else {
        triggerBehaviour.Deactivate();
      }
    }
    
    void UpdateVisuals()
    {
      // The floor mark follows only the resolved state, while the input hint also needs the
      // interactable flag from ShowInteractable and an exit not currently in use.
      exitFloorMark.gameObject.SetActive(ResolvedActive);
      if (ResolvedActive && interactable && !used) {
        interactableHintModule.ShowInputHint();
      } else {
        interactableHintModule.HideInputHint();
      }
    }
    
    public void SetAsObjective(LocalizedString objectiveMessageLString)
    {
      var gameplayManager = Singleton<GameplayManager>.GetInstance();
      // Wraps subscribing and unsubscribing to OnExitRequested, so the objective completes when
      // this exit requests leaving, whether through RequestExit or the custom event.
      var exitedEvent = new ActionReference(
        a => OnExitRequested += a,
        a => OnExitRequested -= a
        );
      gameplayManager.ObjectiveManager.SetObjective(
        new Objective(
          new EventBasedObjectiveBehaviour(objectiveMessageLString, gameplayManager.GameplayUI, exitedEvent))
      );
    }
}
