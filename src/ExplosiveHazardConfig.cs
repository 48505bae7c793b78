/*
 * Supplies explosion damage to enemies: the local values when overrideDefaultDamage is set,
 * otherwise the GameConfig defaults, so gameConfig is read only when the override is off.
 */
using NaughtyAttributes;
using UnityEngine;


	public class ExplosiveHazardConfig : MonoBehaviour {
		[SerializeField] private bool overrideDefaultDamage;

		[SerializeField, ShowIf(nameof(overrideDefaultDamage))]
		private int balanceDamageToEnemies;

		[SerializeField, ShowIf(nameof(overrideDefaultDamage))]
		private int healthDamageToEnemies = 4;

		[SerializeField, Foldout("Logic")]
		private GameConfig gameConfig;
		
		public int HealthDamageToEnemies => overrideDefaultDamage
			? healthDamageToEnemies
			: gameConfig.ExplosiveHazardDefaultHealthDamage;

		public int BalanceDamageToEnemies => overrideDefaultDamage
			? balanceDamageToEnemies
			: gameConfig.ExplosiveHazardDefaultBalanceDamage;
	}
