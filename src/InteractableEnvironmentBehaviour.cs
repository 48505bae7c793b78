/*
 * Drives the on-screen presentation of an interactable environment object. It controls a pulsing
 * pixel outline, two pinpoint arrows that follow this object through position constraints, and an
 * input hint handled by an InteractableHintModule. Callers set flags for active, in-progress,
 * interactable and large-arrow state. Each setter stores its flag and then recomputes everything
 * in UpdateVisuals, so the result depends only on the current flags, not on call order.
 * SetupInteractable wraps child colliders in trigger behaviours, which Activate and Deactivate
 * later switch on and off.
 */
using System;
using System.Collections.Generic;
using MibeNo.Utility;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Localization;

public class InteractableEnvironmentBehaviour : MonoBehaviour
{
    [SerializeField] private InteractableEnvironment interactableObject;
    [SerializeField] private PixelOutlinePulse outlinePulse;
    [SerializeField] private Transform triggersParent;
    [SerializeField] private LocalizedString defaultHintLString;
    [SerializeField] private GameObject pinpointArrow;
    [SerializeField] private GameObject smallPinpointArrow;

    /// <summary>
    /// Created in Awake; the null checks elsewhere guard calls made before that.
    /// </summary>
    private InteractableHintModule interactableHintModule;

    /// <summary>
    /// Starts false, so until Activate runs, UpdateVisuals hides the outline, the hint and both
    /// arrows.
    /// </summary>
    private bool active;
    private bool inProgress;
    private bool showInteractable;
    private bool showPinpointArrow;
    /// <summary>
    /// Used both as the active arrow's local position and as the translation offset of both
    /// constraints.
    /// </summary>
    private Vector3 pinpointArrowOffset;

    /// <summary>
    /// Filled by SetupInteractable, which appends one behaviour per child collider on each call.
    /// </summary>
    private List<TriggerBasedInteractableBehaviour> triggerBehaviours = new List<TriggerBasedInteractableBehaviour>();

    /// <summary>
    /// Serialized so that a constraint already stored is reused by ConfigurePinpointArrow instead
    /// of a new component being added.
    /// </summary>
    [SerializeField, HideInInspector] private PositionConstraint pinpointArrowPositionConstraint;
    [SerializeField, HideInInspector] private PositionConstraint smallPinpointArrowPositionConstraint;
    private GameplayInputHint inputHint;


    private void Awake()
    {
        // The lambdas read the offset and custom text when a hint spawns, so changes on the
        // interactable object show up at the next spawn.
        interactableHintModule = new InteractableHintModule(
            targetObject: interactableObject.gameObject,
            defaultHintLString,
            getWorldOffset: () => interactableObject.HintWorldOffset,
            getCustomHintLString: () => interactableObject.CustomInteractHintText
        );

        // Arrow will idicate that player has to interact with the environment when other attention indicators(gizmos)
        // must be suppressed
        pinpointArrowPositionConstraint =
            ConfigurePinpointArrow(pinpointArrow, pinpointArrowPositionConstraint);
        smallPinpointArrowPositionConstraint =
            ConfigurePinpointArrow(smallPinpointArrow, smallPinpointArrowPositionConstraint);
    }

    /// <summary>
    /// Moves an arrow under the interactable's parent, cancels that parent's scale, and ties its
    /// position to this object's transform. It returns the constraint it used.
    /// </summary>
    private PositionConstraint ConfigurePinpointArrow(GameObject pinpointArrow,
        PositionConstraint currentConstraint)
    {
        pinpointArrow.transform.parent = interactableObject.transform.parent;
        // The transform is reset so the constraint and its offset, not leftover values, decide
        // where the arrow sits.
        pinpointArrow.transform.localPosition = Vector3.zero;
        pinpointArrow.transform.rotation = Quaternion.identity;
        // Arrow can't scale with interactable
        pinpointArrow.transform.localScale = pinpointArrow.transform.parent.lossyScale.Inverse();

        // Use position constraint to follow interactable object
        if (currentConstraint == null)
        {
            // A component is added only when no constraint was stored.
            currentConstraint = pinpointArrow.AddComponent<PositionConstraint>();
        }

        // The source is this behaviour's transform at full weight, so the arrow tracks this object
        // rather than the interactable.
        currentConstraint.AddSource(new ConstraintSource
        {
            sourceTransform = transform,
            weight = 1
        });
        currentConstraint.locked = false;

        // This uses the offset as it stands in Awake; later SetPinpointArrowOffset calls update it
        // through UpdateVisuals.
        currentConstraint.translationOffset = pinpointArrowOffset;
        currentConstraint.constraintActive = true;

        return currentConstraint;
    }

    private void Start()
    {
        // Sets the same outline ID on every material of the pixelizer effect.
        Array.ForEach(outlinePulse.ProPixelizerFX.Materials, x => x.SetOutlineID(11));
    }

    private void OnEnable()
    {
        // Runs after Awake on each enable. Before Activate, it hides everything because active is
        // false.
        UpdateVisuals();
    }

    private void OnDestroy()
    {
        // The arrows were reparented in Awake to the interactable's parent, so they must be
        // destroyed here explicitly.
        if (pinpointArrow != null)
        {
            Destroy(pinpointArrow.gameObject);
        }

        if (smallPinpointArrow != null)
        {
            Destroy(smallPinpointArrow.gameObject);
        }

        // Hides any spawned hint so it does not outlive this object.
        interactableHintModule?.HideInputHint();
    }

    /// <summary>
    /// Draws gizmos for the child colliders, at 70 percent colour when not active.
    /// </summary>
    public void DrawColliderGizmos(bool active)
    {
        Gizmos.color = LevelToolsColors.InteractionAreaColor * (active ? 1 : 0.7f);
        var colliders = GetComponentsInChildren<Collider>(triggersParent);
        foreach (var col in colliders)
        {
            GizmoUtils.DrawCollider(col);
        }
    }

