using UnityEngine;

/// <summary>
/// This class provides a base implementation for combat tutorials, allowing derived classes to hook into combat events.
/// </summary>
public abstract class CombatTutorial : ScriptableObject, ICombatTutorial
{
    /// <summary>
    /// Called by combat for each stage. Implementations build a new behaviour per combat and
    /// forward end and cancel to it.
    /// </summary>
    public abstract void OnCombatStart(CombatManager combatManager);
    public abstract void OnCombatEnd();
    public abstract void OnCombatCanceled();
}
