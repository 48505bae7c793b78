/*
 * Starts a dialogue once, when the player enters a child trigger collider while the trigger is
 * active and has no registered deactivators. When the dialogue finishes, it performs the finished
 * event, which can request a level exit or send a signal. Entering the area, Activate and
 * UnregisterDeactivator each retry the check.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using MibeNo.Dialogues;
using Unity.VisualScripting;
using UnityEngine;

public class DialogueTrigger : MonoBehaviour
{
    [SerializeField]
    private DialogueDefinition dialogue;

    [SerializeField]
    private bool active = true;

    private const string LogicFoldoutName = "Logic";

    [SerializeField, Foldout(LogicFoldoutName)]
    private Transform triggersParent;

    [SerializeField]
    private LevelCustomEvent onDialogueFinishedEvent = new LevelCustomEvent();

    /// <summary>
    /// Any object registered here blocks triggering until it is removed. The set ignores
    /// duplicates, so one unregister lifts a blocker that was added twice.
    /// </summary>
    private HashSet<object> deactivators = new HashSet<object>();

    private bool inTrigger;
    /// <summary>
    /// Set on first firing and never cleared, so each instance fires at most once.
    /// </summary>
    private bool triggered;

    private bool ResolvedActive => active && deactivators.Count == 0;

    private void Awake()
    {
        // Each collider found at Awake is forced to be a trigger and gets enter and exit
        // callbacks, adding a PhysicsCallbacks component where the object has none.
        foreach (var t in triggersParent.GetComponentsInChildren<Collider>())
        {
            t.isTrigger = true;
            t.gameObject.GetOrAddComponent<PhysicsCallbacks>().OnTriggerEnterEvent += OnTriggerAreaEnter;
            t.gameObject.GetOrAddComponent<PhysicsCallbacks>().OnTriggerExitEvent += OnTriggerAreaExit;
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = LevelToolsColors.DialogueTriggerColor * (active ? 1 : 0.7f);
        foreach (var c in GetComponentsInChildren<Collider>(triggersParent))
        {
            GizmoUtils.DrawCollider(c);
        }
        onDialogueFinishedEvent.DrawConnectionsGizmos(transform.position);
    }

    public void Activate()
    {
        active = true;
        TryTrigger();
    }

    public void Deativate()
    {
        active = false;
    }

    public void RegisterDeactivator(object deactivator)
    {
        deactivators.Add(deactivator);
    }

    public void UnregisterDeactivator(object deactivator)
    {
        deactivators.Remove(deactivator);
        TryTrigger();
    }

    private void OnTriggerAreaEnter(Collider other)
    {
        if (!other.CompareTag("Player")) return;

        inTrigger = true;
        TryTrigger();
    }

    private void OnTriggerAreaExit(Collider other)
    {
        if (!other.CompareTag("Player")) return;

        // Leaving clears inTrigger, so activating while the player is outside does nothing until
        // they enter again.
        inTrigger = false;
    }

    private void TryTrigger()
    {
        if (triggered ||
            !inTrigger ||
            !ResolvedActive) return;

        triggered = true;
        if (dialogue != null)
        {
            // Perform runs from the manager's onFinished callback: at the dialogue's end, when
            // another dialogue replaces this one, or at once if dialogues are disabled.
            Singleton<GameplayManager>.GetInstance().DialogueManager
                .ShowDialogue(dialogue.CreateDialogue(),
                () =>
                {
                    onDialogueFinishedEvent.Perform(OnLevelExitRequested, OnSignalSendRequested);
                });
        }
        else
        {
            // With no dialogue set, the trigger still counts as fired and performs its event
            // immediately.
            Debug.LogWarning("Dialogue not set on the trigger", this);
            onDialogueFinishedEvent.Perform(OnLevelExitRequested, OnSignalSendRequested);
        }
    }

    public void AddTrigger(Collider collider)
    {
        collider.isTrigger = true;
        collider.transform.SetParent(triggersParent);
        collider.transform.localPosition = Vector3.zero;
        collider.transform.localRotation = Quaternion.identity;
    }

    private void OnLevelExitRequested()
    {
        var level = GetComponentInParent<IExitableLevel>();
        // The exit, with a downward direction, is requested only when a parent implements
        // IExitableLevel; otherwise nothing happens.
        level?.RequestExit(Vector3.down);
    }

    private void OnSignalSendRequested(string signal)
    {
        Singleton<GameplayManager>.GetInstance().SendSignal(signal);
    }
}
