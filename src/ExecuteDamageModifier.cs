/*
 * Overrides hit damage as an execute. A target with a Stun component whose Vulnerability reports
 * vulnerable takes boosted damage, shows execute FX, consumes its vulnerability and plays a crit
 * sound. Any other target takes the damage unchanged. Both paths push along the flat direction
 * from user to target, and CanApply repeats the same test.
 */
using MibeNo.Utility;
using UnityEngine;

public class ExecuteDamageModifier : MonoBehaviour, IAttackHitOverride
{
    [SerializeField]
    private GameObject user;
    [SerializeField]
    private int flatBonus;
    [SerializeField]
    private int multiplier = 2;

    public bool CanApply(Entity target)
    {
        var stun = target.GetComponentInChildren<Stun>();
        var vulnerability = target.GetComponentInChildren<Vulnerability>();
        bool canApply = stun != null
                        && vulnerability.Vulnerable;

        return canApply;
    }

    public void DealDamage(Entity target, int damage)
    {
        var distance = target.transform.position - user.transform.position;
        var stun = target.GetComponentInChildren<Stun>();
        var vulnerability = target.GetComponentInChildren<Vulnerability>();

        if (stun != null
            && vulnerability.Vulnerable)
        {
            // The target's own CritMultiplier wins when it is set, otherwise the serialized
            // multiplier applies. Example: damage 10 and multiplier 2 give CeilToInt(10 × 1.999) =
            // CeilToInt(19.99) = 20, plus flatBonus. Subtracting 0.001 keeps exact products from
            // being rounded up a whole point by float error.
            int totalDamage = Mathf.CeilToInt(damage * ((vulnerability.CritMultiplier ?? multiplier) - 0.001f)) + flatBonus;
            target.DealDamage(totalDamage,
                               distance.TopDown3DTo2D().normalized,
                               true, true);
            target.GetComponent<ExecuteFX>().ShowFX();
            vulnerability.NotifyVulnerabilityUsed();
            vulnerability.PlayCritSound();
        }
        else
        {
            target.DealDamage(damage,
                               distance.TopDown3DTo2D().normalized,
                               true, true);
        }
    }
}
