/*
 * Acts as a hazard that enemies can be kicked into. OnStart interrupts the enemy and predicts a
 * kill; OnTargetArrive applies balance and health damage and breaks the linked destructible.
 * Static sets track every live hazard and any global deactivators, and the outline pulse shows
 * only while the player's kick power is on and no deactivator is registered.
 */
using System.Collections.Generic;
using MibeNo.Utility;
using UnityEngine;
using MibeNo.MovementSystems;


public class KickHazardBehaviour : MonoBehaviour, IEnvironmentHazard {
	/// <summary>
	/// Instances are kept from Awake to OnDestroy, so disabled hazards stay listed; 400 is only the
	/// starting capacity.
	/// </summary>
	private static HashSet<KickHazardBehaviour> allKickHazards = new HashSet<KickHazardBehaviour>(400);
	/// <summary>
	/// Set semantics apply: registering one object twice counts once, and one unregister removes
	/// it.
	/// </summary>
	private static HashSet<object> globalDeactivators = new HashSet<object>();
	
	[SerializeField] private GameObject rootObject;

	[SerializeField] private KickHazardConfig config;

	[SerializeField] private ObstacleModelBehaviour modelBehaviour;
	[SerializeField] private DestructibleBehaviour destructibleBehaviour;

	private Player player;


	public GameObject GameObject => gameObject;


	public IEnvironmentHazard.StartResult OnStart(Entity target, Vector2 targetMovementDirection, int extraDamage) {
		var enemyController = target.GetComponent<EnemyController>();
		enemyController.SequenceController.InterruptSequence(true);
		enemyController.AI.MarkedInterrupted = true;

		// Predicts death from config damage plus extra damage: health 4, HealthDamage 5 and extra
		// 0 give -1, so a kill is reported.
		return new IEnvironmentHazard.StartResult(target.CurrentHealth - CalculateDamage(extraDamage) <= 0);
	}

	public void OnTargetArrive(Entity target, Vector2 targetMovementDirection, int extraDamage) {
		// A target already at zero health takes no damage, but the destructible still breaks.
		if (target.CurrentHealth > 0) {
			var balance = target.GetComponent<Balance>();
			balance.Decrease(config.BalanceDamage);

			target.DealDamageByKickHazard(config.HealthDamage + extraDamage, targetMovementDirection);

			// Knockback of 15 along the push direction applies only to survivors.
			if (target.CurrentHealth > 0) {
				target.GetComponent<IKnockbackable>().Knockback(targetMovementDirection.TopDown2DTo3D() * 15f);
			}
		}

		destructibleBehaviour.Destruct(targetMovementDirection.TopDown2DTo3D());
	}

	private int CalculateDamage(int extraDamage) {
		return config.HealthDamage + extraDamage;
	}

	private void Awake() {
		allKickHazards.Add(this);
	}

	private void OnDestroy() {
		allKickHazards.Remove(this);
	}

	private void OnEnable() {
		var gameplayManager = Singleton<GameplayManager>.GetInstance();
		if (gameplayManager != null) {
			player = gameplayManager.CombatManager.Player.GetComponent<Player>();
			UpdateOutlineState();
			
			player.KickPower.OnEnabledChanged += UpdateOutlineState;
		}

	}
	
	private void OnDisable() {
		if (player != null) {
			player.KickPower.OnEnabledChanged -= UpdateOutlineState;
		}
	}

	public static void RegisterGlobalDeactivator(object deactivator) {
		globalDeactivators.Add(deactivator);

		foreach (KickHazardBehaviour kickHazard in allKickHazards) {
			kickHazard.UpdateOutlineState();
		}
	}

	public static void UnregisterGlobalDeactivator(object deactivator) {
		globalDeactivators.Remove(deactivator);

		foreach (KickHazardBehaviour kickHazard in allKickHazards) {
			kickHazard.UpdateOutlineState();
		}
	}

	private void UpdateOutlineState() {
		if (!isActiveAndEnabled) {
			return;
		}

		modelBehaviour.OutlinePulseEnabled = player.KickPower.Enabled && globalDeactivators.Count == 0;
	}
}
