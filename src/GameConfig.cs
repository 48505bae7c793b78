/*
 * A ScriptableObject asset that holds gameplay tuning: timing windows, health, flow, action costs,
 * damage values, keychains and enemy pacing, many of them set per difficulty. Difficulty-based
 * entries are initialised from plain values through the implicit conversion. OnValidate resets the
 * timing window's range bounds whenever the asset is edited. A few static toggles live here too
 * and are not saved with the asset.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "GameConfig")]
public class GameConfig : ScriptableObject
{
	/// <summary>
	/// The default window is -0.15 to 0.15, inside the fixed -0.2 to 0.2 bounds.
	/// </summary>
	[field: MinMaxRange(-0.2f, 0.2f)]
	[field: SerializeField]
	public DifficultyBasedTimeWindowRange TimeWindowRange { get; private set; } = new DifficultyBasedTimeWindowRange(new RangedFloat
	{
		minValue = -0.15f,
		maxValue = 0.15f
	});


	/// <summary>
	/// Its constructor's Validate sets the same bounds, but OnValidate re-applies them only to
	/// TimeWindowRange.
	/// </summary>
	[field: SerializeField]
	public DifficultyBasedTimeWindowRange RecoveryTimeWindowRange { get; private set; } = new DifficultyBasedTimeWindowRange(new RangedFloat
	{
		minValue = -0.15f,
		maxValue = 0.15f
	});


	/// <summary>
	/// Assigning 5 goes through the implicit conversion, which fills all four difficulties with 5.
	/// </summary>
	[field: SerializeField]
	public DifficultyBasedField<int> PlayerMaxHealth { get; private set; } = 5;


	[field: SerializeField]
	public int MaxFlow { get; private set; } = 100;


	[field: Tooltip("Flow decrease per beat")]
	[field: SerializeField]
	public int FlowDecreaseRate { get; private set; } = 4;


	[field: SerializeField]
	public int ExecuteFlowReward { get; private set; } = 10;


	[field: Tooltip("How many empty/inactive beats are allowed before consecutive moves combo resets")]
	[field: SerializeField]
	public int AllowedInactiveBeats { get; private set; } = 4;


	/// <summary>
	/// The defaults are 3, 6 and 9; FlowConfigLoader passes the whole array to Flow.
	/// </summary>
	[field: SerializeField]
	public int[] ConsecutiveMovesFlowReward { get; private set; } = new int[3] { 3, 6, 9 };


	[field: SerializeField]
	public int ThrowCost { get; private set; } = 10;


	[field: SerializeField]
	public int KickFlowCost { get; private set; } = 20;


	[field: SerializeField]
	public int GunShotFlowCost { get; private set; } = 30;


	[field: SerializeField]
	public int FlayAttackCost { get; private set; } = 40;


	[field: Space]
	[field: SerializeField]
	public int ThrowDefaultStaminaDamage { get; private set; } = 4;


	[field: Space]
	[field: SerializeField]
	public int ThrowBossBalanceDamage { get; private set; } = 4;


	[field: SerializeField]
	public int GrenadeThrowBossBalanceDamage { get; private set; } = 6;


	/// <summary>
	/// This is static, so it is shared across every GameConfig and not saved in the asset.
	/// </summary>
	public static bool ParryDamageEnabled { get; set; } = false;


	[field: SerializeField]
	public Keychain[] Keychains { get; private set; }


	[field: SerializeField]
	public DifficultyBasedField<int> AvailableKeychainSlots { get; private set; } = 3;


	/// <summary>
	/// Chapters here count from 1. SlotsUnlockChaptersIndices subtracts one from each, so 1, 3, 5
	/// become 0, 2, 4.
	/// </summary>
	[field: SerializeField]
	private int[] SlotsUnlockChapters { get; set; } = new int[3] { 1, 3, 5 };


	public int[] SlotsUnlockChaptersIndices => SlotsUnlockChapters.Select((int x) => x - 1).ToArray();

	[field: SerializeField]
	public DifficultyBasedField<int> CooldownBetweenEnemies { get; private set; } = 4;


	[field: SerializeField]
	public DifficultyBasedField<int> PauseAfterKill { get; private set; } = 2;


	[field: SerializeField]
	public DifficultyBasedField<bool> AllowMutlipleEnemiesAttackingAtOnce { get; private set; } = true;


	[field: Space]
	[field: SerializeField]
	public bool PlayerPostureBreakingEnabled { get; private set; } = true;


	[field: SerializeField]
	public DifficultyBasedField<int> ConsecutiveAttacksForPlayerPostureBreak { get; private set; } = 2;


	[field: SerializeField]
	public DifficultyBasedField<int> CooldownAfterPlayerPostureBreak { get; private set; } = 3;


	[field: SerializeField]
	public int GrenadeExplosionDelay { get; private set; } = 2;


	[field: SerializeField]
	public int GrenadeDamageToEnemies { get; private set; } = 4;


	[field: SerializeField]
	public int GrenadeFriendlyFireDamage { get; private set; } = 2;


	[field: SerializeField]
	public int HazardDefaultHealthDamage { get; private set; } = 5;


	[field: SerializeField]
	public int HazardDefaultBalanceDamage { get; private set; } = 5;


	[field: SerializeField]
	public int ExplosiveHazardDefaultHealthDamage { get; private set; } = 4;


	[field: SerializeField]
	public int ExplosiveHazardDefaultBalanceDamage { get; private set; } = 5;


	[field: SerializeField]
	public int ElectricFloorDamage { get; private set; } = 1;


	[field: SerializeField]
	public int ElectricFloorBalanceDamage { get; private set; } = 1;


	public static bool DamageInsteadOfExecute { get; set; } = true;


	public static bool ToggleBalanceBarUI { get; set; } = true;


	/// <summary>
	/// Runs in the editor when the asset is loaded or changed, resetting the TimeWindowRange bounds
	/// after inspector edits.
	/// </summary>
	private void OnValidate()
	{
		TimeWindowRange.Validate();
	}

	/// <summary>
	/// Rewrites Keychains on this asset in place. Keychains with a target level sort by that
	/// level's index in allLevels, and those without one go last. A target level not in the list
	/// gets index -1 and sorts first. OrderBy is stable, so ties keep their current order.
	/// </summary>
	public void OrderKeychains(IReadOnlyList<Level> allLevels)
	{
		List<Level> allLevelsList = allLevels.ToList();
		Keychains = Keychains.OrderBy((Keychain x) => ((Object)x.TargetLevel != (Object)null) ? allLevelsList.IndexOf(x.TargetLevel) : int.MaxValue).ToArray();
	}
}
