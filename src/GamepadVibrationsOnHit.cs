/*
 * Fires the configured gamepad pulse once for each hit result with at least one target, however
 * many targets were hit.
 */
using System.Collections.Generic;
using UnityEngine;

public class GamepadVibrationsOnHit : MonoBehaviour, IAttackHitResult {
	[SerializeField] GamepadVibrationsController.PulseInfo pulseInfo;

	public void OnHitResult(IReadOnlyList<TargetHit> hitTargets, bool useHitFX) {
		if (hitTargets.Count > 0) {
			GamepadVibrationsController.GetInstance().Pulse(pulseInfo);
		}
	}
}
