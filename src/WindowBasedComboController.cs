/*
 * Restarts a combo when a time window closes without an attack. Init must run before Start,
 * because Start subscribes to the manager that Init stores. Either the combo's advance event or
 * MarkAttackFetchedInCurrentTimeWindow sets the flag. UpdateComboState checks the flag and resets
 * it on each attacks-evaluated event.
 */
using UnityEngine;

public class WindowBasedComboController<TAttack> : MonoBehaviour
{
    private TimeWindowManager timeWindowManager;
    private ComboAttackLogic<TAttack> comboAttackLogic;
    private bool attackFetchedInCurrentTimeWindow;

    void Start()
    {
        this.timeWindowManager.OnAttacksEvaluated += this.UpdateComboState;
    }

    void OnDestroy()
    {
        if (this.timeWindowManager != null)
        {
            this.timeWindowManager.OnAttacksEvaluated -= this.UpdateComboState;
        }
    }

    public void Init(ComboAttackLogic<TAttack> comboAttackLogic, TimeWindowManager timeWindowManager)
    {
        this.timeWindowManager = timeWindowManager;
        this.comboAttackLogic = comboAttackLogic;

        this.comboAttackLogic.OnAttackAdvanced += () => this.attackFetchedInCurrentTimeWindow = true;
    }

    private void UpdateComboState()
    {
        if (!this.attackFetchedInCurrentTimeWindow)
        {
            this.comboAttackLogic.RestartCombo();
        }
        // Cleared in both cases, so every window starts unmarked.
        this.attackFetchedInCurrentTimeWindow = false;
    }

    public void MarkAttackFetchedInCurrentTimeWindow()
    {
        this.attackFetchedInCurrentTimeWindow = true;
    }
}
