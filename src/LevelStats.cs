/*
 * Holds the counters and the single bool stat for one level, plus kicked, shot and thrown-at flags
 * for each enemy keyed by entity. The flags feed the check for an enemy hit by all three powers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class LevelStats
{
	public class EnemyData
	{
		public bool Kicked { get; set; }

		public bool Shot { get; set; }

		public bool ThrownAt { get; set; }
	}

	public IntGameplayStat EnemiesKilledWithCritShot { get; } = new IntGameplayStat();

	public IntGameplayStat PlayerParriedRangedAttacks { get; } = new IntGameplayStat();

	public IntGameplayStat EnemiesKilledByKickHazard { get; } = new IntGameplayStat();

	public IntGameplayStat EnemiesKilledByKickIntoTraffic { get; } = new IntGameplayStat();

	public IntGameplayStat MultipleAttacksParriedAtOnce { get; } = new IntGameplayStat();

	public IntGameplayStat ShootPowerUses { get; } = new IntGameplayStat();

	public IntGameplayStat KickPowerUses { get; } = new IntGameplayStat();

	public IntGameplayStat ThrowPowerUses { get; } = new IntGameplayStat();

	public IntGameplayStat HitsReceived { get; } = new IntGameplayStat();

	public IntGameplayStat RangedEnemiesKilledWithPistol { get; } = new IntGameplayStat();

	public IntGameplayStat EnemiesKilledWithPistol { get; } = new IntGameplayStat();

	public IntGameplayStat SpawnedRangedEnemies { get; } = new IntGameplayStat();

	public IntGameplayStat EnemiesStunnedWithGong { get; } = new IntGameplayStat();

	public IntGameplayStat EnemiesStunnedWithThrow { get; } = new IntGameplayStat();

	public IntGameplayStat EnemiesKilledWithGrenades { get; } = new IntGameplayStat();

	public IntGameplayStat ThrownGrenades { get; } = new IntGameplayStat();

	public IntGameplayStat GrenadesThrownBack { get; } = new IntGameplayStat();

	public IntGameplayStat HighestComboStreak { get; } = new IntGameplayStat();

	public BoolGameplayStat WonOptionalFight { get; } = new BoolGameplayStat();

	public IntGameplayStat EnemiesKilledByElectricFloor { get; } = new IntGameplayStat();

	/// <summary>
	/// Entries are created lazily by GetEnemyData and removed only by ClearEnemyDatas.
	/// </summary>
	private Dictionary<Entity, EnemyData> enemyDatas = new Dictionary<Entity, EnemyData>();

	/// <summary>
	/// Returns every public instance property.
	/// </summary>
	public IReadOnlyList<PropertyInfo> GetAllStatProperties()
	{
		// Reflection does not guarantee the order of the returned properties, so callers should
		// not depend on it.
		return typeof(LevelStats).GetProperties(BindingFlags.Instance | BindingFlags.Public);
	}

	public bool CheckAnyEnemyHitByAllPowers()
	{
		// True only when one single enemy has all three flags; flags spread across different
		// enemies do not count.
		return enemyDatas.Values.Any((EnemyData x) => x.Kicked && x.Shot && x.ThrownAt);
	}

	public bool AnyPowerUsed()
	{
		// True once any of the three power counters is above zero.
		return ShootPowerUses.Value > 0 || KickPowerUses.Value > 0 || ThrowPowerUses.Value > 0;
	}

	public EnemyData GetEnemyData(Entity entity)
	{
		// Creates an empty entry on first lookup, so the result is never null and later flag
		// writes persist.
		if (!enemyDatas.ContainsKey(entity))
		{
			enemyDatas.Add(entity, new EnemyData());
		}
		return enemyDatas[entity];
	}

	public void ClearEnemyDatas()
	{
		enemyDatas.Clear();
	}
}
