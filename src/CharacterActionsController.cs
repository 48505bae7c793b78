/*
 * A Unity component that reads input each frame and turns it into movement and actions through the
 * player's PlayerInteractions. Presses are pulled through an InputsDispatcher together with a
 * context owner, which can be swapped at runtime. The input mode chooses which actions are
 * checked. While any inactivity source is registered, the player only stands still. On gamepad,
 * attack directions pass through aim assist that may redirect them toward a nearby target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MibeNo.CameraUtils;
using MibeNo.Debugging;
using MibeNo.Utility;
using UnityEngine;
using MibeNo.MovementSystems;

public class CharacterActionsController : MonoBehaviour
{
    #region Embedded Classes

    /// <summary>
    /// No Equals override is shown, so the HashSet compares sources by reference. Two sources with
    /// the same ID count separately, and each must be unregistered using the same instance.
    /// </summary>
    public class InactivitySource
    {
        public string ID { get; }

        public InactivitySource(string id)
        {
            ID = id;
        }
    }

    public enum PlayerCharacterInputMode
    {
        Combat,
        CombatInteractive,
        Casual
    }

    #endregion

    #region Unity Editor

    #region Inspector Variables

    [SerializeField]
    private Player player;
    [SerializeField]
    private ValueProvider<CombatManager> combatManagerProvider;

    #endregion

    #endregion

    #region Public Properties

    public Vector2 ActionDirection { get; private set; }

    public bool Active => inactivitySources.Count == 0;

    #endregion

    #region Private Properties

    private InputActionsSystem.InputActionsHandler ActionsHandler => Singleton<InputManager>.GetInstance().ActionsHandler;

    private PlayerInteractions PlayerInteractions => player.PlayerInteractions;

    private CombatManager CombatManager => combatManagerProvider.Result.GetValue();

    /// <summary>
    /// When no owner was supplied, the dispatcher itself serves as the context owner.
    /// </summary>
    private object EvaluatedInputsContextOwner => inputsContextOwner ?? inputsDispatcher;

    #endregion

    #region Private Variables

    private HashSet<InactivitySource> inactivitySources = new HashSet<InactivitySource>();

    /// <summary>
    /// Mirrors Active and is recomputed on every register and unregister, so Update reads a stored
    /// flag.
    /// </summary>
    private bool active = true;

    private PlayerCharacterInputMode inputMode = PlayerCharacterInputMode.Combat;

    private DelayedInput delayedInputAttack;

    private InputsDispatcher inputsDispatcher;
    private object inputsContextOwner;

    #endregion

    #region Unity Callback Functions

    private void Awake()
    {
        inputsDispatcher = new InputsDispatcher();
    }

    private void Start()
    {
        // Built in Start rather than Awake so the InputManager singleton is reached after
        // initialization. The debug press fires a light attack 0.1 seconds late.
        delayedInputAttack = new DelayedInput(Singleton<InputManager>.GetInstance().InputMaster.Debug.InputDelayedAttack, 0.1f);
    }

    #endregion

    #region Public Functions

    public void UnregisterInactivitySource(InactivitySource inactivitySource)
    {
        inactivitySources.Remove(inactivitySource);
        active = inactivitySources.Count == 0;
    }

    public void RegisterInactivitySource(InactivitySource inactivitySource)
    {
        inactivitySources.Add(inactivitySource);
        active = inactivitySources.Count == 0;
    }

    public void SetInputMode(PlayerCharacterInputMode inputMode)
    {
        this.inputMode = inputMode;
    }

    public void SetInputsDispatcher(InputsDispatcher inputsDispatcher, object inputsContextOwner)
    {
        this.inputsDispatcher = inputsDispatcher;
        // Passing null as the owner makes the dispatcher act as its own context through
        // EvaluatedInputsContextOwner.
        this.inputsContextOwner = inputsContextOwner;
    }

    private void Update()
    {
        // Runs before the early return, so debug presses keep being recorded while inactive. It
        // must also run before WasPerformedThisFrame is read below.
        delayedInputAttack.Update();

        // Reset at the start of every frame, so an inactive frame leaves the dash with no
        // direction.
        player.Dash.InputDirection = Vector2.zero;

        if (!active)
        {
            PlayerInteractions.Move(Vector2.zero);
            return;
        }

        // Only a non-zero stick value is normalized. Any tilt therefore gives a unit direction,
        // and movement speed does not scale with tilt.
        Vector2 moveDirection = ActionsHandler.InGame_Move.Value == Vector2.zero ? Vector2.zero : ActionsHandler.InGame_Move.Value.normalized;
        // The rotation is applied once here, so movement, dash and the gamepad action direction
        // all share the rotated frame.
        moveDirection = MathUtility.Rotated(moveDirection, -45);
        player.Dash.InputDirection = moveDirection;

        // Read at once on the next line, so the direction is computed once per active frame and
        // then reused below.
        Lazy<Vector2> actionDirection = new Lazy<Vector2>(() => GetActionDirection(moveDirection));
        ActionDirection = actionDirection.Value;

        PlayerInteractions.Move(moveDirection);

        switch (inputMode)
        {
            case PlayerCharacterInputMode.Combat:
            case PlayerCharacterInputMode.CombatInteractive:
                // Interact is pulled without locking. Only a successful interaction locks it and
                // ends the frame's input handling, so a failed interaction leaves the frame to the
                // attack checks.
                if (inputMode == PlayerCharacterInputMode.CombatInteractive &&
                    PullInputWasPerformed(ActionsHandler.InGame_Interact, false) &&
                    PlayerInteractions.InteractWithEnvironment())
                {
                    LockActionForFrame(ActionsHandler.InGame_Interact);
                    return;
                }

                Vector2 actionDirectionLightAttack;
                if (Singleton<InputManager>.GetInstance().IsUsingGamepad())
                {
                    // The combo's next attack must implement IDirectionalAttack, or this cast
                    // throws.
                    actionDirectionLightAttack = ApplyAimAssist(actionDirection.Value, (IDirectionalAttack)player.LightAttackCombo.NextAttack);
                }
                else
                {
                    actionDirectionLightAttack = actionDirection.Value;
                }    

                // Light attacks are skipped while a charged heavy attack, a clash or a grab clash
                // can be released, so one attack press does not fire both.
                if (!PlayerInteractions.HeavyAttackRelease.CanPerform(actionDirection.Value) &&
                    !PlayerInteractions.ClashRelease.CanPerform(false) &&
                    !PlayerInteractions.GrabClashRelease.CanPerform(false))
                {
                    if (PullInputWasPerformed(ActionsHandler.InGame_Attack) ||
                        delayedInputAttack.WasPerformedThisFrame())
                    {
                        PlayerInteractions.LightAttack.Perform(actionDirectionLightAttack);
                    }
                }

                // The light-attack branch is skipped while a clash release is possible. The attack
                // press has therefore not been pulled yet when this check reads it. The same holds
                // for the grab clash below.
                if (ActionsHandler.InGame_Block.WasReleasedThisFrame ||
                    (PlayerInteractions.ClashRelease.CanPerform(false) && PullInputWasPerformed(ActionsHandler.InGame_Attack)))
                {
                    PlayerInteractions.ClashRelease.Perform();
                }

                if (ActionsHandler.InGame_Dash.WasReleasedThisFrame ||
                    (PlayerInteractions.GrabClashRelease.CanPerform(false) && PullInputWasPerformed(ActionsHandler.InGame_Attack)))
                {
                    PlayerInteractions.GrabClashRelease.Perform();
                }

                if (PullInputWasPerformed(ActionsHandler.InGame_Block))
                {
                    PlayerInteractions.LightBlock.Perform(actionDirection.Value);
                }

                if (PullInputWasPerformed(ActionsHandler.InGame_ChargedAttack))
                {
                    if (Singleton<InputManager>.GetInstance().IsUsingGamepad())
                    {
                        PlayerInteractions.HeavyAttackPrepare.Perform(ApplyAimAssist(actionDirection.Value, (IDirectionalAttack)player.HeavyAttack.Attack));
                    }
                    else
                    {
                        PlayerInteractions.HeavyAttackPrepare.Perform(actionDirection.Value);
                    }
                }

                // Either releasing the charge button or pressing attack releases a prepared heavy
                // attack.
                if (ActionsHandler.InGame_ChargedAttack.WasReleasedThisFrame || PullInputWasPerformed(ActionsHandler.InGame_Attack))
                {
                    if (Singleton<InputManager>.GetInstance().IsUsingGamepad())
                    {
                        PlayerInteractions.HeavyAttackRelease.Perform(ApplyAimAssist(actionDirection.Value, (IDirectionalAttack)player.HeavyAttack.Attack));
                    }
                    else
                    {
                        PlayerInteractions.HeavyAttackRelease.Perform(actionDirection.Value);
                    }
                }

                // Kick, shoot and throw are read only in plain Combat, not in CombatInteractive.
                if (inputMode == PlayerCharacterInputMode.Combat)
                {
                    if (PullInputWasPerformed(ActionsHandler.InGame_Kick))
                    {
                        PlayerInteractions.KickAttack.Perform(actionDirection.Value);
                    }

                    if (PullInputWasPerformed(ActionsHandler.InGame_Shoot))
                    {
                        PlayerInteractions.ShootAttack.Perform(ApplyAimAssist(actionDirection.Value, player.Shoot));
                    }

                    if (PullInputWasPerformed(ActionsHandler.InGame_Throw))
                    {
                        PlayerInteractions.Throw.Perform(actionDirection.Value);
                    }
                }

                // Dash uses the movement direction, not the aim, so with a mouse it follows the
                // stick or keys rather than the cursor.
                if (PullInputWasPerformed(ActionsHandler.InGame_Dash))
                {
                    PlayerInteractions.DashOrJump.Perform(moveDirection);
                }

                break;

            // Casual mode offers only interaction and a plain dash through DashAction, which
            // bypasses the PlayerInteractions dash-or-jump.
            case PlayerCharacterInputMode.Casual:
                if (PullInputWasPerformed(ActionsHandler.InGame_Interact, false) &&
                    PlayerInteractions.InteractWithEnvironment())
                {
                    LockActionForFrame(ActionsHandler.InGame_Interact);
                    return;
                }

                if (PullInputWasPerformed(ActionsHandler.InGame_Dash))
                {
                    player.PlayerActions.DashAction.Perform(moveDirection);
                }
                break;
        }
    }

    /// <summary>
    /// Locking defaults to on. Only the interact checks pass false, so they can lock after the
    /// interaction succeeds.
    /// </summary>
    private bool PullInputWasPerformed(InputActionsSystem.IButtonInputAction inputAction, bool lockActionForFrameIfPulled = true)
    {
        return inputsDispatcher.PullInputWasPressedThisFrame(EvaluatedInputsContextOwner, inputAction, lockActionForFrameIfPulled);
    }

    private void LockActionForFrame(InputActionsSystem.IButtonInputAction inputAction)
    {
        inputsDispatcher.LockActionForFrame(inputAction);
    }

    /// <summary>
    /// With a mouse, the aim is the direction from this object toward the cursor, taken at the
    /// player's height, flattened to the ground plane and normalized. On gamepad, the aim is the
    /// move direction.
    /// </summary>
    private Vector2 GetActionDirection(Vector2 moveDirection)
    {
        if (!Singleton<InputManager>.GetInstance().IsUsingGamepad())
        {
            return SpaceUtils.TopDown3DTo2D(SpaceUtils.OnlyXZ(CameraUtility.MouseWorldDirection(Camera.main, transform.position, player.transform.position.y)).normalized);
        }
        else
        {
            return moveDirection;
        }
    }

    #endregion

    #region Private Functions

    /// <summary>
    /// Returns zero input unchanged. Candidate enemies lie within the dash's MaxDistance plus 3.5
    /// and within 45 degrees of the aim. If any candidate is already in range along the current
    /// aim, the aim is kept. Otherwise the aim turns toward the highest-priority candidate.
    /// </summary>
    private Vector2 ApplyAimAssist(Vector2 actionDirection, IDirectionalAttack attack)
    {
        if (actionDirection == Vector2.zero)
        {
            return actionDirection;
        }

        // The attack must be a MonoBehaviour with a DashAttackLogic in its children. Its range and
        // priority drive the filtering.
        DashAttackLogic dashToTargetAttack = ((MonoBehaviour)attack).GetComponentInChildren<DashAttackLogic>();
        Vector3 GetFlattenedEnemy(Entity enemy) => SpaceUtils.OnlyXZ(enemy.transform.position - player.transform.position);

        var possibleEnemies = CombatManager.RegisteredEnemies.Select(x => x.Entity)
            .Where(x => GetFlattenedEnemy(x).magnitude <= dashToTargetAttack.MaxDistance + 3.5f)
            .Where(x => Vector2.Angle(SpaceUtils.TopDown3DTo2D(GetFlattenedEnemy(x)), actionDirection) < 45)
            .ToArray();

        if (possibleEnemies.Any(x => attack.InRange(x, SpaceUtils.TopDown2DTo3D(actionDirection))))
        {
            return actionDirection;
        }

        var targetEnemy = possibleEnemies.OrderByDescending(x =>
                dashToTargetAttack.CalculateTargetPriority(x.gameObject, actionDirection))
            .FirstOrDefault();

        if (targetEnemy != null)
        {
            return SpaceUtils.TopDown3DTo2D(GetFlattenedEnemy(targetEnemy)).normalized;
        }

        return actionDirection;
    }

    /// <summary>
    /// Unlike the melee version, zero input falls back to the facing direction, and there is no
    /// early exit when a target is already in range. Enemies, explosives and gongs all compete as
    /// targets.
    /// </summary>
    private Vector2 ApplyAimAssist(Vector2 actionDirection, PlayerShootAttack shootAttack)
    {
        if (actionDirection == Vector2.zero)
        {
            actionDirection = SpaceUtils.TopDown3DTo2D(player.CharacterDirection.Direction);
        }

        IEnumerable<Transform> enemies = CombatManager.RegisteredEnemies.Select(x => x.transform);
        IEnumerable<Transform> explosives = CombatManager.ExplosiveObstacles.Select(x => x.transform);
        IEnumerable<Transform> gongs = CombatManager.Gongs.Select(x => x.transform);

        Vector2 CalculateFlattenedDirectionToTarget(Transform target) => SpaceUtils.TopDown3DTo2D(SpaceUtils.OnlyXZ(target.position - player.transform.position));

        var possibleTargets = enemies.Concat(explosives).Concat(gongs)
                                     .Where(x => CalculateFlattenedDirectionToTarget(x).magnitude <= shootAttack.EstimatedRange + 3.5f)
                                     .Where(x => Vector2.Angle(CalculateFlattenedDirectionToTarget(x), actionDirection) < 45)
                                     .ToArray();

        bool IsExplosive(Transform targetTransform) => explosives.Any(x => x.transform == targetTransform);

        float CalculateTargetPriority(Transform target)
        {
            var result = shootAttack.CalculateTargetPriority(target.gameObject, actionDirection);

            if (IsExplosive(target))
            {
                // Explosives get a 4 percent bonus. An explosive scoring 1.0 becomes 1.04 and wins
                // over an enemy scoring 1.03.
                result *= 1.04f;
            }

            return result;
        }

        var targetEnemy = possibleTargets.OrderByDescending(x => CalculateTargetPriority(x)).FirstOrDefault();

        if (targetEnemy != null)
        {
            return CalculateFlattenedDirectionToTarget(targetEnemy).normalized;
        }

        return actionDirection;
    }
    #endregion
}
