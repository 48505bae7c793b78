/*
 * Switches for gameplay rules. Some set static GameConfig flags; others search the scene,
 * including inactive objects, and toggle every matching component. Searches cover only objects
 * present at call time, so anything spawned later keeps its own state.
 */
using System.Linq;
using UnityEngine;

public class GameplayConfigHelper : MonoBehaviour {
	public void ToggleKnockback(bool on) {
		// Finding every MonoBehaviour and filtering with OfType is how interface implementers are
		// found, since FindObjectsOfType needs a component type. This scans the whole scene on
		// each call.
		foreach (var knockBackInfo in FindObjectsOfType<MonoBehaviour>(true).OfType<IKnockbackable>()) {
			knockBackInfo.Toggle(on);
		}
		
		foreach (var knockBackInfo in FindObjectsOfType<AttackDashComponent>(true)) {
			knockBackInfo.Toggle(on);
		}
	}
	
	public void ToggleExecutions(bool on) {
		foreach (var executable in FindObjectsOfType<MonoBehaviour>(true).OfType<IExecutable>()) {
			executable.Toggle(on);
		}
	}
	
	public void ToggleParryDamage(bool on) {
		GameConfig.ParryDamageEnabled = on;
	}
	
	public void ToggleBalanceDamage(bool on) {
		GameConfig.DamageInsteadOfExecute = on;
	}
	
	public void ToggleBalanceBarUI(bool on) {
		GameConfig.ToggleBalanceBarUI = on;
		foreach (var balanceUI in FindObjectsOfType<BalanceUI>(true)) {
			balanceUI.gameObject.SetActive(on);
		}
	}
	
	public void ToggleInfiniteFlow(bool on) {
		// Only an active Flow is found, and nothing happens if there is none.
		FindObjectOfType<Flow>(false)?.ToggleInfinite(on);
	}
	
	public void ToggleGodMode(bool on) {
		// Only the first active PlayerInteractions found is affected.
		var player = FindObjectOfType<PlayerInteractions>(false);
		if (player != null) {
			player.GetComponent<Entity>().Immortal = on;
		}
	}
	
	public void SpawnNextEnemyGroup() {
		var spawner = FindObjectOfType<EnemiesGroupsSpawner>();
		
		spawner.KillCurrentEnemies();
		spawner.SpawnNextGroup();
	}
	
	public void LoadNextLevel() {
		FindObjectOfType<LevelsPlayer>().LoadNextLevel(false);
	}
}
