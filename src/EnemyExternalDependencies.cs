/*
 * Serves the rhythm context, combat manager and time context held on this object through the
 * matching IValueProvider interfaces, and reads the TimeWindowManager from the rhythm context.
 */
using UnityEngine;

public class EnemyExternalDependencies : MonoBehaviour, IValueProvider<TimeWindowManager>, IValueProvider<RythmContext>, IValueProvider<CombatManager>, IValueProvider<TimeContext>
{
    [SerializeField] private RythmContext rythmContext;
    [SerializeField] private CombatManager combatManager;
    [SerializeField] private TimeContext timeContext;

    TimeWindowManager IValueProvider<TimeWindowManager>.GetValue()
    {
        // Read on each request, so SetRythmContext also changes the manager returned here.
        return rythmContext.TimeWindowManager;
    }

    RythmContext IValueProvider<RythmContext>.GetValue()
    {
        return rythmContext;
    }

    CombatManager IValueProvider<CombatManager>.GetValue()
    {
        return combatManager;
    }

    TimeContext IValueProvider<TimeContext>.GetValue()
    {
        return timeContext;
    }

    public void SetRythmContext(RythmContext rythmContext)
    {
        this.rythmContext = rythmContext;
    }
}
