/*
 * Cycles through a fixed list of combo attacks and tracks the current one. The constructor selects
 * the first attack. GoToNextAttack wraps around at the end and raises OnAttackAdvanced, while
 * RestartCombo jumps back to the first attack silently.
 */
using System;
using System.Collections.Generic;

public class ComboAttackLogic<TAttack>
{
    public event Action OnAttackAdvanced;

    /// <summary>
    /// Replaced with 0 by the constructor, so the -1 is never read.
    /// </summary>
    private int currentAttackIndex = -1;
    private IReadOnlyList<TAttack> comboAttacks;
    private TimeWindowManager timeWindowManager;

    public TAttack CurrentAttack { get; private set; }

    public IReadOnlyList<TAttack> Attacks => comboAttacks;

    public ComboAttackLogic(IReadOnlyList<TAttack> comboAttacks)
    {
        this.comboAttacks = comboAttacks;
        // An empty list makes this index lookup throw, so a combo needs at least one attack.
        GoToAttack(0);
    }

    public void GoToNextAttack()
    {
        var nextAttackIndex = currentAttackIndex + 1;
        // The modulo wraps to the start: with 3 attacks, index 2 goes to (2+1)%3 = 0.
        nextAttackIndex %= comboAttacks.Count;
        GoToAttack(nextAttackIndex);
        OnAttackAdvanced?.Invoke();
    }

    /// <summary>
    /// Uses the same wrap as GoToNextAttack but changes no state, so it previews the next attack.
    /// </summary>
    public TAttack GetNextAttack()
    {
        return comboAttacks[(currentAttackIndex + 1) % comboAttacks.Count];
    }

    private void GoToAttack(int attackIndex)
    {
        currentAttackIndex = attackIndex;
        CurrentAttack = comboAttacks[attackIndex];
    }

    public void RestartCombo()
    {
        // Unlike GoToNextAttack, this does not raise OnAttackAdvanced.
        GoToAttack(0);
    }
}
