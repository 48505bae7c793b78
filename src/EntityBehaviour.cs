/*
 * Receives the damage, death and rhythm events an Entity forwards; concrete subclasses react to
 * hits, electric shocks and the different kinds of death.
 */
using UnityEngine;


public abstract class EntityBehaviour : MonoBehaviour {
	public abstract void OnDealDamage(int damage, Vector2 attackForce, bool stagger);
	public abstract void OnDealElectricDamage(int damage);
	public abstract void OnDeath(Vector2 deathBlowForce);
	public abstract void OnDeathByRailing(Vector2 deathBlowForce, float fadeOutDelay, float gravity);
	public abstract void OnDeathByRunOver(Vector2 hitVelocity);
	public abstract void NotifyDiedOnRhythm(TimedEvent timedEvent);
}
