/*
 * Supplies kick hazard damage: with overrideDefaultDamage set, the local values (5 and 5 unless
 * edited) apply, otherwise the GameConfig hazard defaults, and gameConfig is then unused.
 */
using System;
using NaughtyAttributes;
using Random = UnityEngine.Random;
using UnityEngine;


	public class KickHazardConfig : MonoBehaviour {
		[SerializeField] private bool overrideDefaultDamage;

		[SerializeField, ShowIf(nameof(overrideDefaultDamage))]
		private int healthDamage = 5;

		[SerializeField, ShowIf(nameof(overrideDefaultDamage))]
		private int balanceDamage = 5;

		[SerializeField, Foldout("Logic")]
		private GameConfig gameConfig;
		
		public int HealthDamage => overrideDefaultDamage
			? healthDamage
			: gameConfig.HazardDefaultHealthDamage;

		public int BalanceDamage => overrideDefaultDamage
			? balanceDamage
			: gameConfig.HazardDefaultBalanceDamage;
	}
