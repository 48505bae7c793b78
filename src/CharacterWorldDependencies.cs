/*
 * Hands out a character's world services through IValueProvider: the rhythm context, the rhythm
 * context's TimeWindowManager, and the combat manager. The first two are implemented explicitly,
 * so only the CombatManager GetValue is public on the class.
 */
using UnityEngine;

public class CharacterWorldDependencies : MonoBehaviour, IValueProvider<RythmContext>, IValueProvider<TimeWindowManager>, IValueProvider<CombatManager>
{
    [SerializeField]
    private RythmContext rythmContext;
    [SerializeField]
    private CombatManager combatManager;

    RythmContext IValueProvider<RythmContext>.GetValue() => rythmContext;
    /// <summary>
    /// Read from rythmContext on each call, not cached.
    /// </summary>
    TimeWindowManager IValueProvider<TimeWindowManager>.GetValue() => rythmContext.TimeWindowManager;
    public CombatManager GetValue() => combatManager;
}
