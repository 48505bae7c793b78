/*
 * Keeps registries of what is active in the current fight: enemies, pending attacks of several
 * kinds, hold-attack routines, grenade routines, hazards, obstacles, gongs and planned movements.
 * Enemies register attacks, and the beat logic then calls the Perform and Update methods with the
 * player's response. Those methods run each live attacker's attack, invoke its response or pass
 * callback, destroy obstacles and clear the per-beat lists. Overhead and grab attacks are
 * four-step routines advanced once per update, and their clash and hit outcomes are gathered into
 * out flags. Kicks interrupt one enemy's attack, searching the registries in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MibeNo.Utility;
using UnityEngine;
using Utility;
using MibeNo.MovementSystems;
public partial class CombatManager : MonoBehaviour
{
    /// <summary>
    /// SetPlayer overwrites this. The Player and Entity components are read from this object
    /// whenever attacks aim at or damage the player.
    /// </summary>
    [field: SerializeField]
    public GameObject Player { get; private set; }
    [field: SerializeField]
    public EnemyAISystems.EnemiesDirector EnemiesDirector { get; private set; }
    [field: SerializeField]
    public EnemySpawner EnemySpawner { get; private set; }
    [field: SerializeField]
    public ClashManager ClashManager { get; private set; }
    [field: SerializeField]
    public FightManager FightManager { get; private set; }
    [field: SerializeField]
    public GrenadeThrowRoutine GrenadeThrowRoutinePrefab { get; private set; }
    [field: SerializeField]
    public BossFight BossFightPrefab { get; private set; }

    public IReadOnlyList<EnemyController> RegisteredEnemies => registeredEnemies;
    /// <summary>
    /// &amp;&amp; binds tighter than ||. This is therefore true when the FightManager exists and is
    /// in progress, or when a custom combat is flagged, even with no FightManager.
    /// </summary>
    public bool CombatInProgress => FightManager != null && FightManager.InProgress || CustomCombatInProgress;
    public IEnumerable<VehicleLaneHazard> VehicleLaneHazards => vehicleLaneHazards;
    public EnemiesGroupsSpawner CurrentEnemyGroupsSpawner { get; private set; }
    public bool CustomCombatInProgress { get; set; }
    public HashSet<ElectricFloorManager> ElectricFloorManagers { get; } = new();

    public event Action OnVehicleLaneHazardsChanged;


    /// <summary>
    /// A set, so a hazard is held at most once. It changes only through the register methods, which
    /// raise OnVehicleLaneHazardsChanged.
    /// </summary>
    private HashSet<VehicleLaneHazard> vehicleLaneHazards =  new();
    /// <summary>
    /// Keyed by attack; RegisterAttackAction uses Add, so registering the same attack twice throws.
    /// PerformRegisteredAttacks empties it.
    /// </summary>
    private Dictionary<IEnemyAttack, RegisteredAttackData> registeredAttacks = new();
    /// <summary>
    /// Each half-beat list is emptied once its Perform method has run, and is also pruned by user
    /// through the unregister methods.
    /// </summary>
    private List<HalfBeatAttack> registeredHalfBeatAttacks = new();
    private List<TimeWindowEnemyHalfBeatLightAttack> registeredHalfBeatLightAttacks = new();
    private List<TimeWindowEnemyLightAttack> registeredEnemyLightAttacks = new();
    private List<EnemyController> registeredEnemies = new();
    private List<HoldAttackRoutine> registeredOverheadAttackRoutines = new();
    private List<HoldAttackRoutine> registeredGrabAttackRoutines = new();
    /// <summary>
    /// Their own Perform methods do not clear the melee and ranged lists. ClearRegisteredActions
    /// empties them, and it is called at the end of PerformRegisteredAttacks.
    /// </summary>
    private List<IMeleeDestructibleAttack> registeredMeleeAttacks = new();
    private List<IRangedDestructibleAttack> registeredRangedAttacks = new();
    private List<GameObject> explosiveObstacles = new();
    private List<Gong> registeredGongs = new();

    private List<GrenadeThrowRoutine> grenadeThrowRoutines = new();
    public event Action<GrenadeThrowRoutine> OnGrenadeThrowRoutineAdded;
    public event Action<GrenadeThrowRoutine> OnGrenadeThrowRoutineRemoved;
    private List<WindowMovement> registeredMovements = new();

    public void SetCurrentEnemiesGroupsSpawner(EnemiesGroupsSpawner enemiesGroupsSpawner)
    {
        this.CurrentEnemyGroupsSpawner = enemiesGroupsSpawner;
    }

    /// <summary>
    /// Clears only when the caller is the current spawner, so a spawner that was already replaced
    /// cannot unset its successor.
    /// </summary>
    public void UnsetCurrentEnemiesGroupsSpawner(EnemiesGroupsSpawner enemiesGroupsSpawner)
    {
        if(this.CurrentEnemyGroupsSpawner == enemiesGroupsSpawner)
        {
            this.CurrentEnemyGroupsSpawner = null;
        }
    }
    /// <summary>
    /// Destroys each grenade routine's object and empties the list without raising
    /// OnGrenadeThrowRoutineRemoved.
    /// </summary>
    public void Restart()
    {
        foreach (var grenadeThrowRoutine in grenadeThrowRoutines)
        {
            Destroy(grenadeThrowRoutine.gameObject);
        }
        grenadeThrowRoutines.Clear();
    }

    public void RegisterVehicleLaneHazards(IEnumerable<VehicleLaneHazard> laneHazardsToRegister)
    {
        // The change event fires on every call, even when the given sequence is empty.
        vehicleLaneHazards.AddRange(laneHazardsToRegister);
        OnVehicleLaneHazardsChanged?.Invoke();
    }

    public void UnregisterVehicleLaneHazards(IEnumerable<VehicleLaneHazard> laneHazardsToUnregister)
    {
        vehicleLaneHazards.RemoveRange(laneHazardsToUnregister);
        OnVehicleLaneHazardsChanged?.Invoke();
    }

    /// <summary>
    /// Builds a new list on each read, so callers get a snapshot that later registrations do not
    /// change.
    /// </summary>
    public IReadOnlyList<IEnemyAttack> RegisteredAttacks => registeredAttacks.Keys.ToList();
    public IReadOnlyList<TimeWindowEnemyHalfBeatLightAttack> RegisteredHalfBeatLightAttacks => registeredHalfBeatLightAttacks;

    /// <summary>
    /// Melee attacks come first, so a lookup by user finds a melee attack before a ranged one. A
    /// new list is built on each read.
    /// </summary>
    public IReadOnlyList<IAttack> registeredAttackTypes => registeredMeleeAttacks.Concat<IAttack>(registeredRangedAttacks).ToList();

    public IReadOnlyList<TimeWindowEnemyLightAttack> RegisteredEnemyLightAttacks => registeredEnemyLightAttacks;

    /// <summary>
    /// True when any grab routine has run only its first step, so its next update runs the second
    /// step.
    /// </summary>
    public bool GrabAttackEngagePresent() => registeredGrabAttackRoutines.Any(x => x.NextUpdateIsEngage);
    public IReadOnlyList<GameObject> ExplosiveObstacles => explosiveObstacles;
    public IReadOnlyList<Gong> Gongs => registeredGongs;
    public IReadOnlyList<GrenadeThrowRoutine> GrenadeThrowRoutines => grenadeThrowRoutines;
    public IReadOnlyList<WindowMovement> RegisteredMovements => registeredMovements;
    /// <summary>
    /// Only RegisterPlayerMovement sets this, and ClearMovements resets it. While it is null,
    /// parryable attacks aim at the player's live position.
    /// </summary>
    public WindowMovement RegisteredPlayerMovement { get; private set; }
    public void SetPlayer(Player player)
    {
        this.Player = player.gameObject;
    }
    /// <summary>
    /// Replaces the player reference but appends to the list. Repeated calls therefore leave older
    /// movements listed until ClearMovements runs.
    /// </summary>
    public void RegisterPlayerMovement(WindowMovement movement)
    {
        this.RegisteredPlayerMovement = movement;
        registeredMovements.Add(movement);
    }

    public void ClearMovements()
    {
        this.RegisteredPlayerMovement = null;
        this.registeredMovements.Clear();
    }

    public void RegisterMeleeDestructionAttack(CombatManager.IMeleeDestructibleAttack meleeDestructionAttack)
    {
        registeredMeleeAttacks.Add(meleeDestructionAttack);
    }

    public void UnregisterMeleeDestructionAttack(CombatManager.IMeleeDestructibleAttack meleeDestructionAttack)
    {
        registeredMeleeAttacks.Remove(meleeDestructionAttack);
    }

    public void RegisterRangedDestructionAttack(CombatManager.IRangedDestructibleAttack attack)
    {
        registeredRangedAttacks.Add(attack);
    }

    public void UnregisterRangedDestructionAttack(CombatManager.IRangedDestructibleAttack attack)
    {
        registeredRangedAttacks.Remove(attack);
    }

    public void RegisterGong(Gong gong)
    {
        registeredGongs.Add(gong);
    }

    public void UnregisterGong(Gong gong)
    {
        registeredGongs.Remove(gong);
    }

    public void RegisterAttackAction(IEnemyAttack attack, Action<AttackResponse> onResponse, Action onPass)
    {
        registeredAttacks.Add(attack, new RegisteredAttackData(onResponse, onPass));
    }

    public void UnregisterAttackAction(IEnemyAttack enemyAttack)
    {
        registeredAttacks.Remove(enemyAttack);
    }

    /// <summary>
    /// Keys are copied with ToArray first, because removing from a dictionary while enumerating its
    /// keys throws. The user's melee, ranged, enemy light and hold-attack registrations are left in
    /// place.
    /// </summary>
    public void UnregisterActionsOfUser(GameObject user)
    {
        var actions = registeredAttacks.Keys.Where(x => x.User == user).ToArray();
        foreach (var action in actions)
        {
            registeredAttacks.Remove(action);
        }
        // Both half-beat kinds are removed by user; light attacks match through their owner's
        // GameObject.
        registeredHalfBeatAttacks.RemoveAll(x => x.User == user);
        registeredHalfBeatLightAttacks.RemoveAll(x => x.Owner.gameObject == user);
    }

    public void RegisterHalfBeatAttack(GameObject user, Func<AttackResponse, HalfBeatAttackResult> attack, TimedEvent mainAttackTimedEvent)
    {
        // The main attack event is stored alongside the action, and nothing else is checked, so
        // one user can queue several.
        registeredHalfBeatAttacks.Add(new HalfBeatAttack(user, attack, mainAttackTimedEvent));
    }
    public void RegisterHalfBeatLightAttack(TimeWindowEnemyHalfBeatLightAttack attack)
    {
        registeredHalfBeatLightAttacks.Add(attack);
    }

    public void UnregisterHalfBeatAttacks(GameObject user)
    {
        registeredHalfBeatAttacks.RemoveAll(x => x.User == user);
        registeredHalfBeatLightAttacks.RemoveAll(x => x.Owner.gameObject == user);
    }

    /// <summary>
    /// Both the user and the timed event are matched, so only this user's light attacks on that
    /// event are removed.
    /// </summary>
    public void UnregisterHalfBeatLightAttack(GameObject user, TimedEvent timedEvent)
    {
        registeredHalfBeatLightAttacks.RemoveAll(x => x.Owner.gameObject == user && x.MainBeatTimedEvent == timedEvent);
    }

    /// <summary>
    /// The Contains check keeps each enemy listed once.
    /// </summary>
    public void RegisterEnemy(EnemyController enemyController)
    {
        if (!registeredEnemies.Contains(enemyController))
        {
            registeredEnemies.Add(enemyController);
        }
    }

    public void UnregisterEnemy(EnemyController enemyController)
    {
        registeredEnemies.Remove(enemyController);
    }

    public void RegisterExplosiveObstacle(GameObject gameObject)
    {
        explosiveObstacles.Add(gameObject);
    }

    public void UnregisterExplosiveObstacle(GameObject gameObject)
    {
        explosiveObstacles.Remove(gameObject);
    }

    /// <summary>
    /// Iterates a copy, so callbacks that register or unregister melee attacks do not break the
    /// loop. Attackers with zero or less health are skipped. Obstacles along the attacker's
    /// flattened forward direction are destroyed before the attack runs. The list is not cleared
    /// here.
    /// </summary>
    public IReadOnlyList<AttackResult> PerformRegisteredMeleeAttacks(TimedEvent timedEvent, bool playerPerformedInput, AttackResponse attackResponse, double time)
    {
        var attackResults = new List<AttackResult>();
        foreach (var meleeAttack in registeredMeleeAttacks.ToList())
        {
            if(meleeAttack.User.GetComponent<Entity>().CurrentHealth <= 0)
            {
                continue;
            }
            var dir = meleeAttack.User.transform.forward.TopDown3DTo2D();
            var obstacles = meleeAttack.GetObstaclesToDestroy(dir);
            foreach (var obstacle in obstacles)
            {
                obstacle.Destruct();
            }
            var attackResult = meleeAttack.Perform(timedEvent, playerPerformedInput, attackResponse, time);
            // The wrapped result has no executed targets and is never flagged as part of a double
            // attack.
            attackResults.Add(new AttackResult(meleeAttack.User, attackResult.TargetHits, new Entity[0], false));

            // A null response selects OnPass; any other response selects OnResponse.
            if (attackResponse != null)
            {
                meleeAttack.OnResponse?.Invoke(attackResponse);
            }
            else
            {
                meleeAttack.OnPass?.Invoke();
            }
        }
        return attackResults;
    }

    /// <summary>
    /// Shared resolver for time-window parryable attacks: each live owner attacks toward the
    /// player, over a copy of attacks. clearAttacksList runs once after the loop, even when every
    /// owner was skipped.
    /// </summary>
    public List<TResult> PerformRegisteredParryableAttacks<TAttack, TResult>(List<TAttack> attacks, Action clearAttacksList, EnemyController parryMatchedEnemy, TimedEvent timedEvent, bool playerPerformedInput, AttackResponse attackResponse, double time)
        where TAttack : ITimeWindowParryableAttack<TResult>
        where TResult : class
    {
        var results = new List<TResult>();
        foreach (var hfAttack in attacks.ToList())
        {
            var owner = hfAttack.Owner;
            // Owners with zero or less health are skipped and add no result.
            if(owner.Entity.CurrentHealth <= 0)
            {
                continue;
            }
            // Aims at the end of the player's registered movement when one exists, otherwise at
            // the player's current position.
            var attackReferencePosition = RegisteredPlayerMovement == null ? Player.GetComponent<Player>().CharacterMovement.Position : RegisteredPlayerMovement.EndPosition;
            var directionTo2D = (attackReferencePosition - owner.CharacterMovement.Position).TopDown3DTo2D();
            // Normalizing gives a unit direction whatever the distance; Unity returns a zero
            // vector when the owner stands on the reference point.
            var playerDirection = directionTo2D.normalized;
            TResult attackResult;
            // Only the parry-matched enemy attacks the player's entity directly; every other owner
            // uses PerformWithDash.
            if (owner != parryMatchedEnemy)
            {
                attackResult = hfAttack.PerformWithDash(timedEvent, playerDirection, playerPerformedInput, attackResponse, time);
            }
            else
            {
                attackResult = hfAttack.Perform(Player.GetComponent<Player>().Entity, timedEvent, playerDirection, playerPerformedInput, attackResponse, time);
            }

            // Unlike the melee path, obstacles are destroyed after the attack, along the direction
            // toward the player.
            var obstaclesToDestroy = hfAttack.GetObstaclesToDestroy(playerDirection);
            foreach (var obstacle in obstaclesToDestroy)
            {
                obstacle.Destruct();
            }
            results.Add(attackResult);
        }
        clearAttacksList();
        return results;
    }

    public void RegisterEnemyLightAttack(TimeWindowEnemyLightAttack attack)
    {
        registeredEnemyLightAttacks.Add(attack);
    }

    public void UnregisterEnemyLightAttack(TimeWindowEnemyLightAttack attack)
    {
        registeredEnemyLightAttacks.Remove(attack);
    }

    /// <summary>
    /// Resolves the registered light attacks against this beat's response, then clears them; each
    /// hit result is wrapped in the manager's AttackResult with its double-attack flag.
    /// </summary>
    public IReadOnlyList<AttackResult> PerformRegisteredLightAttacks(EnemyController parryMatchedEnemy, TimedEvent timedEvent, bool playerPerformedInput, AttackResponse attackResponse, double time)
    {
        // Passing Clear as the callback empties the light-attack list after resolution.
        var results = PerformRegisteredParryableAttacks<TimeWindowEnemyLightAttack, AttackHit.Result>(registeredEnemyLightAttacks, registeredEnemyLightAttacks.Clear, parryMatchedEnemy, timedEvent, playerPerformedInput, attackResponse, time);
        return results.Select(x => new AttackResult(x.User, x.TargetHits, x.ExecutedTargets, x.IsPartOfDoubleAttack)).ToList();
    }
    /// <summary>
    /// Follows the melee path's skip and callback rules, but no obstacles are queried, and the list
    /// is left for ClearRegisteredActions.
    /// </summary>
    public IReadOnlyList<IRangedDestructibleAttack.AttackResult> PerformRegisteredRangedAttacks(TimedEvent timedEvent, bool playerPerformedInput, AttackResponse attackResponse, double time)
    {
        var attackResults = new List<IRangedDestructibleAttack.AttackResult>();
        foreach (var rangedAttack in registeredRangedAttacks.ToList())
        {
            if(rangedAttack.User.GetComponent<Entity>().CurrentHealth <= 0)
            {
                continue;
            }
            var attackResult = rangedAttack.Perform(timedEvent, playerPerformedInput, attackResponse, time);
            attackResults.Add(attackResult);

            if (attackResponse != null)
            {
                rangedAttack.OnResponse?.Invoke(attackResponse);
            }
            else
            {
                rangedAttack.OnPass?.Invoke();
            }
        }

        return attackResults;
    }

    public IReadOnlyList<AttackResult> PerformRegisteredAttacks(AttackResponse attackResponse)
    {
        var attackResults = new List<AttackResult>();
        // Iterates a copy of the dictionary, so response or pass callbacks can change
        // registrations without breaking the enumeration.
        foreach (var action in new Dictionary<IEnemyAttack, RegisteredAttackData>(registeredAttacks))
        {
            var enemyAttack = action.Key;
            if (enemyAttack == null)
            {
                continue;
            }

            // Unlike the melee and ranged paths, an attacker without an Entity is not skipped.
            var enemy = enemyAttack.User.GetComponent<Entity>();
            if(enemy != null && enemy.CurrentHealth <= 0)
            {
                continue;
            }

            var enemyAction = action.Value;
            // Perform always gets null here; the response only decides which callback runs
            // afterwards.
            var attackResult = enemyAttack.Perform(null);
            attackResults.Add(attackResult);
            if (attackResponse != null)
            {
                enemyAction.OnReponse?.Invoke(attackResponse);
            }
            else
            {
                enemyAction.OnPass?.Invoke();
            }
        }
        // Clearing here also drops melee and ranged attacks, so within a beat those must be
        // performed before this.
        ClearRegisteredActions();
        return attackResults;
    }

    /// <summary>
    /// True when either half-beat list holds anything, for example no custom half-beat attacks but
    /// one light attack.
    /// </summary>
    public bool HalfBeatAttacksPresent() => registeredHalfBeatAttacks.Count + registeredHalfBeatLightAttacks.Count > 0;

    /// <summary>
    /// Groups light attacks by their half-beat event, so each group is resolved with its own event.
    /// For example, two attacks on event A and one on event B make two resolver calls.
    /// </summary>
    public List<HalfBeatAttackResult> PerformRegisteredHalfBeatLightAttacks(EnemyController parryMatchedEnemy, bool playerPerformedInput, AttackResponse attackResponse, double time)
    {
        var attacksGroups = registeredHalfBeatLightAttacks.GroupBy(x => x.HalfBeatTimedEvent);
        var results = new List<HalfBeatAttackResult>();
        foreach (var attacksGroup in attacksGroups)
        {
            var timedEvent = attacksGroup.Key;
            var attacksList = attacksGroup.ToList();
            // The no-op clear leaves the temporary group list alone; the shared list is cleared
            // once, after all groups.
            var groupResult = PerformRegisteredParryableAttacks<TimeWindowEnemyHalfBeatLightAttack, HalfBeatAttackResult>(attacksList, () => { }, parryMatchedEnemy, timedEvent, playerPerformedInput, attackResponse, time);

            results.AddRange(groupResult);
        }
        registeredHalfBeatLightAttacks.Clear();
        return results;
    }

    /// <summary>
    /// Runs each registered half-beat action with no health check and empties the list afterwards.
    /// </summary>
    public List<(GameObject User, HalfBeatAttackResult AttackResult)> PerformRegisteredHalfBeatAttacks(AttackResponse attackResponse)
    {
        var results = new List<(GameObject User, HalfBeatAttackResult AttackResult)>();
        foreach (var attack in registeredHalfBeatAttacks)
        {
            var attackResult = attack.AttackAction.Invoke(attackResponse);
            results.Add((attack.User, attackResult));
        }
        registeredHalfBeatAttacks.Clear();
        return results;
    }

    /// <summary>
    /// Leaves half-beat, enemy light and hold-attack registrations in place.
    /// </summary>
    public void ClearRegisteredActions()
    {
        registeredAttacks.Clear();
        registeredMeleeAttacks.Clear();
        registeredRangedAttacks.Clear();
    }

    public bool EnemyHasRegisteredAttack(Entity enemyController)
    {
        return this.EnemyHasRegisteredAttack(enemyController, out _);
    }

    /// <summary>
    /// Searches only melee and ranged registrations; dictionary attacks, light attacks and hold
    /// routines are not considered.
    /// </summary>
    public bool EnemyHasRegisteredAttack(Entity enemyController, out IAttack attack)
    {
        // FirstOrDefault yields null when nothing matches, which makes the result false.
        attack = this.registeredAttackTypes.FirstOrDefault(x => x.User == enemyController.gameObject);
        return attack != null;
    }

    /// <summary>
    /// Removes the routine without running OnFinished or interrupting the owner's sequence.
    /// </summary>
    public void UnregisterOverheadAttack(OverheadAttack attack)
    {
        registeredOverheadAttackRoutines.RemoveAll(x => x.Attack == attack);
    }

    public void UnregisterGrabAttack(GrabAttack attack)
    {
        registeredGrabAttackRoutines.RemoveAll(x => x.Attack == attack);
    }

    /// <summary>
    /// Interrupts each owner's sequence and its current action. The routines are dropped
    /// without running OnFinished.
    /// </summary>
    public void InterruptHoldAttackCoroutines()
    {
        foreach (var overheadAttackRoutine in registeredOverheadAttackRoutines.ToArray())
        {
            overheadAttackRoutine.Attack.User.GetComponent<EnemyController>().SequenceController.InterruptSequence(interruptCurrentAction: true);
        }

        registeredOverheadAttackRoutines.Clear();

        foreach (var grabAttackRoutine in registeredGrabAttackRoutines.ToArray())
        {
            grabAttackRoutine.Attack.User.GetComponent<EnemyController>().SequenceController.InterruptSequence(interruptCurrentAction: true);
        }

        registeredGrabAttackRoutines.Clear();
    }

    public void UpdateOverheadAttacksState(TimeWindowManager.PlayerResponse playerResponse, Player player, TimedEvent timedEvent, out bool anyClashEngaged, out bool clashSuccessfulResponse, out bool playerTakenHit, out GameObject attacker)
    {
        this.UpdateHoldAttackRoutines(registeredOverheadAttackRoutines, playerResponse, player, timedEvent, out anyClashEngaged, out clashSuccessfulResponse, out playerTakenHit, out attacker);
    }

    public void UpdateGrabAttacksState(TimeWindowManager.PlayerResponse playerResponse, Player player, TimedEvent timedEvent, out bool anyClashEngaged, out bool clashSuccessfulResponse, out bool playerTakenHit, out GameObject attacker)
    {
        this.UpdateHoldAttackRoutines(registeredGrabAttackRoutines, playerResponse, player, timedEvent, out anyClashEngaged, out clashSuccessfulResponse, out playerTakenHit, out attacker);
    }


    /// <summary>
    /// Builds a four-step routine for the overhead attack and runs its first step at once, with no
    /// player response. It registers the routine only afterwards, so the next
    /// UpdateOverheadAttacksState runs the second step.
    /// </summary>
    public void RegisterOverheadAttack(OverheadAttack overheadAttack, TimedEvent timedEvent, Action onFinished)
    {
        var overheadAttackRoutine = new HoldAttackRoutine(overheadAttack, new Action<HoldAttackRoutineStepContext>[]
        {
            (stepContext) =>
            {
                overheadAttack.FirstBeat(stepContext.TimedEvent);
            },
            (stepContext) =>
            {
                overheadAttack.SecondBeat(stepContext.PlayerResponse, stepContext.Player, stepContext.TimedEvent, out var clashEngagedThisCycle, out var playerTookHitThisCycle);
                if (clashEngagedThisCycle)
                {
                    stepContext.NotifyClashEngaged();
                }
                if (playerTookHitThisCycle)
                {
                    // Passes the overhead attack's user as the attacker, and it ends up in the out
                    // attacker value.
                    stepContext.NotifyPlayerTakenHit(overheadAttack.User);
                }
            },
            (stepContext) =>
            {
                // A dodge counts both as wanting to clash and as releasing the clash, and with no
                // response both are false. For example, ReleasedClash false with Dodge true gives
                // true for both.
                var wantsToClash = stepContext.PlayerResponse?.AttackResponse?.Dodge ?? false;
                var releasedClash = (stepContext.PlayerResponse?.ReleasedClash ?? false) || wantsToClash;
                overheadAttack.ThirdBeat(stepContext.TimedEvent, releasedClash, wantsToClash, out var successfulClashResponseThisCycle, out var playerTookHitThisCycle);
                if (successfulClashResponseThisCycle)
                {
                    stepContext.NotifyClashSuccessfulResponse();
                }
                if (playerTookHitThisCycle)
                {
                    stepContext.NotifyPlayerTakenHit(overheadAttack.User);
                }
            },
            (_) =>
            {
                overheadAttack.FourthBeat();
            }
        }, overheadAttack.InterruptAtEvent, onFinished);
        overheadAttackRoutine.PerformStepAndUpdateCounter(new HoldAttackRoutineStepContext(null, Player.GetComponent<Player>(), timedEvent));
        registeredOverheadAttackRoutines.Add(overheadAttackRoutine);
    }

    /// <summary>
    /// Has the same four-step shape as the overhead routine. Its third step passes ReleasedGrab as
    /// the release flag and never signals a wish to clash.
    /// </summary>
    public void RegisterGrabAttack(GrabAttack grabAttack, TimedEvent timedEvent, Action onFinished)
    {
        var grabAttackRoutine = new HoldAttackRoutine(grabAttack, new Action<HoldAttackRoutineStepContext>[]
        {
            (stepContext) =>
            {
                grabAttack.FirstBeat(stepContext.TimedEvent);
            },
            (stepContext) =>
            {
                grabAttack.SecondBeat(stepContext.PlayerResponse, stepContext.Player, stepContext.TimedEvent, out var clashEngagedThisCycle, out var playerTookHitThisCycle);
                if (clashEngagedThisCycle)
                {
                    stepContext.NotifyClashEngaged();
                }
                if (playerTookHitThisCycle)
                {
                    stepContext.NotifyPlayerTakenHit(grabAttack.User);
                }
            },
            (stepContext) =>
            {
                grabAttack.ThirdBeat(stepContext.TimedEvent, stepContext.PlayerResponse?.ReleasedGrab ?? false, false,  out var successfulClashResponseThisCycle, out var playerTookHitThisCycle);
                if (successfulClashResponseThisCycle)
                {
                    stepContext.NotifyClashSuccessfulResponse();
                }
                if (playerTookHitThisCycle)
                {
                    stepContext.NotifyPlayerTakenHit(grabAttack.User);
                }
            },
            (_) =>
            {
                grabAttack.FourthBeat();
            }
        }, grabAttack.InterruptAtEvent, onFinished);
        grabAttackRoutine.PerformStepAndUpdateCounter(new HoldAttackRoutineStepContext(null, Player.GetComponent<Player>(), timedEvent));
        registeredGrabAttackRoutines.Add(grabAttackRoutine);
    }

    /// <summary>
    /// All routines step with one shared context, which collects clash and hit notifications. Its
    /// state becomes the out values after finished routines are handled.
    /// </summary>
    private void UpdateHoldAttackRoutines(List<HoldAttackRoutine> holdAttackRoutines, TimeWindowManager.PlayerResponse playerResponse, Player player, TimedEvent timedEvent, out bool anyClashEngaged, out bool successfulClashResponse, out bool playerTakenHit, out GameObject attacker)
    {
        var sharedContext = new HoldAttackRoutineStepContext(playerResponse, player, timedEvent);
        foreach (var overheadAttackRoutine in holdAttackRoutines.ToList())
        {
            // Skips a routine that an earlier routine's step removed from the list during this
            // pass.
            if(!holdAttackRoutines.Contains(overheadAttackRoutine))
            {
                continue;
            }
            // Each step advances the routine's counter, so a routine moves one beat per update.
            overheadAttackRoutine.PerformStepAndUpdateCounter(sharedContext);
        }

        // Finished routines run OnFinished and are then removed, so none is stepped again.
        var finishedOverheadAttackRoutines = holdAttackRoutines.Where(x => x.Finished);
        foreach (var finishedOverheadAttackRoutine in finishedOverheadAttackRoutines)
        {
            finishedOverheadAttackRoutine.OnFinished?.Invoke();
        }
        holdAttackRoutines.RemoveAll(x => x.Finished);

        anyClashEngaged = sharedContext.ClashEngaged;
        successfulClashResponse = sharedContext.ClashSuccessfulResponse;
        playerTakenHit = sharedContext.PlayerTakenHit;
        attacker = sharedContext.PlayerTakenHitAttacker;
    }

    /// <summary>
    /// Each routine reports which enemies its state hits on this event. Each non-boss among them
    /// takes the configured friendly-fire damage, pushed away from the grenade's target position.
    /// </summary>
    public void UpdateGrenadeThrowRoutinesForEnemies(TimedEvent timedEvent)
    {
        foreach (var grenadeThrowRoutine in grenadeThrowRoutines.ToList())
        {
            var enemyCasualties = grenadeThrowRoutine.GetStateEnemyCasualties(timedEvent);
            foreach (var enemy in enemyCasualties)
            {
                if (enemy.AI.IsBoss)
                {
                    continue;

                }
                // The direction points from the grenade's target to the enemy and is passed as the
                // attack force.
                var direction = (enemy.CharacterMovement.Position - grenadeThrowRoutine.TargetPosition).normalized;
                enemy.Entity.DealDamage(GameManager.Instance.GameConfig.GrenadeFriendlyFireDamage, attackForce: direction.TopDown3DTo2D());
            }
        }
    }

    /// <summary>
    /// Iterates a copy so finished routines can be removed inside the loop; those removals do not
    /// raise OnGrenadeThrowRoutineRemoved.
    /// </summary>
    public void UpdateGrenadeThrowRoutines(TimedEvent timedEvent)
    {
        var startingInExplosion = false;
        var endingInExplosion = false;
        foreach (var grenadeThrowRoutine in grenadeThrowRoutines.ToList())
        {
            var updateResult = grenadeThrowRoutine.UpdateState(timedEvent);
            if(updateResult.StartedInExplosion)
            {
                startingInExplosion = true;
            }
            if(updateResult.EndedInExplosion)
            {
                endingInExplosion = true;
            }
            if(updateResult.Finished)
            {
                grenadeThrowRoutines.Remove(grenadeThrowRoutine);
            }
        }

        // The flags gather over all routines. One routine starting in an explosion and another
        // ending in one together cost the player 1 damage, once per call.
        if(startingInExplosion && endingInExplosion)
        {
            Player.GetComponent<Entity>().DealDamage(1);
        }
    }

    public void RegisterGrenadeThrowRoutine(GrenadeThrowRoutine grenadeThrowRoutine)
    {
        grenadeThrowRoutines.Add(grenadeThrowRoutine);
        OnGrenadeThrowRoutineAdded?.Invoke(grenadeThrowRoutine);

    }

    public void UnregisterGrenadeThrowRoutine(GrenadeThrowRoutine grenadeThrowRoutine)
    {
        grenadeThrowRoutines.Remove(grenadeThrowRoutine);
        OnGrenadeThrowRoutineRemoved?.Invoke(grenadeThrowRoutine);
    }

    /// <summary>
    /// Interrupts at most one attack of the enemy; a null enemy is a no-op. It tries, in order, the
    /// enemy's light attack, then an overhead and then a grab routine, then a ranged attack, then a
    /// melee attack.
    /// </summary>
    public void InterruptEnemyWithKick(EnemyController enemy, TimedEvent timedEvent)
    {
        if(enemy == null)
        {
            return;
        }
        // Light attacks match on Owner directly; the other kinds compare the EnemyController on
        // the attack's user.
        var lightAttack = registeredEnemyLightAttacks.Find(x => x.Owner == enemy);
        if(lightAttack != null)
        {
            lightAttack.InterruptByKick(timedEvent);
            return;
        }
        var holdAttackRoutine = registeredOverheadAttackRoutines.Concat(registeredGrabAttackRoutines).ToList().Find(x => x.Attack.User.GetComponent<EnemyController>() == enemy);
        if (holdAttackRoutine != null)
        {
            holdAttackRoutine.InterruptAtEvent(timedEvent);
            return;
        }
        var rangedAttack = registeredRangedAttacks.Find(x => x.User.GetComponent<EnemyController>() == enemy);
        if (rangedAttack != null)
        {
            rangedAttack.InterruptByKick(timedEvent);
            return;
        }
        var meleeAttack = registeredMeleeAttacks.Find(x => x.User.GetComponent<EnemyController>() == enemy);
        if (meleeAttack != null)
        {
            meleeAttack.InterruptAtEvent(timedEvent);
            return;
        }
    }

    /// <summary>
    /// Immutable start and end of a movement; parryable attacks aim at the player movement's
    /// EndPosition.
    /// </summary>
    public class WindowMovement
    {
        public GameObject User { get; }
        public Vector3 StartPosition { get; }
        public Vector3 EndPosition { get; }
        public WindowMovement(GameObject user, Vector3 startPosition, Vector3 endPosition)
        {
            User = user;
            StartPosition = startPosition;
            EndPosition = endPosition;
        }
    }
}