    /// <summary>
    /// Setup values for benhaviour. Should be called right after instantiate.
    /// </summary>
    /// <param name="interactableObject"></param>
    public void SetInteractableObject(InteractableEnvironment interactableObject)
    {
        this.interactableObject = interactableObject;
        // The hint module's lambdas read this field when called, but its target transform and the
        // arrows' parent stay as they were set in Awake.
        this.outlinePulse.SetTarget(interactableObject.gameObject);
    }

    /// <summary>
    /// Configures trigger based behaviours for all trigger colliders of this item
    /// </summary>
    public void SetupInteractable(IInteractable interactable)
    {
        Collider[] colliders = GetComponentsInChildren<Collider>();

        foreach (Collider collider in colliders)
        {
            // All colliders are made triggers before any behaviour is created, so each behaviour
            // is set up on a trigger.
            collider.isTrigger = true;
        }

        foreach (Collider collider in colliders)
        {
            TriggerBasedInteractableBehaviour b =
                new TriggerBasedInteractableBehaviour(collider, interactable, TriggerBasedInteractableBehaviour.InteractableType.Item);
            b.Setup();
            this.triggerBehaviours.Add(b);
        }
    }

    public void ShowInteractable(bool interactable)
    {
        showInteractable = interactable;
        UpdateVisuals();
    }

    public void SetInProgress(bool inProgress)
    {
        this.inProgress = inProgress;
        UpdateVisuals();
    }

    public void SetPinpointArrowVisible(bool visible)
    {
        showPinpointArrow = visible;
        UpdateVisuals();
    }

    /// <summary>
    /// Takes effect immediately unless the object is inactive or in progress, because UpdateVisuals
    /// skips the offset code in both cases.
    /// </summary>
    public void SetPinpointArrowOffset(Vector3 offset)
    {
        pinpointArrowOffset = offset;
        UpdateVisuals();
    }

    /// <summary>
    /// Priority order: inactive hides the outline, hint and arrows and returns; in progress hides
    /// both arrows; otherwise showPinpointArrow picks which arrow shows. The outline and hint then
    /// follow showInteractable.
    /// </summary>
    private void UpdateVisuals()
    {
        // Disable outline and pointer if entity is not active
        if (!active)
        {
            outlinePulse.Deactivate();
            if (outlinePulse.ProPixelizerFX != null)
            {
                outlinePulse.ProPixelizerFX.SetOutlineColor(Color.clear);
            }

            if (interactableHintModule != null)
                interactableHintModule.HideInputHint();

            pinpointArrow.gameObject.SetActive(false);
            smallPinpointArrow.gameObject.SetActive(false);
            return;
        }

        // Player has to interact with object
        if (inProgress)
        {
            pinpointArrow.gameObject.SetActive(false);
            smallPinpointArrow.gameObject.SetActive(false);
        }
        else
        {
            (GameObject activeArrow, GameObject inactiveArrow) =
                showPinpointArrow
                    ? (pinpointArrow, smallPinpointArrow)
                    : (smallPinpointArrow, pinpointArrow);

            activeArrow.transform.localPosition = pinpointArrowOffset;

            activeArrow.SetActive(true);
            inactiveArrow.SetActive(false);

            // Both constraints get the offset, so a later switch between arrows needs no reapply.
            if (pinpointArrowPositionConstraint != null)
            {
                pinpointArrowPositionConstraint.translationOffset = pinpointArrowOffset;
            }

            if (smallPinpointArrowPositionConstraint != null)
            {
                smallPinpointArrowPositionConstraint.translationOffset = pinpointArrowOffset;
            }
        }

        // When interactable, the pulse stops and a steady white outline shows. Otherwise the
        // outline colour is cleared and the pulse runs.
        if (showInteractable)
        {
            outlinePulse.Deactivate();

            if (outlinePulse.ProPixelizerFX != null)
            {
                outlinePulse.ProPixelizerFX.SetOutlineColor(Color.white);
            }
        }
        else
        {
            if (outlinePulse.ProPixelizerFX != null)
            {
                outlinePulse.ProPixelizerFX.SetOutlineColor(Color.clear);
            }

            outlinePulse.Activate();
        }

        if (interactableHintModule != null)
        {
            // The hint shows only when interactable and not in progress.
            if (showInteractable && !inProgress)
                interactableHintModule.ShowInputHint();
            else
                interactableHintModule.HideInputHint();
        }
    }

    /// <summary>
    /// Enables every trigger behaviour, then lets UpdateVisuals show the outline, arrow and hint
    /// according to the other flags.
    /// </summary>
    public void Activate()
    {
        active = true;

        foreach (var behaviour in triggerBehaviours)
        {
            behaviour.Activate();
        }

        UpdateVisuals();
    }

    /// <summary>
    /// Disables every trigger behaviour; UpdateVisuals then hides all visuals.
    /// </summary>
    public void Deactivate()
    {
        active = false;

        foreach (var behaviour in triggerBehaviours)
        {
            behaviour.Deactivate();
        }

        UpdateVisuals();
    }

    /// <summary>
    /// Makes the collider a trigger and places it at the triggers parent's origin. It gets a
    /// trigger behaviour only if a later SetupInteractable call finds it among this object's
    /// children.
    /// </summary>
    public void AddTrigger(Collider collider)
    {
        collider.isTrigger = true;
        collider.transform.SetParent(triggersParent);
        collider.transform.localPosition = Vector3.zero;
        collider.transform.localRotation = Quaternion.identity;
    }
}
