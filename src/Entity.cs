/*
 * Tracks an entity's health and routes damage and deaths to an EntityBehaviour and to callbacks.
 * Damage goes through DealDamageBehaviour, which ignores hits while Immortal or outside combat,
 * clamps health and fires the death, change and damage callbacks. The Kill variants set health to
 * zero directly, with none of those checks.
 */
using System;
using NaughtyAttributes;
using UnityEngine;


public class Entity : MonoBehaviour {
	[SerializeField] private int startHealth = 3;
	[SerializeField] private EntityBehaviour damageBehaviour;
	[SerializeField] private Collider targetsDetectionCollider;

	/// <summary>
	/// Killed is true only when a hit took health from above zero to zero; ignored hits report
	/// false.
	/// </summary>
	public class DamageResult {
		public bool Killed { get; }

		public DamageResult(bool killed) {
			Killed = killed;
		}
	}


	public int CurrentHealth { get; private set; }
	public int StartHealth => startHealth;
	public int MaxHealth => startHealth;

	public Action OnHealthChange { get; set; }
	public Action OnMaxHealthChange { get; set; }
	public Action<int> OnDamageTaken { get; set; }
	public event Action KilledByKickhazard;
	public Action OnDied { get; set; }
	public bool Immortal { get; set; } = false;


	private void Awake() {
		CurrentHealth = startHealth;
	}


	/// <summary>
	/// Replaces the maximum and refills health to it; StartHealth and MaxHealth both read this same
	/// field.
	/// </summary>
	public void SetMaxHealth(int newMaxHealth) {
		startHealth = newMaxHealth;
		CurrentHealth = startHealth;

		OnHealthChange?.Invoke();
		OnMaxHealthChange?.Invoke();
	}

	[Button("Kill", EButtonEnableMode.Playmode)]
	public void Kill() {
		Kill(Vector2.zero);
	}

	public void KillByRunOver(Vector2 hitVelocity) {
		int prevHealth = CurrentHealth;

		CurrentHealth = 0;
		OnHealthChange?.Invoke();
		// Unlike DealDamageBehaviour, this passes the previous health as a positive number.
		OnDamageTaken?.Invoke(prevHealth);

		damageBehaviour.OnDeathByRunOver(hitVelocity);
		OnDied?.Invoke();
	}

	public void Kill(Vector2 deathBlowForce) {
		CurrentHealth = 0;
		OnHealthChange?.Invoke();

		damageBehaviour.OnDeath(deathBlowForce);
		OnDied?.Invoke();
	}

	public void KillByKickHazard(Vector2 deathBlowForce) {
		CurrentHealth = 0;
		OnHealthChange?.Invoke();

		damageBehaviour.OnDeath(deathBlowForce);
		OnDied?.Invoke();
		KilledByKickhazard?.Invoke();
	}

	public void KillByRailingHazard(Vector2 deathBlowForce, float fadeOutDelay = 0f, float gravity = 10f) {
		CurrentHealth = 0;
		OnHealthChange?.Invoke();

		damageBehaviour.OnDeathByRailing(deathBlowForce, fadeOutDelay, gravity);
		OnDied?.Invoke();
		KilledByKickhazard?.Invoke();
	}

	public void DealDamage(int damage) {
		DealDamage(damage, Vector2.zero);
	}
	
	/// <summary>
	/// KilledByKickhazard fires only when this hit took health from above zero to zero.
	/// </summary>
	public void DealDamageByKickHazard(int damage, Vector2 attackForce, bool killOnZeroHealth = true) {
		if (DealDamage(damage, attackForce, killOnZeroHealth).Killed) {
			KilledByKickhazard?.Invoke();
		}
	}

	public DamageResult DealDamage(int damage, Vector2 attackForce, bool killOnZeroHealth = true,
		bool stagger = true) {
		return DealDamageBehaviour(damage, attackForce, killOnZeroHealth, () => {
			if (damageBehaviour != null) {
				damageBehaviour.OnDealDamage(damage, attackForce, stagger);
			}
		});
	}

	public void DealElectricDamage(int damage) {
		// The force passed on is the reverse of transform.forward, reduced to a Vector2.
		DealDamageBehaviour(damage, -transform.forward, true, () => {
			if (damageBehaviour != null) {
				damageBehaviour.OnDealElectricDamage(damage);
			}
		});
	}

	public void NotifyDiedOnRhythm(TimedEvent timedEvent) {
		damageBehaviour.NotifyDiedOnRhythm(timedEvent);
	}

	private DamageResult DealDamageBehaviour(int damage, Vector2 attackForce, bool killOnZeroHealth,
		Action dealDamageImpl) {
		var gameplayManager = Singleton<GameplayManager>.GetInstance();
		CombatManager combatManager = gameplayManager != null ? gameplayManager.CombatManager : null;
		bool combatInProgress = combatManager != null && combatManager.CombatInProgress;

		if (Immortal || !combatInProgress) {
			return new DamageResult(false);
		}

		int prevHealth = CurrentHealth;
		// Health is clamped to the range 0 to startHealth, so a negative damage heals up to the
		// maximum. Example: health 3 and damage 5 give -2, which is clamped to 0.
		CurrentHealth -= damage;
		CurrentHealth = Mathf.Clamp(CurrentHealth, 0, startHealth);

		// The behaviour hook runs after health changes but before the death and change callbacks.
		dealDamageImpl();

		// With killOnZeroHealth false, health can reach zero without OnDeath, yet the result still
		// reports Killed.
		if (killOnZeroHealth && CurrentHealth <= 0) {
			damageBehaviour.OnDeath(attackForce);
			OnDied?.Invoke();
		}

		OnHealthChange?.Invoke();

		if (prevHealth > CurrentHealth) {
			// The change is passed as a negative number: going from 3 down to 1 passes -2.
			OnDamageTaken?.Invoke(CurrentHealth - prevHealth);
		}

		bool killed = prevHealth > 0 && !(CurrentHealth > 0);
		return new DamageResult(killed);
	}

	public void Heal(int healAmount) {
		CurrentHealth += healAmount;
		CurrentHealth = Mathf.Clamp(CurrentHealth, 0, startHealth);
		OnHealthChange?.Invoke();
	}

	public void Restore() {
		CurrentHealth = startHealth;
		OnHealthChange?.Invoke();
	}

	public bool IsColliderUsedForTargetDetection(Collider collider) {
		return targetsDetectionCollider == collider;
	}
}
