/*
 * Sets up a double-parry tutorial step: each combat start builds a new
 * PerformActionXTimesTutorialBehaviour with an action reference on the rhythm context's half-beat
 * evaluation event. The predicate accepts a half beat only when one of its attack results is a
 * light attack that was blocked. Combat end and cancel are passed on to the same behaviour
 * instance.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using MibeNo.MovementSystems;

[CreateAssetMenu(menuName = "Tutorial/Combat/Double Parry")]
public class DoubleParryTutorial : CombatTutorial
{
    [SerializeField] private int requiredPerforms = 1;
    [SerializeField] private LocalizedStringWithArgsInline performParryInstruction;
    [SerializeField] private LocalizedString finishEnemiesInstruction;
    private PerformActionXTimesTutorialBehaviour performActionXTimesTutorialBehaviour;

    /// <summary>
    /// Counts evaluated half beats in which at least one light attack was blocked, at most one per
    /// half beat however many were blocked.
    /// </summary>
    public override void OnCombatStart(CombatManager combatManager)
    {
        // Read from the global GameManager rather than from the combat manager; the subscribe and
        // unsubscribe lambdas capture this same instance, so removal targets the event the handler
        // was added to.
        TimeWindowManager timeWindowManager = GameManager.Instance.RhythmContext.TimeWindowManager;
        Player player = combatManager.Player.GetComponent<Player>();
        performActionXTimesTutorialBehaviour = new PerformActionXTimesTutorialBehaviour(
            performParryInstruction.CreateLocalizedString(),
            finishEnemiesInstruction,
            new TutorialActionReferenceMapper<TimeWindowManager.HalfBeatResult>(
                a => timeWindowManager.OnHalfBeatEvaluated += a,
                a => timeWindowManager.OnHalfBeatEvaluated -= a,
                halfBeatResult => halfBeatResult.HalfBeatAttackResults.Any(x => x.AttackType == AttackType.Light && x.Blocked)).CreateActionReference(),
            requiredPerforms);

        performActionXTimesTutorialBehaviour.OnCombatStart(combatManager);
    }

    public override void OnCombatEnd()
    {
        // Needs OnCombatStart to have run first; otherwise the field is null and this throws.
        performActionXTimesTutorialBehaviour.OnCombatEnd();
    }

    public override void OnCombatCanceled()
    {
        performActionXTimesTutorialBehaviour.OnCombatCanceled();
    }
}   
