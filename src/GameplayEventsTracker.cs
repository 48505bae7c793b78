/*
 * Collects per-level gameplay statistics into one LevelStats object by subscribing to player,
 * combat, rhythm and spawner events. Init registers each statistic as a LevelStat holding up to
 * three callbacks: a one-time subscription, an optional per-level hook and a reset. All
 * subscriptions run once at the end of Init. After that, level start, restart and finish events
 * from the levels player drive the other two hooks, and finishing publishes the stats. A short
 * history of recent kicks is matched against vehicle lane hazard hits to count enemies kicked into
 * traffic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MibeNo;
using UnityEngine;
using MibeNo.MovementSystems;

public class GameplayEventsTracker : MonoBehaviour
{
	/// <summary>
	/// Kept so OnDestroy can detach the three level lifecycle handlers added at the end of Init.
	/// </summary>
	private LevelsPlayer levelsPlayer;

	private CombatManager combatManager;

	/// <summary>
	/// Read again in LaneHazard_OnHit to get the beat of the current timed event.
	/// </summary>
	private RythmContext rhythmContext;

	private Level trackedLevel;

	/// <summary>
	/// Recent kicked entities paired with the timed event of the kick, oldest first; after each
	/// kick the list is trimmed to at most 9 entries.
	/// </summary>
	private List<KeyValuePair<Entity, TimedEvent>> enemyKickedEvents = new List<KeyValuePair<Entity, TimedEvent>>();

	/// <summary>
	/// Lane hazards whose OnHit already has LaneHazard_OnHit attached; the set stops a hazard from
	/// being subscribed twice.
	/// </summary>
	private HashSet<VehicleLaneHazard> trackedLaneHazards = new HashSet<VehicleLaneHazard>();

	public LevelStats LevelStats { get; private set; } = new LevelStats();

	/// <summary>
	/// Registered statistic hooks in registration order; every loop below runs them in that order.
	/// </summary>
	private List<LevelStat> stats = new List<LevelStat>();

	public event Action<Level, LevelStats> OnLevelFinishedStats;

	/// <summary>
	/// Raised from LaneHazard_OnHit when a hazard hits an entity matched to a recent kick.
	/// </summary>
	public event Action RecentlyKickedEnemyHitByVehicle;

	/// <summary>
	/// Raised on every change to the shoot, kick or throw counters while some enemy has all three
	/// flags set, so it can fire repeatedly.
	/// </summary>
	public event Action EnemyHitByAllPowers;

	/// <summary>
	/// Any callback left null is skipped by LevelStat, so a stat can register only the hooks it
	/// needs.
	/// </summary>
	private void RegisterLevelStat(Action onGameplayStart = null, Action onLevelStart = null, Action reset = null)
	{
		stats.Add(new LevelStat(onGameplayStart, onLevelStart, reset));
	}

	/// <summary>
	/// Must run before any level starts, because the event subscriptions and the level lifecycle
	/// hooks are only attached here.
	/// </summary>
	public void Init(Player player, CombatManager combatManager, RythmContext rhythmContext, LevelsPlayer levelsPlayer)
	{
		this.levelsPlayer = levelsPlayer;
		this.combatManager = combatManager;
		this.rhythmContext = rhythmContext;
		// Counts a kick as a power use only when it produced a non-null attack result.
		RegisterLevelStat(delegate
		{
			player.PlayerTimedActions.KickPerformed += delegate(AttackResult result, TimedEvent _)
			{
				if (result != null)
				{
					LevelStats.KickPowerUses.Add(1);
				}
			};
		}, null, delegate
		{
			LevelStats.KickPowerUses.Reset();
		});
		// Registers only a reset, which clears the per-enemy kicked, shot and thrown-at flags.
		RegisterLevelStat(null, null, delegate
		{
			LevelStats.ClearEnemyDatas();
		});
		// Records every kicked target whose CorrectResponse is false, both as a flag and in the
		// recent-kick list. For example, 8 stored entries plus a kick on 3 targets makes 11, which
		// the loop trims to 9.
		RegisterLevelStat(delegate
		{
			player.PlayerTimedActions.KickPerformed += delegate(AttackResult attackResult, TimedEvent timedEvent)
			{
				if (attackResult != null)
				{
					foreach (TargetHit item in from x in attackResult.TargetHits
						where !x.CorrectResponse
						select x)
					{
						enemyKickedEvents.Add(new KeyValuePair<Entity, TimedEvent>(item.Entity, timedEvent));
						LevelStats.GetEnemyData(item.Entity).Kicked = true;
					}
					while (enemyKickedEvents.Count >= 10)
					{
						enemyKickedEvents.RemoveAt(0);
					}
				}
			};
		}, null, delegate
		{
			enemyKickedEvents.Clear();
		});
		RegisterLevelStat(delegate
		{
			// Counts every shot start, whether or not it hits anything.
			player.PlayerActions.ShootAttackAction.onStarted += delegate
			{
				LevelStats.ShootPowerUses.Add(1);
			};
		}, null, delegate
		{
			LevelStats.ShootPowerUses.Reset();
		});
		RegisterLevelStat(delegate
		{
			player.PlayerActions.ShootAttackAction.onStarted += delegate(PlayerShootAttack.AttackResult result)
			{
				foreach (TargetHit targetHit in result.TargetHits)
				{
					LevelStats.GetEnemyData(targetHit.Entity).Shot = true;
				}
			};
		});
		RegisterLevelStat(delegate
		{
			player.PlayerActions.ShootAttackAction.onStarted += delegate(PlayerShootAttack.AttackResult result)
			{
				// For example, three targets, two killed and one of those critical, adds 1.
				int stat = result.TargetHits.Count((TargetHit x) => x.Killed && x.Critical);
				LevelStats.EnemiesKilledWithCritShot.Add(stat);
			};
		}, null, delegate
		{
			LevelStats.EnemiesKilledWithCritShot.Reset();
		});
		RegisterLevelStat(delegate
		{
			player.PlayerActions.ShootAttackAction.onStarted += delegate(PlayerShootAttack.AttackResult result)
			{
				int stat = result.TargetHits.Count((TargetHit x) => x.Killed);
				LevelStats.EnemiesKilledWithPistol.Add(stat);
			};
		}, null, delegate
		{
			LevelStats.EnemiesKilledWithPistol.Reset();
		});
		RegisterLevelStat(delegate
		{
			player.PlayerActions.ShootAttackAction.onStarted += delegate(PlayerShootAttack.AttackResult result)
			{
				// A killed target counts as ranged when its enemy's attack sequence contains a
				// ranged attack. GetComponent runs once for each killed target.
				int stat = result.TargetHits.Count((TargetHit x) => x.Killed && x.Entity.GetComponent<EnemyController>().SequenceController.SequenceContainsRangedAttack());
				LevelStats.RangedEnemiesKilledWithPistol.Add(stat);
			};
		}, null, delegate
		{
			LevelStats.RangedEnemiesKilledWithPistol.Reset();
		});
		RegisterLevelStat(delegate
		{
			player.PlayerActions.ThrowAction.OnPerform += delegate(ThrowAction.Result result)
			{
				LevelStats.ThrowPowerUses.Add(1);
			};
		}, null, delegate
		{
			LevelStats.ThrowPowerUses.Reset();
		});
		RegisterLevelStat(delegate
		{
			// Only throws whose result names an enemy set the thrown-at flag.
			player.PlayerActions.ThrowAction.OnPerform += delegate(ThrowAction.Result result)
			{
				if (result.Enemy != null)
				{
					LevelStats.GetEnemyData(result.Enemy.Entity).ThrownAt = true;
				}
			};
		});
		RegisterLevelStat(delegate
		{
			player.PlayerActions.ParrySuccessAction.OnPerformed += delegate(AttackType attackType)
			{
				// Only parries of Shoot attacks count as parried ranged attacks.
				if (attackType == AttackType.Shoot)
				{
					LevelStats.PlayerParriedRangedAttacks.Add(1);
				}
			};
		}, null, delegate
		{
			LevelStats.PlayerParriedRangedAttacks.Reset();
		});
		RegisterLevelStat(delegate
		{
			combatManager.EnemySpawner.OnEnemySpawned += delegate(EnemyController enemy)
			{
				// Ranged enemies are counted at spawn, by the same sequence test used for the
				// pistol kills.
				if (enemy.SequenceController.SequenceContainsRangedAttack())
				{
					LevelStats.SpawnedRangedEnemies.Add(1);
				}
			};
		}, null, delegate
		{
			LevelStats.SpawnedRangedEnemies.Reset();
		});
		RegisterLevelStat(delegate
		{
			combatManager.EnemySpawner.OnEnemySpawned += delegate(EnemyController enemy)
			{
				// A kill handler is attached to each enemy as it spawns, so only enemies spawned
				// after Init are covered.
				enemy.Entity.KilledByKickhazard += delegate
				{
					LevelStats.EnemiesKilledByKickHazard.Add(1);
				};
			};
		}, null, delegate
		{
			LevelStats.EnemiesKilledByKickHazard.Reset();
		});
		RegisterLevelStat(delegate
		{
			TimeWindowManager timeWindowManager = rhythmContext.TimeWindowManager;
			// Delegate.Combine appends to the existing delegate field instead of replacing
			// handlers that are already there.
			timeWindowManager.OnWindowClosedWArgs = (Action<TimeWindowManager.WindowResult>)Delegate.Combine(timeWindowManager.OnWindowClosedWArgs, (Action<TimeWindowManager.WindowResult>)delegate(TimeWindowManager.WindowResult windowResult)
			{
				// Counts the attack results in the closed window that have at least one hit that
				// was answered correctly and was not a dodge. For example, two such results add 1
				// and one result adds nothing, so each window adds at most 1.
				int parriedAttacks = windowResult.EnemyAttackResults.Count((AttackResult x) => x.TargetHits.Any((TargetHit a) => a.CorrectResponse && !a.AttackResponse.Dodge));
				if (parriedAttacks >= 2)
				{
					LevelStats.MultipleAttacksParriedAtOnce.Add(1);
				}
			});
		}, null, delegate
		{
			LevelStats.MultipleAttacksParriedAtOnce.Reset();
		});
		RegisterLevelStat(delegate
		{
			// Adds one per damage event, ignoring the damage amount.
			player.Entity.OnDamageTaken = (Action<int>)Delegate.Combine(player.Entity.OnDamageTaken, (Action<int>)delegate
			{
				LevelStats.HitsReceived.Add(1);
			});
		}, null, delegate
		{
			LevelStats.HitsReceived.Reset();
		});
		// The gameplay-start hook follows changes to the hazard set, and the level-start hook
		// picks up the hazards present now. The reset hook detaches from every tracked hazard,
		// empties the set and subscribes to the current hazards again.
		RegisterLevelStat(delegate
		{
			combatManager.OnVehicleLaneHazardsChanged += UpdateTrackedLanes;
		}, delegate
		{
			UpdateTrackedLanes();
		}, delegate
		{
			LevelStats.EnemiesKilledByKickIntoTraffic.Reset();
			foreach (VehicleLaneHazard trackedLaneHazard in trackedLaneHazards)
			{
				// The Unity object comparison treats destroyed hazards as null, so they are
				// skipped instead of being detached.
				if ((UnityEngine.Object)trackedLaneHazard != (UnityEngine.Object)null)
				{
					trackedLaneHazard.OnHit -= LaneHazard_OnHit;
				}
			}
			trackedLaneHazards.Clear();
			UpdateTrackedLanes();
		});
		// These three counters drive the check for an enemy hit by all powers.
		LevelStats.ShootPowerUses.OnChanged += delegate
		{
			CheckEnemyHitWithAllPowers();
		};
		LevelStats.KickPowerUses.OnChanged += delegate
		{
			CheckEnemyHitWithAllPowers();
		};
		LevelStats.ThrowPowerUses.OnChanged += delegate
		{
			CheckEnemyHitWithAllPowers();
		};
		RegisterLevelStat(delegate
		{
			TimeWindowManager timeWindowManager = rhythmContext.TimeWindowManager;
			timeWindowManager.OnGongStunEnemies = (Action<System.Collections.Generic.IReadOnlyList<EnemyController>>)Delegate.Combine(timeWindowManager.OnGongStunEnemies, (Action<System.Collections.Generic.IReadOnlyList<EnemyController>>)delegate(System.Collections.Generic.IReadOnlyList<EnemyController> enemies)
			{
				// Adds the number of enemies stunned by one gong.
				LevelStats.EnemiesStunnedWithGong.Add(enemies.Count);
			});
		}, null, LevelStats.EnemiesStunnedWithGong.Reset);
		RegisterLevelStat(delegate
		{
			// Subscribes through player.ThrowPower and counts only throws that stunned an enemy.
			player.ThrowPower.OnPerform += delegate(ThrowAction.Result x)
			{
				if (x.EnemyStunned)
				{
					LevelStats.EnemiesStunnedWithThrow.Add(1);
				}
			};
		}, null, LevelStats.EnemiesStunnedWithThrow.Reset);
		RegisterLevelStat(delegate
		{
			combatManager.OnGrenadeThrowRoutineAdded += delegate(GrenadeThrowRoutine routine)
			{
				// A handler is attached to each grenade routine as it is added, and it adds the
				// number of enemies killed by that explosion.
				routine.OnExplodedIntoEnemies += delegate(GrenadeThrowRoutine.ExplodeIntoEnemiesResult result)
				{
					LevelStats.EnemiesKilledWithGrenades.Add(result.killedEnemies.Count);
				};
			};
		}, null, LevelStats.EnemiesKilledWithGrenades.Reset);
		RegisterLevelStat(delegate
		{
			combatManager.OnGrenadeThrowRoutineAdded += delegate(GrenadeThrowRoutine routine)
			{
				// Adds one for each explosion into enemies, however many enemies it kills.
				routine.OnExplodedIntoEnemies += delegate
				{
					LevelStats.GrenadesThrownBack.Add(1);
				};
			};
		}, null, LevelStats.GrenadesThrownBack.Reset);
		RegisterLevelStat(delegate
		{
			combatManager.EnemySpawner.OnEnemySpawned += delegate(EnemyController enemy)
			{
				// Counts grenades thrown by enemies, through a handler attached at spawn.
				enemy.CombatToolkit.GrenadeThrowAttackAction.OnGrenadeThrown += delegate
				{
					LevelStats.ThrownGrenades.Add(1);
				};
			};
		}, null, delegate
		{
			LevelStats.ThrownGrenades.Reset();
		});
		RegisterLevelStat(delegate
		{
			Player component = combatManager.Player.GetComponent<Player>();
			component.Flow.OnStateUpdate += delegate
			{
				// Keeps a running maximum. For example, a stored 5 with a current streak of 3
				// stays 5.
				LevelStats.HighestComboStreak.SetValue(Mathf.Max(LevelStats.HighestComboStreak.Value, component.Flow.ActionsInARow));
			};
		}, null, delegate
		{
			LevelStats.HighestComboStreak.Reset();
		});
		RegisterLevelStat(delegate
		{
			TimeWindowManager timeWindowManager = rhythmContext.TimeWindowManager;
			timeWindowManager.OnEnemiesKilledWithElectricFloor = (Action<System.Collections.Generic.IReadOnlyList<Entity>>)Delegate.Combine(timeWindowManager.OnEnemiesKilledWithElectricFloor, (Action<System.Collections.Generic.IReadOnlyList<Entity>>)delegate(System.Collections.Generic.IReadOnlyList<Entity> enemies)
			{
				LevelStats.EnemiesKilledByElectricFloor.Add(enemies.Count);
			});
		}, null, LevelStats.EnemiesKilledByElectricFloor.Reset);
		// Runs every subscription hook exactly once, in registration order.
		foreach (LevelStat stat in stats)
		{
			stat.OnGameplayStart();
		}
		levelsPlayer.OnLevelStarted = (Action<Level>)Delegate.Combine(levelsPlayer.OnLevelStarted, new Action<Level>(OnLevelLoaded));
		levelsPlayer.OnLevelRestart += new Action(OnLevelRestart);
		levelsPlayer.OnLevelFinishedEvent = (Action<Level>)Delegate.Combine(levelsPlayer.OnLevelFinishedEvent, new Action<Level>(OnLevelFinished));
	}

	/// <summary>
	/// Delegates the test to LevelStats, which scans every tracked enemy.
	/// </summary>
	private void CheckEnemyHitWithAllPowers()
	{
		if (LevelStats.CheckAnyEnemyHitByAllPowers())
		{
			EnemyHitByAllPowers?.Invoke();
		}
	}

	private void OnDestroy()
	{
		// The Unity null check also covers the case where Init never ran and levelsPlayer is still
		// null.
		if (!((UnityEngine.Object)levelsPlayer == (UnityEngine.Object)null))
		{
			// A new delegate for the same method and target compares equal to the one added in
			// Init, so Remove detaches it.
			levelsPlayer.OnLevelStarted = (Action<Level>)Delegate.Remove(levelsPlayer.OnLevelStarted, new Action<Level>(OnLevelLoaded));
			levelsPlayer.OnLevelRestart -= new Action(OnLevelRestart);
			levelsPlayer.OnLevelFinishedEvent = (Action<Level>)Delegate.Remove(levelsPlayer.OnLevelFinishedEvent, new Action<Level>(OnLevelFinished));
		}
	}

	private void OnLevelFinished(Level finishedLevel)
	{
		// Publishes the live LevelStats instance, so a later reset changes what listeners see.
		this.OnLevelFinishedStats?.Invoke(finishedLevel, LevelStats);
	}

	/// <summary>
	/// Runs the same reset hooks as a level restart.
	/// </summary>
	public void RestartStats()
	{
		foreach (LevelStat item in stats)
		{
			item.Reset();
		}
	}

	private void OnLevelLoaded(Level level)
	{
		trackedLevel = level;
		foreach (LevelStat item in stats)
		{
			// Only the traffic statistic registers a level-start hook.
			item.OnLevelStart();
		}
	}

	private void OnLevelRestart()
	{
		foreach (LevelStat item in stats)
		{
			item.Reset();
		}
	}

	/// <summary>
	/// Adds hazards that are not tracked yet; hazards later removed from the combat manager keep
	/// the subscription until the next reset.
	/// </summary>
	private void UpdateTrackedLanes()
	{
		foreach (VehicleLaneHazard vehicleLaneHazard in combatManager.VehicleLaneHazards)
		{
			if (!trackedLaneHazards.Contains(vehicleLaneHazard))
			{
				vehicleLaneHazard.OnHit += LaneHazard_OnHit;
				trackedLaneHazards.Add(vehicleLaneHazard);
			}
		}
	}

	private void LaneHazard_OnHit(Entity entity)
	{
		TimedEvent curretEvent = rhythmContext.TimeWindowManager.CurrentTimedEvent;
		// Finds the oldest stored kick of this entity whose beat is at most 3 beats before the
		// current one. For example, a kick on beat 10 matches a hit on beat 13 but not one on beat
		// 14.
		int index = enemyKickedEvents.FindIndex((KeyValuePair<Entity, TimedEvent> x) => (UnityEngine.Object)x.Key == (UnityEngine.Object)entity && !(curretEvent.Beat - x.Value.Beat > 3));
		if (index != -1)
		{
			// Removing the matched entry keeps one kick from counting twice.
			enemyKickedEvents.RemoveAt(index);
			LevelStats.EnemiesKilledByKickIntoTraffic.Add(1);
			RecentlyKickedEnemyHitByVehicle?.Invoke();
		}
	}
}
