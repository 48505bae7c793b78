/*
 * Gathers the combat references of one character, mostly serialized fields set in the Inspector,
 * into one component that other code can read. The rhythm context, beat system and combat manager
 * come from value providers and are looked up again on each access, so they follow whatever the
 * provider holds at that moment. The range reference attack is read through an EnemyAttackCtr, and
 * only the four melee attack actions have public setters.
 */
using UnityEngine;

public class CombatToolkit : MonoBehaviour
{
    [field: SerializeField]
    public Entity Owner { get; private set; }

    [field: SerializeField]
    public CharacterDirection CharacterDirection { get; private set; }

    [field: SerializeField]
    public EnemyShield Barrier { get; private set; }

    [field: SerializeField]
    private ValueProvider<RythmContext> RythmContextProvider { get; set; }
    
    /// <summary>
    /// Reads the provider's result on each call and caches nothing, so it follows a change of
    /// rhythm context.
    /// </summary>
    public BeatSystem BeatSystem => RythmContextProvider.Result.GetValue().BeatSystem;
    public RythmContext RhythmContext => RythmContextProvider.Result.GetValue();

    [field: SerializeField]
    private ValueProvider<CombatManager> CombatManagerProvider { get; set; }

    /// <summary>
    /// Resolved on each access in the same way as the rhythm context.
    /// </summary>
    public CombatManager CombatManager => CombatManagerProvider.Result.GetValue();



    [field: SerializeField]
    public EnemyController EnemyController { get; private set; }

    [field: SerializeField]
    public EnemyAISystems.EnemyAI EnemyAI { get; private set; }

    [field: SerializeField]
    public DashAction DashAction { get; private set; }

    [field: SerializeField]
    private EnemyAttackCtr RangeReferenceAttackCtr { get; set; }
    /// <summary>
    /// Exposes only the IEnemyAttack held in the serialized attack container's Result.
    /// </summary>
    public IEnemyAttack RangeReferenceAttack => RangeReferenceAttackCtr.Result;

    /// <summary>
    /// This action and the next three have public setters, so other code can swap them at runtime.
    /// The remaining actions can only be set from the Inspector.
    /// </summary>
    [field: SerializeField]
    public EnemyLightAttackAction LightAttackComboAction { get; set; }

    [field: SerializeField]
    public EnemyLightAttackDoubleAction LightAttackDoubleAction { get; set; }

    [field: SerializeField]
    public OverheadAttackAction OverheadAttackAction { get; set; }

    [field: SerializeField]
    public GrabAttackAction GrabAttackAction { get; set; }

    [field: SerializeField]
    public EnemyShootAttackAction ShootAttack { get; private set; }

    [field: SerializeField]
    public EnemyShootPenetratingAttackAction ShootPenetratingAttack { get; private set; }

    [field: SerializeField]
    public EnemyShootAttackDoubleAction ShootAttackDoubleAction { get; private set; }

    [field: SerializeField]
    public SweepAttackAction SweepAttackAction { get; private set; }

    [field: SerializeField]
    public AreaAttackAction ThrustAreaAttackAction { get; private set; }

    [field: SerializeField]
    public RangedAreaAttackAction RangedAreaAttackAction { get; private set; }

    [field: SerializeField]
    public ThrustAttackAction ThrustAttackAction { get; private set; }

    [field: SerializeField]
    public EnemyThrustAttackDoubleAction ThrustAttackDoubleAction { get; private set; }

    [field: SerializeField]
    public GrenadeThrowAttackAction GrenadeThrowAttackAction { get; private set; }
}
